/*
 * Code-behind for the overview grid of channel charts. Each chart surface's Tag carries its
 * channel's DisplayIdent. Releasing the left button over a tagged surface makes the overview view
 * model raise channel selection, which the display view model turns into a zoom on that channel.
 * On initialization, a surface bound to a FilterTraceDisplayViewModel is handed to it as
 * PlotSurface so that view model can suspend redraws.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.FilterAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for FilterOfflineOverviewDisplay.xaml
    /// </summary>
    public partial class FilterOfflineOverviewDisplay : UserControl
    {
        public FilterOfflineOverviewDisplay()
        {
            this.InitializeComponent();
        }

        private void Surface_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var surface = sender as SciChartSurface;
            // Surfaces without a Tag are ignored, so clicks on them select nothing.
            if (surface.Tag != null)
                ((FilterOfflineOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)surface.Tag);
        }

        private void Surface_OnInitialized(object sender, System.EventArgs e)
        {
            if ((sender as SciChartSurface).DataContext is FilterTraceDisplayViewModel viewModel)
            {
                // Until this runs, the trace view model updates its series without SuspendUpdates.
                viewModel.PlotSurface = (sender as SciChartSurface);
            }
        }
    }
}
