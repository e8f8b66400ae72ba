/*
 * Code-behind that turns spinner clicks into voltage-resolution steps on the view model held in
 * DataContext and, once the zoom chart surface has loaded, hands that surface to the zoom view
 * model. The overview and zoom spinners follow the same pattern against separate pairs of
 * resolution methods.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.SweepAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for SweepAnalyzerDisplay.xaml
    /// </summary>
    public partial class SweepAnalyzerDisplay : UserControl
    {
        public SweepAnalyzerDisplay()
        {
            InitializeComponent();
        }

        private void OnOverviewSpin(object sender, SpinEventArgs spinArgs)
        {
            SweepAnalyzerDisplayViewModel viewModel = DataContext as SweepAnalyzerDisplayViewModel;

            // Only SpinDirection.Increase steps up; every other direction steps down.
            if(spinArgs.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseOverviewVoltageResolution();
            }
            else
            {
                viewModel.DecreaseOverviewVoltageResolution();
            }
        }

        private void OnZoomSpin(object sender, SpinEventArgs spinArgs)
        {
            SweepAnalyzerDisplayViewModel viewModel = DataContext as SweepAnalyzerDisplayViewModel;

            if(spinArgs.Direction == SpinDirection.Increase)
            {
                viewModel.IncreaseZoomVoltageResolution();      
            }
            else
            {
                viewModel.DecreaseZoomVoltageResolution();
            }
        }


        private void OnZoomSurfaceLoaded(object sender, RoutedEventArgs e)
        {
            // Reads the surface's own DataContext rather than the control's, and skips the
            // hand-off when that is not the expected view model or it has no zoom view model yet.
            SweepAnalyzerDisplayViewModel viewModel = SweepAnalyzerZoomChartSurface.DataContext as SweepAnalyzerDisplayViewModel;
            if(viewModel != null && viewModel.SweepAnalyzerZoomDisplayViewModel != null)
            {
                viewModel.SweepAnalyzerZoomDisplayViewModel.PlotSurface = SweepAnalyzerZoomChartSurface;
            }
        }
    }
}
