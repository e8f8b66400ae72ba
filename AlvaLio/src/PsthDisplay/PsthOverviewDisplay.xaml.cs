/*
 * Code-behind for the overview control that links its chart surfaces to their view models. When a
 * surface is initialized, the surface is stored in the matching trace view model's PlotSurface. A
 * left-button release on a surface passes the DisplayIdent held in its Tag to the overview view
 * model's OnEvtChannelDisplaySelected.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals;

namespace AlvaLio.PsthDisplay
{
    /// <summary>
    /// Interaction logic for PsthOverviewDisplay.xaml
    /// </summary>
    public partial class PsthOverviewDisplay : UserControl
    {
        public PsthOverviewDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Surfaces with no Tag are ignored. The control's DataContext must be a
        /// PsthOverviewDisplayViewModel and the Tag a DisplayIdent, or the casts throw.
        /// </summary>
        private void SciChartSurface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface sciChartSurface)
            {
                if (sciChartSurface.Tag != null)
                {
                    ((PsthOverviewDisplayViewModel)this.DataContext).OnEvtChannelDisplaySelected(
                        (AlvaLio.Common.DisplayIdent)sciChartSurface.Tag);
                }
            }
        }

        /// <summary>
        /// A surface whose DataContext is not a MultiRowSpikeTsDisplayViewModel is left unattached.
        /// </summary>
        private void SciChartSurface_Initialized(object sender, System.EventArgs e)
        {
            if (sender is SciChartSurface sciChartSurface)
            {
                if (sciChartSurface != null)
                {
                    if (sciChartSurface.DataContext is MultiRowSpikeTsDisplayViewModel model)
                    {
                        if (model != null)
                        {
                            model.PlotSurface = sciChartSurface;
                        }
                    }
                }
            }
        }
    }
}
