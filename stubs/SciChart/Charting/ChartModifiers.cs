// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Windows;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Utility.Mouse;
using SciChart.Data.Model;

namespace SciChart.Charting
{
    /// <summary>
    /// Directions a modifier acts in.
    /// </summary>
    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection,
    }
}

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Base of the chart modifiers, which react to the mouse on a surface.
    /// </summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        /// <summary>
        /// The surface the modifier works on.
        /// </summary>
        public SciChartSurface ParentSurface { get; set; }

        public ChartModifierSurface ModifierSurface => ParentSurface?.ModifierSurface;

        public IAxis XAxis => ParentSurface?.XAxis;

        public IAxis YAxis => ParentSurface?.YAxis;

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        /// <summary>
        /// True when the point (in modifier-surface coordinates) lies within the element's bounds.
        /// </summary>
        public bool IsPointWithinBounds(Point point, IHitTestable element)
        {
            if (element == null || ModifierSurface == null)
            {
                return false;
            }

            var bounds = element.GetBoundsRelativeTo(ModifierSurface);
            return !bounds.IsEmpty && bounds.Contains(point);
        }
    }

    /// <summary>
    /// Zooms to the rectangle dragged with the mouse: on release the X and Y axes get the data range the
    /// rectangle covers.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        private Point? start;

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            start = e.MousePoint;
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (!start.HasValue)
            {
                return;
            }

            var from = start.Value;
            var to = e.MousePoint;
            start = null;

            // A click without dragging does not zoom.
            if (Math.Abs(to.X - from.X) < 1 || Math.Abs(to.Y - from.Y) < 1)
            {
                return;
            }

            ZoomAxis(XAxis as AxisBase, from.X, to.X);
            ZoomAxis(YAxis as AxisBase, from.Y, to.Y);
        }

        private static void ZoomAxis(AxisBase axis, double pixel1, double pixel2)
        {
            if (axis == null)
            {
                return;
            }

            var calculator = axis.GetCurrentCoordinateCalculator();
            double value1 = calculator.GetDataValue(pixel1);
            double value2 = calculator.GetDataValue(pixel2);
            axis.VisibleRange = new DoubleRange(Math.Min(value1, value2), Math.Max(value1, value2));
        }
    }
}
