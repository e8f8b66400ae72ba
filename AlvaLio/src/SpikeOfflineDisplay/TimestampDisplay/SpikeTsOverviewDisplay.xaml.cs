/*
 * Code-behind for the overview chart surfaces. Releasing the left mouse button over a surface
 * whose Tag holds a DisplayIdent reports that channel as selected to the overview view model. When
 * each surface is initialised, the SpikeTraceThresholdsViewModel in its DataContext gets a
 * reference to the surface as its PlotSurface.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// Interaction logic for SpikeTsOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeTsOverviewDisplay : UserControl
    {
        public SpikeTsOverviewDisplay()
        {
            InitializeComponent();
        }

        private void SciChartSurface_OnTouchDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void SciChartSurface_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var surface = sender as SciChartSurface;
            // Surfaces without a Tag do not change the selection.
            if (surface.Tag != null)
            {
                ((SpikeTsOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)surface.Tag);
            }
        }

        private void SciChartSurface_OnInitialized(object sender, System.EventArgs e)
        {
            // Surfaces bound to any other DataContext type are not linked.
            if (((sender as SciChartSurface)?.DataContext) is SpikeTraceThresholdsViewModel surface)
            {
                surface.PlotSurface = sender as SciChartSurface;
            }
        }
    }
}
