using System.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace AlvaLio.WpfHelper.SciChartHelper
{
    /// <summary>
    /// Chart modifier that zooms an axis by mouse wheel while the pointer is over it, using the Y
    /// axis, or the X axis when there is no Y axis.
    /// </summary>
    public class XyAxisControlModifier : ChartModifierBase
    {
        private static readonly DependencyProperty AxisIdProperty = DependencyProperty.Register(nameof(AxisId), typeof(string), typeof(XyAxisControlModifier), new PropertyMetadata("DefaultAxisId"));

        public string AxisId
        {
            get => (string)GetValue(AxisIdProperty);
            set => SetValue(AxisIdProperty, value);
        }

        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            // The base wheel handling runs first, and the zoom below adds to it.
            base.OnModifierMouseWheel(e);

            var axis = YAxis ?? XAxis;

            if (axis == null)
            {
                return;
            }

            if (IsPointWithinBounds(e.MousePoint, axis))
            {
                const double maxDelta = 120d;
                const double zoomFactor = 0.1;

                // One standard wheel notch of 120 gives 0.1, so ZoomBy(-0.1, -0.1). The opposite
                // direction gives +0.1, and larger deltas scale linearly.
                var delta = zoomFactor * e.Delta / maxDelta;

                axis.ZoomBy(-delta, -delta);
            }
        }
    }
}
