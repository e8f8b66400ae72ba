// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using SciChart.Charting.Services;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace SciChart.Charting.Services
{
    /// <summary>
    /// Information about one drawing pass (the stand-in makes no passes; derived viewport managers receive it).
    /// </summary>
    public class RenderPassInfo
    {
    }
}

namespace SciChart.Charting.ViewportManagers
{
    /// <summary>
    /// Decides the visible ranges of the axes of a surface.
    /// </summary>
    public interface IViewportManager
    {
    }

    /// <summary>
    /// Default ranging: an axis with AutoRange.Always follows its data, any other keeps its visible range.
    /// </summary>
    public class DefaultViewportManager : IViewportManager
    {
        protected virtual IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            if (yAxis.AutoRange == AutoRange.Always && yAxis is AxisBase axis)
            {
                return axis.GetDataRange() ?? yAxis.VisibleRange;
            }

            return yAxis.VisibleRange;
        }
    }
}

namespace SciChart.Charting.HistoryManagers
{
    /// <summary>
    /// Remembers zoom states of a surface for undo/redo.
    /// </summary>
    public interface IZoomHistoryManager
    {
    }

    public class ZoomHistoryManager : IZoomHistoryManager
    {
    }
}

namespace SciChart.Charting.Model.ChartData
{
    /// <summary>
    /// A hit point of a series, as tooltips receive it.
    /// </summary>
    public class SeriesInfo
    {
        public SeriesInfo(IRenderableSeries renderableSeries, IComparable xValue, IComparable yValue)
        {
            RenderableSeries = renderableSeries;
            XValue = xValue;
            YValue = yValue;
        }

        public IRenderableSeries RenderableSeries { get; }

        public IComparable XValue { get; }

        public IComparable YValue { get; }
    }
}
