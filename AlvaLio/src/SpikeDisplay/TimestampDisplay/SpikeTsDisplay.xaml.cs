/*
 * Hands this control's SciChart surface to the view model's SpikeTsZoomDisplayViewModel as its
 * PlotSurface whenever the surface gets a new data context.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals;
using AlvaLio.SpikeExplorerDisplay;

namespace AlvaLio.SpikeDisplay.TimestampDisplay
{
    public partial class SpikeTsDisplay : UserControl
    {
        public SpikeTsDisplay()
        {
            InitializeComponent();
        }

        private void SpikeTsChartSurface_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other sender or data context type leaves the plot surface as it was.
            if (sender is SciChartSurface cs && cs.DataContext is SpikeExplorerDisplayViewModel vm)
                vm.SpikeTsZoomDisplayViewModel.PlotSurface = cs;
        }
    
    
    }
}
