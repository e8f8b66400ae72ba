/*
 * Code-behind for the overview grid: each chart surface is handed to its trace view model once
 * initialized, and a left-button release on a surface reports its channel as selected.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AlvaLio.Common;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeAnalyzerDisplay
{
    /// <summary>
    /// Interaction logic for SpikeAnalyzerHistoOverviewDisplay.xaml
    /// </summary>
    public partial class SpikeAnalyzerHistoOverviewDisplay
    {
        public SpikeAnalyzerHistoOverviewDisplay()
        {
            InitializeComponent();
        }

        private void SciChartSurface_OnInitialized(object sender, EventArgs e)
        {
            if (sender is SciChartSurface chartSurface && chartSurface.DataContext is TraceDisplayViewModelBase viewModel)
                viewModel.PlotSurface = chartSurface;
        }

        private void SciChartLeft_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A null Tag ignores the click; otherwise Tag must be a DisplayIdent and DataContext
            // the overview view model, since both are cast directly.
            if (sender is SciChartSurface chartSurface && chartSurface.Tag != null)
                ((SpikeAnalyzerHistoOverviewDisplayViewModel) DataContext).OnEvtChannelDisplaySelected((DisplayIdent) chartSurface.Tag);
        }
    }
}
