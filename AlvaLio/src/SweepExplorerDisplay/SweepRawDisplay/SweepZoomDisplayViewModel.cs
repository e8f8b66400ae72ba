/*
 * Zoom trace view model that adds a crosshair flag. Its setter raises a change notification on
 * every assignment, even when the value is the same.
 */
namespace AlvaLio.SweepExplorerDisplay.SweepRawDisplay
{
	using SciChart.Charting.Model.ChartSeries;
	using SciChart.Charting.Visuals.Axes.LabelProviders;
	using WpfTools.MVVM;

	public class SweepZoomDisplayViewModel : SweepTraceDisplayViewModel
	{
		bool showCrossHair;
		public bool ShowCrossHair
		{
			get
			{
				return showCrossHair;
			}
			set
			{
				showCrossHair = value;
				OnChanged(nameof(ShowCrossHair));
			}
		}
	}
}
