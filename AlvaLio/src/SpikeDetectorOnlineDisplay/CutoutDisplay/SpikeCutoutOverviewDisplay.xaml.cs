/*
 * Handles clicks and initialization for the overview grid of channel charts. Releasing the left
 * mouse button on a chart whose Tag holds a DisplayIdent passes that ident to the overview view
 * model's selection method. When each chart initializes, its surface is handed to its trace view
 * model, which then draws any cutouts cached before the surface existed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// Interaction logic for SpikeCutoutOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeCutoutOverviewDisplay : UserControl
    {
        public SpikeCutoutOverviewDisplay()
        {
            InitializeComponent();
        }

        private void SciChartSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface surface)
            {
                // Charts without a Tag are ignored; a non-null Tag must be a DisplayIdent, or the
                // cast throws.
                if (surface.Tag != null)
                {
                    ((SpikeCutoutOverviewDisplayViewModel)this.DataContext).OnEvtChannelDisplaySelected((DisplayIdent)surface.Tag);
                }
            }
        }

        private void SciChartSurface_OnInitialized(object sender, EventArgs e)
        {
            if (sender is SciChartSurface surface)
            {
                if (surface.DataContext is SpikeCutoutTraceDisplayViewModel viewModel)
                {
                    viewModel.PlotSurface = surface;
                    viewModel.DrawCachedData();
                }
            }
        }
    }
}
