/*
 * Code-behind for the sweeps display control. It turns spinner up and down events into calls that
 * raise or lower the overview or zoom voltage resolution on the SweepsDisplayViewModel held in
 * DataContext.
 */
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SweepsDisplay
{
    /// <summary>
    /// Interaction logic for SweepsDisplay.xaml
    /// </summary>
    public partial class SweepsDisplay : UserControl
    {
        public SweepsDisplay()
        {
            InitializeComponent();
        }

        private void OnOverviewVoltageResolutionSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as SweepsDisplayViewModel;

            // The return after an increase keeps control from falling through to the decrease
            // call.
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseOverviewVoltageResolution();
                return;
            }

            viewModel.DecreaseOverviewVoltageResolution();
        }

        private void OnZoomVoltageResolutionSpin(object sender, SpinEventArgs e)
        {
            var viewModel = DataContext as SweepsDisplayViewModel;

            // The zoom spinner follows the same increase-or-decrease dispatch as the overview
            // spinner, but calls the zoom methods.
            if (e.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseZoomVoltageResolution();
                return;
            }

            viewModel.DecreaseZoomVoltageResolution();
        }
    }
}
