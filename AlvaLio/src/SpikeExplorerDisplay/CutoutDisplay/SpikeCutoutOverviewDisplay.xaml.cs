/*
 * Code-behind for the grid of spike cutout charts. Releasing the left button over a chart whose
 * Tag carries a DisplayIdent forwards that identifier to the control's
 * SpikeCutoutOverviewDisplayViewModel, which raises its channel-selected event. Once a chart's
 * surface is initialized, it is handed to that cell's view model, which then draws its cached
 * data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaLio.SpikeExplorerDisplay.CutoutDisplay
{
    /// <summary>
    /// Interaction logic for SpikeCutoutOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeCutoutOverviewDisplay : System.Windows.Controls.UserControl
    {
        public SpikeCutoutOverviewDisplay()
        {
            InitializeComponent();
        }

        private void SpikeTracePlot_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface sciSurface)
            {
                // Charts without a Tag are ignored. The view model comes from the control's
                // DataContext, while the identifier comes from the chart.
                if (sciSurface.Tag != null)
                {
                    ((SpikeCutoutOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((Common.DisplayIdent)sciSurface.Tag);
                }
            }
        }

        private void SpikeTracePlot_Initialized(object sender, EventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface sciSurface)
            {
                if (sciSurface.DataContext is SpikeCutoutDisplayViewModel vm)
                {
                    vm.PlotSurface = sciSurface;
                    // Runs after PlotSurface is assigned, so the cached data has a surface to draw
                    // on.
                    vm.DrawCachedData();
                }
            }
        }
    }
}
