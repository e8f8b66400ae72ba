/*
 * Replaces SciChart's default Y autorange for one axis: the axis whose Id is "YAxis3" always gets
 * the fixed range -8.5 to 1.5, and every other Y axis keeps the base calculation.
 */
using SciChart.Charting;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Services;


namespace AlvaLio.DaqDisplay
{
    public class ViewportManager : DefaultViewportManager
    {
        protected override IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            if (yAxis.Id == "YAxis3")
            {
                IRange range = new DoubleRange() { Min = -8.5, Max = 1.5 };
                return range;
            }
            return base.OnCalculateNewYRange(yAxis, renderPassInfo);
        }

    }
}
