/*
 * Code-behind for the histogram view: on load it gives the zoom chart surface to the trace view
 * model bound to it, so that view model can suspend chart redraws while its histogram changes.
 */
using System.Windows;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerHistoDisplay.xaml
    /// </summary>
    public partial class SpikeAnalyzerHistoDisplay
    {
        public SpikeAnalyzerHistoDisplay()
        {
            InitializeComponent();
        }

        private void SpikeAnalyzerHistoDisplay_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (SpikeAnalyzerHistoZoomChartSurface.DataContext is SpikeAnalyzerHistoTraceViewModel viewModel)
                viewModel.PlotSurface = SpikeAnalyzerHistoZoomChartSurface;
        }
    }
}
