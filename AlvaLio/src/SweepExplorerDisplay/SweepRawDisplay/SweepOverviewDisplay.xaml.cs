/*
 * Code-behind for the grid of sweep overview charts. It gives each chart surface to its trace view
 * model when the surface initializes. A left-click on a tagged surface is reported to the overview
 * view model as a channel selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
    /// <summary>
    /// Interaction logic for SweepOverviewDisplay.xaml
    /// </summary>
    public partial class SweepOverviewDisplay : UserControl
    {
        public SweepOverviewDisplay()
        {
            InitializeComponent();
        }

        private void SweepDisplay_Initialized(object sender, EventArgs e)
        {
            if (sender is SciChartSurface item)
            {
                if (item.DataContext is SweepTraceDisplayViewModel context)
                {
                    context.PlotSurface = item;
                    // Traces that arrived before the surface existed were only cached, so they are
                    // drawn here once the surface is set.
                    context.DrawCachedData();
                }
            }
        }

        private void SciChartSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Surfaces without a Tag are ignored, and a set Tag must hold a DisplayIdent. The
            // control's own DataContext must be the overview view model, or the cast throws.
            if (sender is SciChartSurface item && item.Tag != null)
            {
                ((SweepOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)item.Tag);
            }
        }
    }
}
