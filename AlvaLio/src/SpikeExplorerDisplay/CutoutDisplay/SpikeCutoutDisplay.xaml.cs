/*
 * Code-behind that gives each cutout chart's SciChart surface to the view model that draws into
 * it. The Initialized handler serves a chart bound to a single SpikeCutoutDisplayViewModel. The
 * DataContextChanged handler serves a chart bound to the whole SpikeExplorerDisplayViewModel and
 * hands the surface to that model's zoom cutout view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlvaLio.SpikeExplorerDisplay.CutoutDisplay
{
    /// <summary>
    /// Interaction logic for SpikeCutoutDisplay.xaml
    /// </summary>
    public partial class SpikeCutoutDisplay : System.Windows.Controls.UserControl
    {
        public SpikeCutoutDisplay()
        {
            InitializeComponent();
        }

        private void SpikeTracePlot_Initialized(object sender, EventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface sciSurface)
            {
                if (sciSurface.DataContext is SpikeCutoutDisplayViewModel vm)
                {
                    vm.PlotSurface = sciSurface;
                }
            }
        }

        private void SpikeTracePlot_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is SciChart.Charting.Visuals.SciChartSurface sciSurface)
            {
                // Reads the chart's DataContext, which by this event already holds the new value.
                if (sciSurface.DataContext is SpikeExplorerDisplayViewModel vm)
                {
                    vm.SpikeCutoutZoomDisplayViewModel.PlotSurface = sciSurface;
                }
            }
        }
    }
}
