/*
 * Code-behind for a control hosting SciChart plot surfaces: each surface is handed to its scatter
 * view model once initialized, and releasing the left mouse button over a tagged surface reports
 * that surface's display to the control's overview view model.
 */
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeSorterDisplay
{
    /// <summary> Interaction logic for SpikeSorterClusterOverviewDisplay.xaml </summary>
    public partial class SpikeSorterClusterOverviewDisplay : UserControl
    {
        public SpikeSorterClusterOverviewDisplay()
        {
            InitializeComponent();
        }

        private void PlotSurface_Initialized(object sender, System.EventArgs e)
        {
            // Surfaces whose DataContext is not a scatter view model are left unassigned.
            if (sender is SciChartSurface surface)
                if (surface.DataContext is SpikeSorterScatterDisplayViewModel evm)
                    evm.PlotSurface = surface;
        }

        private void PlotSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Untagged surfaces are ignored; a non-null Tag must hold a DisplayIdent, or the cast
            // throws.
            if (sender is SciChartSurface surface)
                if (surface.Tag != null)
                    if (this.DataContext is SpikeSorterClusterOverviewDisplayViewModel ds)
                        ds.OnEvtChannelDisplaySelected((DisplayIdent)surface.Tag);
        }
    }
}
