/*
 * Wires each trace chart in the overview grid to its view model. When a trace surface loads, it
 * passes itself to its trace view model. Releasing the mouse over a surface whose Tag holds a
 * DisplayIdent forwards it to the overview view model's OnEvtChannelDisplaySelected. The display
 * view model listens to EvtChannelDisplaySelected to fill the zoom chart.
 */
using System;
using SciChart.Charting.Visuals;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaLio.LongtermDisplayDisplay
{
    /// <summary>
    /// Interaction logic for LongtermDisplayOverviewDisplay.xaml
    /// </summary>
    public partial class LongtermDisplayOverviewDisplay
    {
        public LongtermDisplayOverviewDisplay()
        {
            InitializeComponent();
        }

        private void LongtermChartSurface_OnLoaded(object sender, EventArgs e)
        {
            if (sender is SciChartSurface surface &&
                surface.DataContext is LongtermTraceDisplayViewModel viewModel)
            {
                viewModel.PlotSurface = surface;
            }
        }

        /// <summary>
        /// Surfaces with a null Tag are ignored. Any other Tag is cast directly to DisplayIdent.
        /// </summary>
        private void LongtermChartSurface_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is SciChartSurface surface &&
                surface.Tag != null)
            {
                ((LongtermDisplayOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((AlvaLio.Common.DisplayIdent)surface.Tag);
            }
        }
    }
}
