/*
 * Code-behind for the offline data display. A click on the voltage resolution spinner calls the
 * OfflineDataDisplayViewModel's increase or decrease method, depending on the spin direction. The
 * reset button restores that view model's default ranges. Both handlers do nothing when the
 * DataContext is not that view model.
 */
using System.Windows;
using System.Windows.Controls;
using AlvaLio.Common;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace AlvaLio.DataDisplayAnalyzer
{
    /// <summary>
    /// Interaction logic for OfflineDataDisplay.xaml
    /// </summary>
    public partial class OfflineDataDisplay : UserControl
    {
        public OfflineDataDisplay()
        {
            InitializeComponent();
        }


        /// <param name="e">The raised event</param>
        private void ComboBoxVoltageResolution_OnValueChanged(object sender, SpinEventArgs e)
        {
            if (DataContext is OfflineDataDisplayViewModel viewModel)
            {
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

        /// <param name="sender">the event sender</param>
        /// <param name="e">The raised event</param>
        private void HandleResetRangeClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as OfflineDataDisplayViewModel;

            // ResetRange fits the zoom x axis to its data and sets both voltage ranges back to
            // plus and minus the current resolution.
            if (viewModel != null)
                viewModel.ResetRange();
        }
    }
}
