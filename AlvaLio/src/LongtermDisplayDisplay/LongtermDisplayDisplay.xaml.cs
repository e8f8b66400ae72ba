/*
 * Connects the long-term display's XAML to its view models. When the zoom chart surface loads, it
 * is handed to the zoom view model. The two voltage spinners are turned into step calls on the
 * display view model. Clicking Show fits the zoom chart's Y axis to its data.
 */
using SciChart.Charting.Visuals;
using System.Windows;

namespace AlvaLio.LongtermDisplayDisplay
{
    /// <summary>
    /// Interaction logic for LongtermDisplayDisplay.xaml
    /// </summary>
    public partial class LongtermDisplayDisplay
    {
        public LongtermDisplayDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The surface is handed over only when its DataContext is a
        /// LongtermDisplayZoomDisplayViewModel; any other context is left as it is.
        /// </summary>
        private void LongtermDisplayZoomChartSurface_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (LongtermDisplayZoomChartSurface.DataContext is LongtermDisplayZoomDisplayViewModel viewModel)
            {
                viewModel.PlotSurface = LongtermDisplayZoomChartSurface;
            }
        }

        /// <summary>
        /// An Increase spin steps the overview voltage resolution up, and any other direction steps
        /// it down.
        /// </summary>
        private void OverviewVoltageResoultionSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var viewModel = DataContext as LongtermDisplayDisplayViewModel;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                viewModel.IncreaseOverviewVoltageResolution();
            else
                viewModel.DecreaseOverviewVoltageResolution();
        }

        private void ZoomVoltageResoultionSpinner_OnSpin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            var viewModel = DataContext as LongtermDisplayDisplayViewModel;

            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                viewModel.IncreaseZoomVoltageResolution();
            else
                viewModel.DecreaseZoomVoltageResolution();
        }

        /// <summary>
        /// ZoomExtentsY rescales only the zoom chart's Y axis to fit its current data; the X axis
        /// is left alone.
        /// </summary>
        private void Show(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LongtermDisplayZoomChartSurface.ZoomExtentsY();
        }
    }
}
