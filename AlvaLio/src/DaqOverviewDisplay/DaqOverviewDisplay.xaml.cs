namespace AlvaLio.DaqOverviewDisplay
{
    using Xceed.Wpf.Toolkit;

    /// <summary>
    ///     The "code-behind" for <see cref="DaqOverviewDisplay"/> returned by the <see cref="ViewProvider"/>.
    ///     This is the View-Part of this MVVM implementation.
    /// </summary>
    public partial class DaqOverviewDisplay
    {
        /// <summary>
        ///     The constructor executing the designer generated code.
        /// </summary>
        public DaqOverviewDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Increases or decreases the voltage resolution depending on the spin direction.
        /// </summary>
        private void OnSpinner_SpinVoltage(object sender, SpinEventArgs e)
        {
            // Does nothing until a DaqOverviewDisplayViewModel is the DataContext.
            if (DataContext is DaqOverviewDisplayViewModel viewModel)
            {
                // Every direction other than Increase lowers the resolution.
                if (e.Direction == SpinDirection.Increase)
                {
                    viewModel.IncreaseVoltageResolution();
                }
                else
                {
                    viewModel.DecreaseVoltageResolution();
                }
            }
        }
    }
}
