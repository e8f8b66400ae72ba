/*
 * Once the control has loaded, gives the zoom chart surface to its trace view model as
 * PlotSurface, so the view model can work on that surface directly.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;

namespace AlvaLio.BurstAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for BurstAnalyzerDisplay.xaml
    /// </summary>
    public partial class BurstAnalyzerDisplay
    {
        public BurstAnalyzerDisplay()
        {
            InitializeComponent();
        }

        #region events of BurstAnalyzerDisplay

        private void BurstAnalyzerDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            var burstTraceDisplayViewModel = BurstAnalyzerZoomChartSurface.DataContext as BurstTraceDisplayViewModel;
            // Nothing is assigned when the surface's DataContext is not a
            // BurstTraceDisplayViewModel.
            if (burstTraceDisplayViewModel != null) burstTraceDisplayViewModel.PlotSurface = BurstAnalyzerZoomChartSurface;
        }

        #endregion
    }
}
