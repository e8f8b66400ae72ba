/*
 * Rubber-band zoom modifier that can limit the zoom to one direction by rewriting each mouse point
 * before the SciChart base class sees it. With XDirection the press is moved to the bottom edge,
 * moves to the top edge and the release to y 0, so the band spans the full height and only x picks
 * the range. With YDirection the x is pinned at the press and at later points, so only y picks the
 * range. XYDirection leaves points unchanged. Presses inside the left axis area are dropped.
 */
using System.Windows;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;

namespace AlvaLio.WpfHelper.SciChartHelper
{
    public class SciChartRubberBandZoomModifier : RubberBandXyZoomModifier
    {
        /// <summary>
        /// The default, XYDirection, matches neither case below, so points pass through unchanged
        /// unless a direction is set.
        /// </summary>
        public static readonly DependencyProperty XyDirectionProperty = DependencyProperty.Register("XyDirection",
            typeof(XyDirection), typeof(SciChartRubberBandZoomModifier),
            new PropertyMetadata(XyDirection.XYDirection));

        public XyDirection XyDirection
        {
            get => (XyDirection)GetValue(XyDirectionProperty);
            set => SetValue(XyDirectionProperty, value);
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            var rect = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            // Stays 0 when the parent is not a SciChartSurface or the left axis area has no width
            // yet, and then no press is dropped.
            double axisAreaWidth = 0;
            if (ParentSurface is SciChartSurface sciChartSurface)
            {
                if (sciChartSurface.AxisAreaLeft != null
                    && !double.IsNaN(sciChartSurface.AxisAreaLeft.ActualWidth))
                {
                    axisAreaWidth = sciChartSurface.AxisAreaLeft.ActualWidth;
                }
            }

            // Returns without calling the base, so no band starts from the left axis area: with a
            // 50-wide area, a press at x 30 is ignored.
            if (e.MousePoint.X < axisAreaWidth)
            {
                return;
            }

            var interceptMouseArgs = e;

            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    interceptMouseArgs.MousePoint = new Point(e.MousePoint.X, rect.Bottom);
                    break;
                case XyDirection.YDirection:
                    // The press goes to the right edge plus the left axis width, e.g. 400 + 50 =
                    // 450, while move and release use the left edge.
                    interceptMouseArgs.MousePoint = new Point(rect.Right + axisAreaWidth, e.MousePoint.Y);
                    break;
            }

            base.OnModifierMouseDown(interceptMouseArgs);
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            var rect = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            var interceptMouseArgs = e;

            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    // y 0 here and the top edge on move, against the bottom edge on press, so the
                    // band covers the full height.
                    interceptMouseArgs.MousePoint = new Point(e.MousePoint.X, 0);
                    break;
                case XyDirection.YDirection:
                    interceptMouseArgs.MousePoint = new Point(rect.Left, e.MousePoint.Y);
                    break;
            }

            base.OnModifierMouseUp(interceptMouseArgs);
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            var rect = ModifierSurface.GetBoundsRelativeTo(ModifierSurface);

            var interceptMouseArgs = e;

            switch (XyDirection)
            {
                case XyDirection.XDirection:
                    interceptMouseArgs.MousePoint = new Point(e.MousePoint.X, rect.Top);
                    break;
                case XyDirection.YDirection:
                    interceptMouseArgs.MousePoint = new Point(rect.Left, e.MousePoint.Y);
                    break;
            }

            base.OnModifierMouseMove(interceptMouseArgs);
        }
    }
}
