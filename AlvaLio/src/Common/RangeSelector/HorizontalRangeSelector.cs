/*
 * Keeps a selected sub-range of a numeric scale and lets the user drag out a new one with the
 * mouse. Minimum and Maximum bound the scale, and changing either coerces RangeStart and RangeEnd
 * again toward Minimum <= RangeStart <= RangeEnd <= Maximum. Every change of an end raises the
 * bubbling RangeChanged event with both current ends, so a drag step that moves both ends raises
 * it twice. ValueAt and PixelOf map linearly between pixels and scale values over ActualWidth. The
 * mouse handlers use ValueAt, and OnRender uses PixelOf.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaLio.Common.RangeSelector
{
    /// <summary>
    /// Horizontal range selector: the part between RangeStart and RangeEnd (within Minimum and
    /// Maximum) is shown in RangeBrush; dragging with the left mouse button selects a new range.
    /// Every change raises <see cref="RangeChanged"/>.
    /// </summary>
    public class HorizontalRangeSelector : Control
    {
        /// <summary>
        /// AffectsRender redraws the control when this changes, and OnLimitChanged clamps both
        /// range ends again.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(HorizontalRangeSelector),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(HorizontalRangeSelector),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender, OnLimitChanged));

        /// <summary>
        /// CoerceRangeStart runs on every set, and OnRangeChanged raises RangeChanged when the
        /// coerced value changes.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register(
            "RangeStart", typeof(double), typeof(HorizontalRangeSelector),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, OnRangeChanged, CoerceRangeStart));

        public static readonly DependencyProperty RangeEndProperty = DependencyProperty.Register(
            "RangeEnd", typeof(double), typeof(HorizontalRangeSelector),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender, OnRangeChanged, CoerceRangeEnd));

        public static readonly DependencyProperty RangeBrushProperty = DependencyProperty.Register(
            "RangeBrush", typeof(Brush), typeof(HorizontalRangeSelector),
            new FrameworkPropertyMetadata(Brushes.BlueViolet, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Identifies the RangeChanged event.</summary>
        public static readonly RoutedEvent RangeChangedEvent = EventManager.RegisterRoutedEvent(
            "RangeChanged", RoutingStrategy.Bubble, typeof(RangeChangedEventHandler), typeof(HorizontalRangeSelector));

        /// <summary>
        /// Scale value under the pointer when the left button went down; it is the fixed end of the
        /// range during a drag.
        /// </summary>
        private double dragStart;

        static HorizontalRangeSelector()
        {
            BackgroundProperty.OverrideMetadata(typeof(HorizontalRangeSelector), new FrameworkPropertyMetadata(Brushes.LightGray));
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double RangeStart
        {
            get => (double)GetValue(RangeStartProperty);
            set => SetValue(RangeStartProperty, value);
        }

        public double RangeEnd
        {
            get => (double)GetValue(RangeEndProperty);
            set => SetValue(RangeEndProperty, value);
        }

        public Brush RangeBrush
        {
            get => (Brush)GetValue(RangeBrushProperty);
            set => SetValue(RangeBrushProperty, value);
        }

        public event RangeChangedEventHandler RangeChanged
        {
            add => AddHandler(RangeChangedEvent, value);
            remove => RemoveHandler(RangeChangedEvent, value);
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Coercing both ends pulls them back inside a shrunken scale: lowering Maximum from 1
            // to 0.5 turns an end of 0.8 into 0.5 while a start of 0.2 stays.
            d.CoerceValue(RangeStartProperty);
            d.CoerceValue(RangeEndProperty);
        }

        /// <summary>
        /// The start stays within Minimum and the end.
        /// </summary>
        private static object CoerceRangeStart(DependencyObject d, object value)
        {
            var selector = (HorizontalRangeSelector)d;
            // With Minimum 0 and RangeEnd 0.6, a value of 0.8 becomes 0.6 and -1 becomes 0. The
            // outer Max keeps the upper bound from dropping below Minimum.
            return Math.Min(Math.Max((double)value, selector.Minimum), Math.Max(selector.Minimum, selector.RangeEnd));
        }

        /// <summary>
        /// The end stays within the start and Maximum.
        /// </summary>
        private static object CoerceRangeEnd(DependencyObject d, object value)
        {
            var selector = (HorizontalRangeSelector)d;
            // Mirrors CoerceRangeStart: with Maximum 1 and RangeStart 0.3, a value of 1.5 becomes
            // 1 and 0.1 becomes 0.3.
            return Math.Max(Math.Min((double)value, selector.Maximum), Math.Min(selector.Maximum, selector.RangeStart));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (HorizontalRangeSelector)d;
            // Both ends are sent whichever one changed, with the selector as Source.
            var args = new RangeChangedEventArgs(selector.RangeStart, selector.RangeEnd) { Source = selector };
            selector.RaiseEvent(args);
        }

        /// <summary>
        /// Value at a horizontal pixel position, clamped to Minimum and Maximum.
        /// </summary>
        private double ValueAt(double x)
        {
            // Before layout the width is zero, so every position maps to Minimum and no division
            // by zero occurs.
            if (ActualWidth <= 0)
                return Minimum;
            double fraction = Math.Min(Math.Max(x / ActualWidth, 0), 1);
            // With width 200 and a scale of 0 to 10, x 50 gives fraction 0.25 and value 2.5, while
            // x -10 gives 0.
            return Minimum + fraction * (Maximum - Minimum);
        }

        private double PixelOf(double value)
        {
            double span = Maximum - Minimum;
            // Inverse of ValueAt without clamping; an empty or inverted scale puts everything at
            // the left edge.
            return span <= 0 ? 0 : (value - Minimum) / span * ActualWidth;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            dragStart = ValueAt(e.GetPosition(this).X);
            // Capture keeps move and up events arriving when the pointer leaves the control, and
            // IsMouseCaptured marks a drag in progress.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A click without movement sets the range only on release, and then to zero width at
            // the click point.
            if (IsMouseCaptured)
                SetRange(dragStart, ValueAt(e.GetPosition(this).X));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                SetRange(dragStart, ValueAt(e.GetPosition(this).X));
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Sets both ends in order, whichever way the mouse was dragged.
        /// </summary>
        private void SetRange(double a, double b)
        {
            double start = Math.Min(a, b);
            double end = Math.Max(a, b);
            // Widening first keeps the coercion of one end from clipping the other.
            if (start < RangeStart)
            {
                // Range 0.2 to 0.4 dragged to 0.1 to 0.3 sets the start first: the start's cap is
                // the old end 0.4, and then the end 0.3 meets its lower bound 0.1.
                RangeStart = start;
                RangeEnd = end;
            }
            else
            {
                // Range 0.2 to 0.4 dragged to 0.6 to 0.8 sets the end first. Setting the start 0.6
                // first would clip it to the old end 0.4.
                RangeEnd = end;
                RangeStart = start;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            double left = PixelOf(RangeStart);
            double right = PixelOf(RangeEnd);
            // A zero-width range draws no bar; otherwise the bar spans the full height.
            drawingContext.DrawRectangle(RangeBrush, null, new Rect(left, 0, Math.Max(0, right - left), ActualHeight));
        }
    }
}
