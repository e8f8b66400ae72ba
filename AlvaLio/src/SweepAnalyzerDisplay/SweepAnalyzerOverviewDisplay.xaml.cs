/*
 * Code-behind for the grid of per-trace chart surfaces. Releasing the left mouse button on a
 * surface whose Tag holds a DisplayIdent reports that display to the overview view model as
 * selected, and each loaded surface is handed to its trace view model.
 */
using SciChart.Charting.Visuals;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvaLio.SweepAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for SweepAnalyzerOverviewDisplay.xaml
    /// </summary>
    public partial class SweepAnalyzerOverviewDisplay : UserControl
    {
        public SweepAnalyzerOverviewDisplay()
        {
            InitializeComponent();
        }

        private void OnSurfaceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Surfaces without a DisplayIdent in their Tag are ignored.
            if(sender is SciChartSurface surface && surface.Tag is Common.DisplayIdent displayIdent)
            {
                ((SweepAnalyzerOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected(displayIdent);
            }
        }

        private void OnSurfaceLoadedEvent(object sender, EventArgs e)
        {
            // Any TraceDisplayViewModelBase in the surface's DataContext receives the surface.
            if(sender is SciChartSurface surface && surface.DataContext is Common.TraceDisplayViewModelBase viewModel)
            {
                viewModel.PlotSurface = surface;
            }
        }
    }
}
