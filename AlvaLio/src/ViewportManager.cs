/*
 * Pins the Y axis with Id "YAxis3" to a fixed range, leaving every other Y axis to the default
 * range calculation.
 */
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Services;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace AlvaLio
{
    public class ViewportManager: DefaultViewportManager
	{
		protected override IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
		{
            // The match is an exact, case-sensitive string comparison, so an axis with any other
            // Id falls through to base.
            if (yAxis.Id == "YAxis3")
            {
                return new DoubleRange(-8.5, 1.5);
            }
            return base.OnCalculateNewYRange(yAxis, renderPassInfo);
        }
    }
}
