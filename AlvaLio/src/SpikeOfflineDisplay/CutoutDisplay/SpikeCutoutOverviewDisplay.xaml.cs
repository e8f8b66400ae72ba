/*
 * Code-behind for the overview matrix: a mouse press on a chart whose Tag holds a DisplayIdent
 * goes to the overview viewmodel, which raises its channel-selection event; a loaded chart is
 * handed to its trace viewmodel, which then draws cached data.
 */
using AlvaLio.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SciChart.Charting.Visuals;

namespace AlvaLio.SpikeOfflineDisplay.CutoutDisplay
{
	/// <summary>
	/// Interaktionslogik für SpikeCutoutOverviewDisplay.xaml
	/// </summary>
	public partial class SpikeCutoutOverviewDisplay : UserControl
	{
		public SpikeCutoutOverviewDisplay()
		{
			InitializeComponent();
		}

		private void chart_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Surfaces with no Tag are ignored, so a press on them selects nothing.
			if (sender is SciChartSurface s && s.Tag != null)
				(DataContext as SpikeCutoutOverviewDisplayViewModel).OnEvtChannelDisplaySelected((DisplayIdent)s.Tag);
		}

		private void chart_Loaded(object sender, System.EventArgs e)
		{
			if (sender is SciChartSurface s && s.DataContext is SpikeCutoutTraceDisplayViewModel vm)
			{
				// The surface is assigned before DrawCachedData so the viewmodel has a chart to
				// draw into.
				vm.PlotSurface = s;
				vm.DrawCachedData();
			}
		}
	}
}
