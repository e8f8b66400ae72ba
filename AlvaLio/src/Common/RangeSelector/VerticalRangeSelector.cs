namespace AlvaLio.Common.RangeSelector
{
   using System;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Media;

   /// <summary>Vertical range selector for the scientific graph series.</summary>
   [TemplatePart(Name = PARTID_EndThumb, Type = typeof(Thumb))]
   [TemplatePart(Name = PARTID_Track, Type = typeof(Canvas))]
   [TemplatePart(Name = PARTID_StartThumb, Type = typeof(Thumb))]
   public class VerticalRangeSelector : Control
   {
      /// <summary>The start thumb object</summary>
      private Thumb startThumb;

      /// <summary>The end thumb object</summary>
      private Thumb endThumb;

      /// <summary>The track object</summary>
      private Canvas track;

      #region Template part names.
      /// <summary>The start thumb id.</summary>
      private const string PARTID_StartThumb = "PART_Start";

      /// <summary>The end thumb id.</summary>
      private const string PARTID_EndThumb = "PART_End";

      /// <summary>The track id.</summary>
      private const string PARTID_Track = "PART_Track";
      #endregion

      #region Dependency properties

      #region Public.
      /// <summary>Identifies the Minimum dependency property.</summary>
      public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
         "Minimum",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(
            0d,
            OnMinimumChanged,
            CoerceMinimum));

      /// <summary>Identifies the Maximum dependency property.</summary>
      public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
         "Maximum",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(
            0d,
            OnMaximumChanged,
            CoerceMaximum));

      /// <summary>Identifies the RangeStart dependency property.</summary>
      public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register(
         "RangeStart",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(
            0d,
            OnRangeStartChanged,
            CoerceRangeStart));

      /// <summary>Identifies the RangeEnd dependency property.</summary>
      public static readonly DependencyProperty RangeEndProperty = DependencyProperty.Register(
         "RangeEnd",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(
            0d,
            OnRangeEndChanged,
            CoerceRangeEnd));

      /// <summary>Identifies the ComputedStartOffset dependency property.</summary>
      public static readonly DependencyProperty ComputedStartOffsetProperty = DependencyProperty.Register(
         "ComputedStartOffset",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(0d));

      /// <summary>Identifies the ComputedEndOffset dependency property.</summary>
      public static readonly DependencyProperty ComputedEndOffsetProperty = DependencyProperty.Register(
         "ComputedEndOffset",
         typeof(double),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(0d));

      /// <summary>Identifies the ComputedRangeWidth dependency property.</summary>
      public static readonly DependencyProperty ComputedRangeWidthProperty = DependencyProperty.Register(
         "ComputedRangeWidth",
         typeof(double),
         typeof(VerticalRangeSelector));

      /// <summary>Identifies the ComputedResidualWidth dependency property.</summary>
      public static readonly DependencyProperty ComputedResidualWidthProperty = DependencyProperty.Register(
         "ComputedResidualWidth",
         typeof(double),
         typeof(VerticalRangeSelector));

      /// <summary>Identifies the RangeBrush dependency property.</summary>
      public static readonly DependencyProperty RangeBrushProperty = DependencyProperty.Register(
         "RangeBrush",
         typeof(Brush),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(
            Brushes.BlueViolet,
            OnRangeBrushChanged));

      /// <summary>Identifies the RangeStartBrush dependency property.</summary>
      public static readonly DependencyProperty RangeStartBrushProperty = DependencyProperty.Register(
         "RangeStartBrush",
         typeof(Brush),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(Brushes.White));

      /// <summary>Identifies the RangeEndBrush dependency property.</summary>
      public static readonly DependencyProperty RangeEndBrushProperty = DependencyProperty.Register(
         "RangeEndBrush",
         typeof(Brush),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(Brushes.Black));

      /// <summary>Identifies the ThumbBrush dependency property.</summary>
      public static readonly DependencyProperty ThumbBrushProperty = DependencyProperty.Register(
         "ThumbBrush",
         typeof(Brush),
         typeof(VerticalRangeSelector),
         new PropertyMetadata(Brushes.Black));

      /// <summary>Identifies the RangeChanged event.</summary>
      public static readonly RoutedEvent RangeChangedEvent = EventManager.RegisterRoutedEvent(
         "RangeChanged",
         RoutingStrategy.Bubble,
         typeof(RangeChangedEventHandler),
         typeof(VerticalRangeSelector));

      /// <summary>Gets or sets the minimum value.</summary>
      public double Minimum
      {
         get { return (double)this.GetValue(MinimumProperty); }
         set { this.SetValue(MinimumProperty, value); }
      }

      /// <summary>Gets or sets the maximum value.</summary>
      public double Maximum
      {
         get { return (double)this.GetValue(MaximumProperty); }
         set { this.SetValue(MaximumProperty, value); }
      }

      /// <summary>Gets or sets the range start value.</summary>
      public double RangeStart
      {
         get { return (double)this.GetValue(RangeStartProperty); }
         set { this.SetValue(RangeStartProperty, value); }
      }

      /// <summary>Gets or sets the range end value.</summary>
      public double RangeEnd
      {
         get { return (double)this.GetValue(RangeEndProperty); }
         set { this.SetValue(RangeEndProperty, value); }
      }

      /// <summary>Gets or sets the computed start offset.</summary>
      public double ComputedStartOffset
      {
         get { return (double)this.GetValue(ComputedStartOffsetProperty); }
         private set { this.SetValue(ComputedStartOffsetProperty, value); }
      }

      /// <summary>Gets or sets the computed end offset.</summary>
      public double ComputedEndOffset
      {
         get { return (double)this.GetValue(ComputedEndOffsetProperty); }
         private set { this.SetValue(ComputedEndOffsetProperty, value); }
      }

      /// <summary>Gets or sets the computed range width.</summary>
      public double ComputedRangeWidth
      {
         get { return (double)this.GetValue(ComputedRangeWidthProperty); }
         set { this.SetValue(ComputedRangeWidthProperty, value); }
      }

      /// <summary>Gets or sets the computed residual width.</summary>
      public double ComputedResidualWidth
      {
         get { return (double)this.GetValue(ComputedResidualWidthProperty); }
         set { this.SetValue(ComputedResidualWidthProperty, value); }
      }

      /// <summary>Gets or sets the range brush.</summary>
      public Brush RangeBrush
      {
         get { return (Brush)this.GetValue(RangeBrushProperty); }
         set { this.SetValue(RangeBrushProperty, value); }
      }

      /// <summary>Gets or sets the range start brush.</summary>
      public Brush RangeStartBrush
      {
         get { return (Brush)this.GetValue(RangeStartBrushProperty); }
         set { this.SetValue(RangeStartBrushProperty, value); }
      }

      /// <summary>Gets or sets the range end brush.</summary>
      public Brush RangeEndBrush
      {
         get { return (Brush)this.GetValue(RangeEndBrushProperty); }
         set { this.SetValue(RangeEndBrushProperty, value); }
      }

      /// <summary>Gets or sets the thumb brush.</summary>
      public Brush ThumbBrush
      {
         get { return (Brush)this.GetValue(ThumbBrushProperty); }
         set { this.SetValue(ThumbBrushProperty, value); }
      }
      #endregion
      #endregion

      #region Simple properties
      /// <summary>
      /// Gets or sets reaction step size on mouse wheel
      /// </summary>
      public double MouseWheelStepSize { get; set; }
      #endregion

      #region Events
      /// <summary>Occurs when the range changes.</summary>
      public event RangeChangedEventHandler RangeChanged
      {
         add { this.AddHandler(RangeChangedEvent, value); }
         remove { this.RemoveHandler(RangeChangedEvent, value); }
      }
      #endregion

      #region Constructors
      /// <summary>Initializes static members of the <see cref="VerticalRangeSelector"/> class.</summary>
      static VerticalRangeSelector()
      {
         // Points the default style key at this type so the theme style, and with it the PART_
         // template, is applied.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(VerticalRangeSelector), new FrameworkPropertyMetadata(typeof(VerticalRangeSelector)));
         // Focusable by default, so the control can take keyboard focus.
         FocusableProperty.OverrideMetadata(typeof(VerticalRangeSelector), new FrameworkPropertyMetadata(true));
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="VerticalRangeSelector"/> class.
      /// </summary>
      public VerticalRangeSelector()
      {
         // The default wheel step is 1 unit of the value range.
         this.MouseWheelStepSize = 1;
         // Offsets depend on the track and thumb sizes, so they are recomputed on load and on
         // every resize.
         this.Loaded += this.OnRangeSelectorLoaded;
         this.SizeChanged += this.OnRangeSelectorSizeChanged;
      }
      #endregion

      #region Methods

      /// <summary>
      /// Recalculate computed values.
      /// </summary>
      private void RecalculateComputedValues()
      {
         // A missing thumb part leaves its offset at the previous value, which is 0 until first
         // computed.
         if (this.startThumb != null)
         {
            this.ComputedStartOffset = this.ComputeOffset(this.RangeStart, this.startThumb);
         }

         if (this.endThumb != null)
         {
            this.ComputedEndOffset = this.ComputeOffset(this.RangeEnd, this.endThumb);
         }

         this.ComputedRangeWidth = this.ComputedEndOffset - this.ComputedStartOffset;
         // The residual width is the track space below the end offset.
         this.ComputedResidualWidth = this.track.ActualHeight - this.ComputedEndOffset;
      }

      /// <summary>Handles the minimum changed event.</summary>
      /// <param name="source">The source.</param>
      /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnMinimumChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         // Re-coerces the dependent values so stored bases are re-clamped against the new Minimum.
         // Maximum is included because its coercion reads RangeEnd, which may just have changed.
         source.CoerceValue(RangeStartProperty);
         source.CoerceValue(RangeEndProperty);
         source.CoerceValue(MaximumProperty);

         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         // Before Loaded, the template parts may be absent. ComputeOffset reads the track and
         // thumb sizes, so offsets are left for the Loaded handler to compute.
         if (!selector.IsLoaded)
         {
            return;
         }

         selector.ComputedStartOffset = selector.ComputeOffset(selector.RangeStart, selector.startThumb);
         selector.ComputedEndOffset = selector.ComputeOffset(selector.RangeEnd, selector.endThumb);

         selector.ComputedRangeWidth = selector.ComputedEndOffset - selector.ComputedStartOffset;
         selector.ComputedResidualWidth = selector.track.ActualHeight - selector.ComputedEndOffset;
      }

      /// <summary>Handles the maximum changed event.</summary>
      /// <param name="source">The source.</param>
      /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnMaximumChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         // Re-clamps the selection to the new Maximum. Minimum does not need re-coercing, since
         // its rule depends only on RangeStart.
         source.CoerceValue(RangeStartProperty);
         source.CoerceValue(RangeEndProperty);

         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         if (!selector.IsLoaded)
         {
            return;
         }

         selector.ComputedStartOffset = selector.ComputeOffset(selector.RangeStart, selector.startThumb);
         selector.ComputedEndOffset = selector.ComputeOffset(selector.RangeEnd, selector.endThumb);

         selector.ComputedRangeWidth = selector.ComputedEndOffset - selector.ComputedStartOffset;
         selector.ComputedResidualWidth = selector.track.ActualHeight - selector.ComputedEndOffset;
      }

      /// <summary>Handles the RangeBrush changed event.</summary>
      /// <param name="source">The source.</param>
      /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnRangeBrushChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         // Only a LinearGradientBrush updates the start and end brushes, taking its first and last
         // stop colours. Any other brush leaves them unchanged.
         LinearGradientBrush newValue = e.NewValue as LinearGradientBrush;

         if (newValue == null)
         {
            return;
         }

         selector.RangeStartBrush = new SolidColorBrush(newValue.GradientStops.First().Color);
         selector.RangeEndBrush = new SolidColorBrush(newValue.GradientStops.Last().Color);
      }

      /// <summary>Coerces the minimum.</summary>
      /// <param name="source">The source.</param>
      /// <param name="value">The value.</param>
      /// <returns>The value of the minimum</returns>
      private static object CoerceMinimum(DependencyObject source, object value)
      {
         double newValue = (double)value;
         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         // Minimum may never exceed RangeStart. Raising Minimum above the selection stops at
         // RangeStart instead of dragging the selection along.
         if (newValue > selector.RangeStart)
         {
            return selector.RangeStart;
         }

         return value;
      }

      /// <summary>Coerces the maximum.</summary>
      /// <param name="source">The source.</param>
      /// <param name="value">The value.</param>
      /// <returns>The value of the maximum</returns>
      private static object CoerceMaximum(DependencyObject source, object value)
      {
         double newValue = (double)value;
         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         // Maximum may never fall below RangeEnd, so shrinking Maximum stops at the current
         // selection end.
         if (newValue < selector.RangeEnd)
         {
            return selector.RangeEnd;
         }

         return value;
      }

      /// <summary>Handles the RangeStart changed event.</summary>
      /// <param name="source">The source.</param>
      /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnRangeStartChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         VerticalRangeSelector selector = (VerticalRangeSelector)source;
         // Re-coerces the neighbours whose rules read RangeStart, so a previously clamped base
         // value can take effect now.
         source.CoerceValue(MinimumProperty);
         source.CoerceValue(RangeEndProperty);

         if (!selector.IsLoaded)
         {
            return;
         }

         // Only the start offset and width change here. The residual width depends solely on the
         // end offset.
         selector.ComputedStartOffset = selector.ComputeOffset((double)e.NewValue, selector.startThumb);

         selector.ComputedRangeWidth = selector.ComputedEndOffset - selector.ComputedStartOffset;

         // RangeChanged is raised only after loading, so values set before Loaded notify no
         // listener.
         selector.OnRangeChanged((double)e.NewValue, selector.RangeEnd);
      }

      /// <summary>Handles the RangeEnd changed event.</summary>
      /// <param name="source">The source.</param>
      /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnRangeEndChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         VerticalRangeSelector selector = (VerticalRangeSelector)source;
         // Re-coerces the neighbours whose rules read RangeEnd.
         source.CoerceValue(RangeStartProperty);
         source.CoerceValue(MaximumProperty);

         if (!selector.IsLoaded)
         {
            return;
         }

         // Both the width and the residual below the end thumb depend on the end offset, so both
         // are refreshed.
         selector.ComputedEndOffset = selector.ComputeOffset((double)e.NewValue, selector.endThumb);

         selector.ComputedRangeWidth = selector.ComputedEndOffset - selector.ComputedStartOffset;
         selector.ComputedResidualWidth = selector.track.ActualHeight - selector.ComputedEndOffset;
         selector.OnRangeChanged(selector.RangeStart, (double)e.NewValue);
      }

      /// <summary>Raises the range changed event.</summary>
      /// <param name="start">The start.</param>
      /// <param name="end">The end.</param>
      private void OnRangeChanged(double start, double end)
      {
         // The event bubbles, with this control set as its source.
         RangeChangedEventArgs changeRange = new RangeChangedEventArgs(start, end);
         changeRange.RoutedEvent = RangeChangedEvent;
         changeRange.Source = this;
         this.RaiseEvent(changeRange);
      }

      /// <summary>Coerces the range start.</summary>
      /// <param name="source">The source.</param>
      /// <param name="value">The value.</param>
      /// <returns>The value of the range start</returns>
      private static object CoerceRangeStart(DependencyObject source, object value)
      {
         double newValue = (double)value;
         VerticalRangeSelector selector = (VerticalRangeSelector)source;
         // Keeps Minimum <= RangeStart <= RangeEnd. The Minimum bound is checked first, so if
         // RangeEnd were below Minimum, the RangeEnd bound would win.
         if (newValue < selector.Minimum)
         {
            return selector.Minimum;
         }

         if (newValue > selector.RangeEnd)
         {
            return selector.RangeEnd;
         }

         return value;
      }

      /// <summary>Coerces the range end.</summary>
      /// <param name="source">The source.</param>
      /// <param name="value">The value.</param>
      /// <returns>The value of the range end</returns>
      private static object CoerceRangeEnd(DependencyObject source, object value)
      {
         double newValue = (double)value;
         VerticalRangeSelector selector = (VerticalRangeSelector)source;

         // Keeps RangeStart <= RangeEnd <= Maximum. The lower bound is checked first, so Maximum
         // wins if the two conflict.
         if (newValue < selector.RangeStart)
         {
            return selector.RangeStart;
         }

         if (newValue > selector.Maximum)
         {
            return selector.Maximum;
         }

         return value;
      }

      /// <summary>Computes the offset.</summary>
      /// <param name="num">The number</param>
      /// <param name="thumb">The thumb object</param>
      /// <returns>The value of the offset</returns>
      private double ComputeOffset(double num, Thumb thumb)
      {
         double range = this.Maximum - this.Minimum;

         // When Maximum does not exceed Minimum, the divisor is forced to 1 so the division never
         // yields infinity or NaN. Every value then maps to (num - Minimum) pixels before the cap.
         if (range <= 0)
         {
            range = 1;
         }

         // Maps a value to a pixel offset over the usable height (track minus thumb), capped so
         // the thumb never passes the bottom edge. For example, Minimum 0, Maximum 100, track 200
         // and thumb 10 give 50 -> 95 and 100 -> 190.
         return Math.Min(((num - this.Minimum) / range) * (this.track.ActualHeight - thumb.ActualHeight), this.track.ActualHeight - thumb.ActualHeight);
      }

      /// <inheritdoc />
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         this.track = this.GetTemplateChild(PARTID_Track) as Canvas;

         // Without a track part, neither the track nor the thumbs get handlers, and the thumb
         // fields keep their earlier values.
         if (this.track == null)
         {
            return;
         }

         this.AddTrackEventHadler(this.track);

         this.startThumb = this.GetTemplateChild(PARTID_StartThumb) as Thumb;
         if (this.startThumb != null)
         {
            // Each thumb is wired with its own offset source and setter, so one drag routine
            // serves both.
            this.AddThumbEventHandler(this.startThumb, this.GetStartThumbOffset, this.UpdateOffsetStart);
         }

         this.endThumb = this.GetTemplateChild(PARTID_EndThumb) as Thumb;
         if (this.endThumb != null)
         {
            this.AddThumbEventHandler(this.endThumb, this.GetEndThumbOffset, this.UpdateOffsetEnd);
         }
      }

      /// <summary>Adds the track event handler.</summary>
      /// <param name="trackCanvas">The track canvas.</param>
      private void AddTrackEventHadler(Canvas trackCanvas)
      {
         trackCanvas.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs args)
            {
               Point mousePos = args.GetPosition(sender as UIElement);

               HitTestResult result = VisualTreeHelper.HitTest(trackCanvas, mousePos);

               // A null hit-test result means the click landed on no rendered content of the
               // canvas, so it is ignored.
               if (result == null)
               {
                  return;
               }

               Point relativePos = args.GetPosition(trackCanvas);

               // Only a double-click acts: it selects the full span. RangeStart is set before
               // RangeEnd, and each assignment raises its own RangeChanged.
               if (args.ClickCount == 2)
               {
                  this.RangeStart = this.Minimum;
                  this.RangeEnd = this.Maximum;
               }
            };
         trackCanvas.MouseWheel += delegate(object sender, MouseWheelEventArgs e)
            {
               int delta = e.Delta;
               if (delta > 0)
               {
                  // Scrolling up moves RangeEnd first. If RangeStart moved first, coercion would
                  // clamp it to the old RangeEnd and the range would shrink instead of shift. The
                  // extra 1 keeps the end offset strictly inside the track.
                  if (this.ComputedEndOffset + this.MouseWheelStepSize + 1 < this.track.ActualHeight
                      && this.RangeEnd + this.MouseWheelStepSize <= this.Maximum)
                  {
                     this.RangeEnd = this.RangeEnd + this.MouseWheelStepSize;
                     this.RangeStart = this.RangeStart + this.MouseWheelStepSize;
                  }
               }
               else if (e.Delta < 0)
               {
                  // Scrolling down moves RangeStart first, for the same reason in reverse:
                  // RangeEnd is clamped to be no less than RangeStart. The test compares a pixel
                  // offset with MouseWheelStepSize, which is a value step.
                  if (this.ComputedStartOffset > this.MouseWheelStepSize
                      && this.RangeStart - this.MouseWheelStepSize >= this.Minimum)
                  {
                     this.RangeStart = this.RangeStart - this.MouseWheelStepSize;
                     this.RangeEnd = this.RangeEnd - this.MouseWheelStepSize;
                  }
               }
            };
      }

      /// <summary>Adds the thumb event handler.</summary>
      /// <param name="thumb">The thumb.</param>
      /// <param name="getOffset">The get offset.</param>
      /// <param name="updaterAction">The updater action.</param>
      private void AddThumbEventHandler(Thumb thumb, Func<double> getOffset, Action<double> updaterAction)
      {
         thumb.DragDelta += delegate(object sender, DragDeltaEventArgs args)
            {
               // The drag is applied to the offset last computed for this thumb, not to the mouse
               // position, so each DragDelta moves the thumb relative to where the selected value
               // currently places it.
               double start = (getOffset() + args.VerticalChange);

               double offset;

               // The offset is clamped to 0..(track height - thumb height) so the whole thumb
               // stays inside the track, however far the mouse goes.
               if (start < 0)
               {
                  offset = 0;
               }
               else if (start > this.track.ActualHeight - thumb.ActualHeight)
               {
                  offset =
                     this.track.ActualHeight
                     - thumb.ActualHeight;
               }
               else
               {
                  offset = start;
               }

               // Converts the pixel offset back to a value over the usable height (track minus
               // thumb). For example, Minimum 0, Maximum 100, track 200 and thumb 10 give offset
               // 95 -> 0 + 95 / 190 * 100 = 50. The result is then coerced by the RangeStart or
               // RangeEnd rules when it is assigned.
               double newVal = this.Minimum
                               + ((offset / (this.track.ActualHeight - thumb.ActualHeight))
                                  * (this.Maximum - this.Minimum));

               updaterAction(newVal);
            };
      }

      /// <summary>Called when [range selector loaded].</summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
      private void OnRangeSelectorLoaded(object sender, RoutedEventArgs e)
      {
         this.RecalculateComputedValues();
      }

      /// <summary>Called when [range selector size changed].</summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
      private void OnRangeSelectorSizeChanged(object sender, SizeChangedEventArgs e)
      {
         this.RecalculateComputedValues();
      }

      /// <summary>Gets the start thumb offset.</summary>
      /// <returns>The value of the offset</returns>
      private double GetStartThumbOffset()
      {
         return this.ComputedStartOffset;
      }

      /// <summary>Updates the offset start.</summary>
      /// <param name="newVal">The new value.</param>
      private void UpdateOffsetStart(double newVal)
      {
         this.RangeStart = newVal;
      }

      /// <summary>Gets the end thumb offset.</summary>
      /// <returns>The value of the offset</returns>
      private double GetEndThumbOffset()
      {
         return this.ComputedEndOffset;
      }

      /// <summary>Updates the offset end.</summary>
      /// <param name="newVal">The new value.</param>
      private void UpdateOffsetEnd(double newVal)
      {
         this.RangeEnd = newVal;
      }
      #endregion
   }
}
