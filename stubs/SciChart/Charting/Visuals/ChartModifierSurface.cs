// Stand-in for the missing SciChart library: only the members this program calls.
using System;
using System.Windows;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// Something with bounds on the chart, used to test where a mouse point lies.
    /// </summary>
    public interface IHitTestable
    {
        /// <summary>
        /// Own bounds in the coordinates of relativeTo (Rect.Empty when they cannot be known).
        /// </summary>
        Rect GetBoundsRelativeTo(IHitTestable relativeTo);
    }

    /// <summary>
    /// The area of a surface on which chart modifiers work: it covers the whole surface.
    /// </summary>
    public class ChartModifierSurface : IHitTestable
    {
        internal ChartModifierSurface(SciChartSurface surface)
        {
            Surface = surface;
        }

        internal SciChartSurface Surface { get; }

        public Rect GetBoundsRelativeTo(IHitTestable relativeTo)
        {
            var bounds = new Rect(0, 0, Surface.ActualWidth, Surface.ActualHeight);
            var target = relativeTo is ChartModifierSurface other ? other.Surface : relativeTo as UIElement;
            if (target == null || ReferenceEquals(target, Surface))
            {
                return bounds;
            }

            try
            {
                return new Rect(Surface.TranslatePoint(new Point(0, 0), target), bounds.Size);
            }
            catch (InvalidOperationException)
            {
                return Rect.Empty;
            }
        }
    }

    /// <summary>
    /// Turns the GPU renderer on or off for a surface; the stand-in keeps the settings only.
    /// </summary>
    public static class VisualXcceleratorEngine
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(false));

        public static readonly DependencyProperty DowngradeWithoutExceptionProperty = DependencyProperty.RegisterAttached(
            "DowngradeWithoutException", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(true));

        public static readonly DependencyProperty FallbackTypeProperty = DependencyProperty.RegisterAttached(
            "FallbackType", typeof(Type), typeof(VisualXcceleratorEngine), new PropertyMetadata(null));

        public static readonly DependencyProperty EnableImpossibleModeProperty = DependencyProperty.RegisterAttached(
            "EnableImpossibleMode", typeof(bool), typeof(VisualXcceleratorEngine), new PropertyMetadata(false));

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static void SetDowngradeWithoutException(DependencyObject element, bool value)
        {
            element.SetValue(DowngradeWithoutExceptionProperty, value);
        }

        public static void SetFallbackType(DependencyObject element, Type value)
        {
            element.SetValue(FallbackTypeProperty, value);
        }

        public static void SetEnableImpossibleMode(DependencyObject element, bool value)
        {
            element.SetValue(EnableImpossibleModeProperty, value);
        }
    }
}
