/*
 * Draws a time range of events as thin markers on a horizontal strip, with either a draggable
 * cursor or a fixed position indicator, and reports clicks and cursor drags through two events.
 * Times map to pixels linearly: pixel = (time - LeftBorderTime) / (RightBorderTime -
 * LeftBorderTime) * width. MeasureOverride rebuilds the pixel copy of the events and the marker
 * children when the width or the event list changes, then adds a fresh cursor or indicator;
 * ArrangeOverride recomputes pixel spans and places markers and cursor. Events closer than one
 * pixel share a marker, and the highlighted event is tracked on markers through HasAdorner and
 * AdornerIndex, which the navigation getters read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaLio.EventExplorerDisplay
{
    public class EventRenderPanel : Panel
    {
        /// <summary>
        /// Assigned once in the static constructor; the four registered with AffectsMeasure (event
        /// list, both borders, cursor position) queue a new measure pass when changed, while the
        /// colour, visibility and indicator properties do not.
        /// </summary>
        public static DependencyProperty EventCoordinatesProperty;
        public static DependencyProperty LeftBorderTimeProperty;
        public static DependencyProperty RightBorderTimeProperty;
        public static DependencyProperty EventColorProperty;
        public static DependencyProperty CursorVisibilityProperty;
        public static DependencyProperty CursorColorBrushProperty;
        public static DependencyProperty CursorPositionProperty;

        public static readonly DependencyProperty IndicatorColorBrushProperty;
        public static readonly DependencyProperty IndicatorLineThicknessProperty;

        /// <summary>
        /// Pixel widths of the cursor and indicator rectangles.
        /// </summary>
        private const double CursorUiElementWidth = 4;
        private const double IndicatorUiElementWidth = 10;
        /// <summary>
        /// A cursor grab needs the mouse strictly within 2 px of the cursor; an event hit accepts
        /// up to 3 px outside its drawn span, edges included.
        /// </summary>
        private const double CursorHitTestTolerance = 2;
        private const double CursorLineThickness = 2;
        private const double EventHitTestTolerance = 3;
        /// <summary>
        /// Marker children, one per group of events less than a pixel apart; each marker's
        /// CoordinateIndex is the EventCoordinates index it was created for.
        /// </summary>
        private List<EventUIElement> uiElements;
        /// <summary>
        /// Pixel copy of EventCoordinates, index-aligned with it; MeasureOverride keeps both counts
        /// equal, which ArrangeOverride and the click hit test rely on.
        /// </summary>
        private List<EventCoordinate> xDrawCoordinates;
        /// <summary>
        /// Fetched on the first highlight and null until then, which makes RemoveAllEventAdorners
        /// do nothing.
        /// </summary>
        private AdornerLayer layer;
        private EventCursorUIElement cursorUiElement;
        private EventCursorUIElement positionIndicatorUiElement;
        /// <summary>
        /// Child indexes returned by InternalChildren.Add, or -1 before the element was first
        /// added; MeasureOverride uses them only as an "ever added" test.
        /// </summary>
        private int positionCursorIndex;
        private int moveableCursorIndex;
        /// <summary>
        /// Set when a new list is assigned and cleared by the next rebuild in MeasureOverride;
        /// changing items inside the existing list does not set it.
        /// </summary>
        private bool eventCoordinatesChanged;

        static EventRenderPanel()
        {
            EventCoordinatesProperty = DependencyProperty.Register("EventCoordinates", typeof(List<EventCoordinate>), typeof(EventRenderPanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure, OnEventCoordinatesChanged));
            LeftBorderTimeProperty = DependencyProperty.Register("LeftBorderTime", typeof(long), typeof(EventRenderPanel),
                new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsMeasure));
            RightBorderTimeProperty = DependencyProperty.Register("RightBorderTime", typeof(long), typeof(EventRenderPanel),
                new FrameworkPropertyMetadata(500L, FrameworkPropertyMetadataOptions.AffectsMeasure));
            EventColorProperty = DependencyProperty.Register("EventColor", typeof(Brush), typeof(EventRenderPanel),
                new PropertyMetadata(Brushes.OrangeRed));
            CursorVisibilityProperty = DependencyProperty.Register("CursorVisibility", typeof(Visibility), typeof(EventRenderPanel),
                new PropertyMetadata(Visibility.Visible));
            CursorColorBrushProperty = DependencyProperty.Register("CursorColorBrush", typeof(Brush), typeof(EventRenderPanel),
                new PropertyMetadata(Brushes.DodgerBlue));
            // The default 500 equals the default RightBorderTime, so the cursor starts at the
            // right edge of the strip.
            CursorPositionProperty = DependencyProperty.Register("CursorPosition", typeof(double), typeof(EventRenderPanel),
                new FrameworkPropertyMetadata(500d, FrameworkPropertyMetadataOptions.AffectsMeasure));
            IndicatorColorBrushProperty = DependencyProperty.Register("IndicatorColorBrush", typeof(Brush), typeof(EventRenderPanel),
                new PropertyMetadata(Brushes.Black));
            IndicatorLineThicknessProperty = DependencyProperty.Register("IndicatorLineThickness", typeof(double), typeof(EventRenderPanel),
                new PropertyMetadata(1d));
        }

        /// <summary>
        /// Forwards to the instance; the flag forces MeasureOverride to rebuild even when the new
        /// list has the same length as the old one.
        /// </summary>
        private static void OnEventCoordinatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EventRenderPanel)?.OnEventCoordinatesChanged();
        }

        private void OnEventCoordinatesChanged()
        {
            eventCoordinatesChanged = true;
        }

        public Visibility CursorVisibility
        {
            get => (Visibility)GetValue(CursorVisibilityProperty);
            set => SetValue(CursorVisibilityProperty, value);
        }

        public Brush CursorColorBrush
        {
            get => (Brush)GetValue(CursorColorBrushProperty);
            set => SetValue(CursorColorBrushProperty, value);
        }

        public double CursorPosition
        {
            get => (double)GetValue(CursorPositionProperty);
            set => SetValue(CursorPositionProperty, value);
        }

        /// <summary>
        /// Visible time span and the divisor of every time-pixel conversion; with equal borders the
        /// double division yields infinity or NaN rather than an exception.
        /// </summary>
        private double xRealWidth => RightBorderTime - LeftBorderTime;

        /// <summary>
        /// Exactly one of these holds: Visible shows the draggable cursor, while Hidden or
        /// Collapsed shows the fixed position indicator instead.
        /// </summary>
        private bool HasMoveableCursor => CursorVisibility == Visibility.Visible;
        private bool HasPositionIndicator => CursorVisibility != Visibility.Visible;

        public List<EventCoordinate> EventCoordinates
        {
            get => (List<EventCoordinate>)GetValue(EventCoordinatesProperty);
            set => SetValue(EventCoordinatesProperty, value);
        }

        public long LeftBorderTime
        {
            get => (long)GetValue(LeftBorderTimeProperty);
            set => SetValue(LeftBorderTimeProperty, value);
        }

        public long RightBorderTime
        {
            get => (long)GetValue(RightBorderTimeProperty);
            set => SetValue(RightBorderTimeProperty, value);
        }

        public Brush EventColor
        {
            get => (Brush)GetValue(EventColorProperty);
            set => SetValue(EventColorProperty, value);
        }

        public Brush IndicatorColorBrush
        {
            get => (Brush)GetValue(IndicatorColorBrushProperty);
            set => SetValue(IndicatorColorBrushProperty, value);
        }

        public double IndicatorLineThickness
        {
            get => (double)GetValue(IndicatorLineThicknessProperty);
            set => SetValue(IndicatorLineThicknessProperty, value);
        }

        public EventRenderPanel()
        {
            xDrawCoordinates = new List<EventCoordinate>();
            uiElements = new List<EventUIElement>();
            // These first instances take the brush defaults; MeasureOverride replaces whichever
            // one is shown with a new instance.
            cursorUiElement = new EventCursorUIElement(0, CursorColorBrush, CursorLineThickness);
            positionIndicatorUiElement = new EventCursorUIElement(0, IndicatorColorBrush, IndicatorLineThickness);
            positionCursorIndex = -1;
            moveableCursorIndex = -1;

            // These handlers drive the cursor drag; the overridden OnMouseLeftButtonDown further
            // down handles event selection.
            MouseLeftButtonDown += OnMouseLeftButtonDown;
            MouseLeftButtonUp += OnMouseLeftButtonUp;
            MouseMove += OnMouseMove;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this);
            // During a drag the cursor follows the mouse and the pixel is turned back into a time,
            // e.g. X 250 of width 1000 over 0..500 gives 125; CursorPosition is not written here,
            // the time only goes out through the event.
            if (IsMouseCaptured)
            {
                cursorUiElement.SetCoordinate(position.X);
                var newCursorTime = position.X / ActualWidth * xRealWidth + LeftBorderTime;
                OnEvtTotalEventCursorPositionChanged(newCursorTime);

            }
            else if (HasMoveableCursor)
            {
                // Without a drag, hovering within 2 px of the cursor shows the horizontal resize
                // pointer as a grab hint.
                if (Math.Abs(position.X - cursorUiElement.OffsetX) < CursorHitTestTolerance)
                    Cursor = Cursors.SizeWE;
                else
                    Cursor = Cursors.Arrow;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ending a drag reports the current CursorPosition, not the last dragged time, so
            // listeners get the property value.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                OnEvtTotalEventCursorPositionChanged(CursorPosition);
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(this);

            // A drag starts only when the press lands within 2 px of the cursor's current offset.
            if (Math.Abs(position.X - cursorUiElement.OffsetX) < CursorHitTestTolerance)
                CaptureMouse();
        }

        public event Action<EventElementSelectionEventArgs> EvtEventElementSelection;
        public event Action<double> EvtTotalEventCursorPositionChanged;

        private void OnEvtEventElementSelection(EventElementSelectionEventArgs obj)
        {
            EvtEventElementSelection?.Invoke(obj);
        }

        protected virtual void OnEvtTotalEventCursorPositionChanged(double obj)
        {
            EvtTotalEventCursorPositionChanged?.Invoke(obj);
        }

        /// <summary>
        /// The out value is the highlighted event's index, not the returned one's; the result is
        /// null when nothing is highlighted or the highlighted event is the last.
        /// </summary>
        public EventCoordinate GetNextEventCoordinate(out int adornerIndex)
        {
            adornerIndex = GetIndexFromHilightAdorner();

            if (adornerIndex >= 0 && adornerIndex < EventCoordinates.Count - 1)
                return EventCoordinates[adornerIndex + 1];

            return null;
        }

        /// <summary>
        /// Returns the first event in list order whose start X1 is at or after pos, in the list's
        /// time units; for a list sorted by start that is the next event from pos. Null and -1 when
        /// none qualifies.
        /// </summary>
        public EventCoordinate GetNextEventCoordinatePos(double pos, out int adornerIndex)
        {
            int i = 0;
            adornerIndex = -1;
            foreach (var elem in EventCoordinates)
            {
                if (pos <= elem.X1)
                {
                    adornerIndex = i;
                    return elem;
                }
                i++;
            }

            return null;
        }
        /// <summary>
        /// Returns the final event and its index, but only while some event is highlighted;
        /// otherwise null and -1.
        /// </summary>
        public EventCoordinate GetLastEventCoordinate(out int lastAdornerIndex)
        {
            int adornerIndex = GetIndexFromHilightAdorner();
            if (adornerIndex >= 0 && adornerIndex < EventCoordinates.Count)
            {
                EventCoordinate lastEventCoordinate = EventCoordinates[EventCoordinates.Count - 1];
                lastAdornerIndex = EventCoordinates.Count - 1;
                return lastEventCoordinate;
            }
            lastAdornerIndex = -1;
            return null;
        }

        /// <summary>
        /// Unlike the other navigation getters it needs no highlight; null for an empty list.
        /// </summary>
        public EventCoordinate GetFirstEventCoordinate()
        {
            return EventCoordinates.Count > 0 ? EventCoordinates[0] : null;
        }


        /// <summary>
        /// Null when nothing is highlighted or the highlighted event is the first.
        /// </summary>
        public EventCoordinate GetPreviousEventCoordinate(out int adornerIndex)
        {
            adornerIndex = GetIndexFromHilightAdorner();

            if (adornerIndex > 0 && adornerIndex < EventCoordinates.Count)
                return EventCoordinates[adornerIndex - 1];

            return null;
        }


        /// <summary>
        /// Clears every highlight, then highlights the marker covering the event index and stores
        /// that event index on it, so the navigation getters return the requested event even when
        /// the marker was made for an earlier one.
        /// </summary>
        public void SetAdorner(int adornerIndex)
        {
            RemoveAllEventAdorners();

            if (EventCoordinates.Count > adornerIndex)
            {
                layer = AdornerLayer.GetAdornerLayer(this);

                var uiElement = GetUiElement(adornerIndex);

                uiElement.AdornerIndex = adornerIndex;
                layer.Add(new EventHiliteAdorner(uiElement));
                uiElement.HasAdorner = true;
            }
        }

        /// <summary>
        /// Several events closer than a pixel share one marker, so this returns the last marker
        /// whose event index is at or before the given one.
        /// </summary>
        private EventUIElement GetUiElement(int adornerIndex)
        {
            // Example: markers for events 0, 3 and 7; index 5 scans back past 7 and returns the
            // marker for 3. Null when no marker qualifies.
            for (var i = uiElements.Count - 1; i >= 0; i--)
            {
                if (uiElements[i].CoordinateIndex <= adornerIndex)
                {
                    return uiElements[i];
                }
            }
            return null;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (EventCoordinates == null)
                return base.ArrangeOverride(finalSize);

            // Pixel spans are recomputed at the final width; xDrawCoordinates must already hold
            // one entry per event.
            for (int j = 0; j < EventCoordinates.Count; j++)
            {
                var x = (EventCoordinates[j].X1 - LeftBorderTime) / xRealWidth * finalSize.Width;
                var r = (EventCoordinates[j].X2 - LeftBorderTime) / xRealWidth * finalSize.Width;
                var l = r;
                // Spans under one pixel are widened to exactly one pixel from their start so they
                // stay visible, e.g. 100.2..100.6 becomes 100.2..101.2.
                if (Math.Abs(x - l) < 1)
                {
                    l = x + 1;
                }

                xDrawCoordinates[j].X1 = x;
                xDrawCoordinates[j].X2 = l;
            }

            // MinValue lets the first marker always be placed; later markers are placed only when
            // their start is more than 1 px past the last placed one, the same spacing rule used
            // when they were created.
            double previousOffset = Double.MinValue;
            for (var i = 0; i < uiElements.Count; i++)
            {
                int coordinateIndex = uiElements[i].CoordinateIndex;
                if (xDrawCoordinates[coordinateIndex].X1 - previousOffset > 1)
                {
                    // Laid out at x 0, y 5, 20 px tall and as wide as its span, then handed the
                    // span through SetCoordinate.
                    uiElements[i].Arrange(new Rect(0, 5, xDrawCoordinates[coordinateIndex].Width, 20));
                    uiElements[i].SetCoordinate(xDrawCoordinates[coordinateIndex]);
                    previousOffset = xDrawCoordinates[coordinateIndex].X1;
                }

            }

            // Cursor and indicator both get the cursor pixel, whichever is a child; e.g.
            // CursorPosition 500 on 0..500 at width 800 gives 800, the right edge.
            var newPosX = ((CursorPosition - LeftBorderTime) / xRealWidth) * finalSize.Width;
            cursorUiElement.Arrange(new Rect(0, 0, CursorUiElementWidth, ActualHeight));
            cursorUiElement.SetCoordinate(newPosX);

            positionIndicatorUiElement.Arrange(new Rect(0, 0, IndicatorUiElementWidth, ActualHeight));
            positionIndicatorUiElement.SetCoordinate(newPosX);

            return base.ArrangeOverride(finalSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            const double Tolerance = 0.01;
            // Draw coordinates and markers are rebuilt only when the width or the event list (a new
            // list, or a changed length) changes. Other remeasures, such as a border or cursor
            // change, reuse the old pixel positions.
            var sizeChanged = Math.Abs(availableSize.Width - ActualWidth) > Tolerance;
            if (EventCoordinates == null)
                return base.MeasureOverride(availableSize);

            if (sizeChanged || eventCoordinatesChanged || xDrawCoordinates.Count != EventCoordinates.Count)
            {
                eventCoordinatesChanged = false;
                // Rearanged draw coordinates
                xDrawCoordinates.Clear();
                foreach (EventCoordinate eventCoordinate in EventCoordinates)
                {
                    // These spans use the available width and are not widened; ArrangeOverride
                    // applies the one-pixel minimum.
                    var x = (eventCoordinate.X1 - LeftBorderTime) / xRealWidth * availableSize.Width;
                    var r = (eventCoordinate.X2 - LeftBorderTime) / xRealWidth * availableSize.Width;
                    xDrawCoordinates.Add(new EventCoordinate(x, r));
                }
                // Rebuilding clears all children, including the old cursor and indicator, so the
                // code below adds them again.
                isSizeChanged(xDrawCoordinates);

            }
            else
            {
                // Without a rebuild the highlight is reattached to the same marker and event index
                // on the existing markers.
                var adornerIndex = GetIndexFromHilightAdorner();

                if (adornerIndex != -1)
                    SetAdorner(adornerIndex);

                // Force refresh of graphics elements
                if (positionCursorIndex != -1)
                    InternalChildren.Remove(positionIndicatorUiElement);
                // Children are removed by instance, so shifted indexes do not matter. The cursor is
                // then re-added below as a new instance.
                if (moveableCursorIndex != -1)
                    InternalChildren.Remove(cursorUiElement);
            }

            // Only one of cursor or indicator is added, chosen by CursorVisibility; each pass
            // creates a new instance, so earlier references no longer point at the child.
            var newCursorPosX = (CursorPosition - LeftBorderTime) / xRealWidth * availableSize.Width;
            if (HasMoveableCursor)
            {
                cursorUiElement = new EventCursorUIElement(CursorPosition, CursorColorBrush, CursorLineThickness);
                moveableCursorIndex = InternalChildren.Add(cursorUiElement);
                cursorUiElement.Measure(availableSize);
                cursorUiElement.SetCoordinate(newCursorPosX);
            }

            // Markers are remeasured and re-fed their pixel spans even when no rebuild happened.
            for (var i = 0; i < uiElements.Count; i++)
            {
                uiElements[i].Measure(availableSize);

                int coordinateIndex = uiElements[i].CoordinateIndex;
                uiElements[i].SetCoordinate(xDrawCoordinates[coordinateIndex]);

            }

            if (HasPositionIndicator)
            {
                positionIndicatorUiElement = new EventCursorUIElement(CursorPosition, IndicatorColorBrush, IndicatorLineThickness);
                positionCursorIndex = InternalChildren.Add(positionIndicatorUiElement);
                positionIndicatorUiElement.SetCoordinate(newCursorPosX);
                positionIndicatorUiElement.Measure(availableSize);
            }

            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Rebuilds the marker children; the highlighted event index is read from the old markers
        /// first so it can be carried to a new marker made for that same event.
        /// </summary>
        private void isSizeChanged(List<EventCoordinate> xDrawCoordinates)
        {
            var adornerIndex = GetIndexFromHilightAdorner();

            if (adornerIndex != -1)
                SetAdorner(adornerIndex);

            InternalChildren.Clear();
            uiElements.Clear();
            int childIndex = 0;
            // Example: starts at 10, 10.5, 11.2 and 12 px give markers for events 0 and 2 only;
            // 10.5 is within 1 px of 10, and 12 is not more than 1 px past 11.2.
            double previousOffset = 0;
            foreach (EventCoordinate coordinate in EventCoordinates)
            {
                if (childIndex == 0)
                {
                    EventUIElement eventUIElement = new EventUIElement(coordinate, EventColor, childIndex, adornerIndex);
                    AddEventElement(eventUIElement, childIndex, adornerIndex);
                    previousOffset = xDrawCoordinates[childIndex].X1;
                }
                else
                {
                    if (previousOffset + 1 < xDrawCoordinates[childIndex].X1)
                    {
                        EventUIElement eventUIElement = new EventUIElement(coordinate, EventColor, childIndex, adornerIndex);
                        AddEventElement(eventUIElement, childIndex, adornerIndex);
                        previousOffset = xDrawCoordinates[childIndex].X1;
                    }
                }

                // Counts every event, so it stays equal to the event index even for events that
                // get no marker.
                childIndex++;
            }
        }

        /// <summary>
        /// Keeps InternalChildren and uiElements in step, and adds the highlight adorner only when
        /// this marker's event index equals the carried-over one.
        /// </summary>
        private void AddEventElement(EventUIElement eventUIElement, int childIndex, int adornerIndex)
        {
            var uiIndex = InternalChildren.Add(eventUIElement);
            uiElements.Add(eventUIElement);
            if (childIndex == adornerIndex)
            {
                layer = AdornerLayer.GetAdornerLayer(this);

                layer.Add(new EventHiliteAdorner(eventUIElement));
                eventUIElement.HasAdorner = true;
            }
        }

        /// <summary>
        /// Returns the event index stored on the first highlighted marker, not the marker's
        /// position in uiElements; -1 when none is highlighted. The navigation getters and each
        /// rebuild depend on it.
        /// </summary>
        private int GetIndexFromHilightAdorner()
        {
            var index = -1;
            for (int i = 0; i < uiElements.Count; i++)
            {
                if (uiElements[i].HasAdorner)
                {
                    index = uiElements[i].AdornerIndex;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Finds the first event whose drawn span, widened by 3 px on each side, contains the click
        /// X; the position is taken relative to the clicked element (e.Source).
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var position = e.GetPosition((UIElement)e.Source);

            var index = 0;
            var selected = false;
            EventCoordinate hitCoordinate = null;
            foreach (var coordinate in xDrawCoordinates)
            {
                var left = coordinate.X1;
                var right = coordinate.X2;

                if (left - EventHitTestTolerance <= position.X && right + EventHitTestTolerance >= position.X)
                {
                    selected = true;
                    hitCoordinate = EventCoordinates[index];
                    break;
                }
                index++;
            }
            if (selected)
            {
                RemoveAllEventAdorners();
                layer = AdornerLayer.GetAdornerLayer(this);
                // A hit is highlighted only when the click landed on a marker, and the stored
                // index is that marker's own event index.
                if (e.Source is EventUIElement eventUIElement)
                {
                    layer.Add(new EventHiliteAdorner(e.Source as UIElement));
                    eventUIElement.AdornerIndex = eventUIElement.CoordinateIndex;
                    eventUIElement.HasAdorner = true;
                }
                e.Handled = true;
            }

            // Raised on every click; without a hit, EventCoordinate is null, Selected is false and
            // Index equals the event count. Tag must hold a boxed int, or the unboxing cast
            // throws.
            var selection = new EventElementSelectionEventArgs()
                                                        {
                                                            EventCoordinate = hitCoordinate,
                                                            Index = index,
                                                            Selected = selected,
                                                            PanelIndex = (int)Tag
                                                        };
            OnEvtEventElementSelection(selection);
        }

        /// <summary>
        /// Does nothing before the layer was first fetched; otherwise clears HasAdorner on every
        /// marker and removes its adorner.
        /// </summary>
        public void RemoveAllEventAdorners()
        {
            if (layer != null)
            {
                foreach (var uiEvent in uiElements)
                {
                    RemoveEventAdorner(uiEvent);
                }
            }
        }

        private void RemoveEventAdorner(EventUIElement uiElement)
        {
            uiElement.HasAdorner = false;
            // GetAdorners gives null for a marker without adorners; only the first adorner in the
            // returned array is removed.
            var adorners = layer.GetAdorners(uiElement);
            if (adorners != null)
            {
                var adorner = adorners[0];
                layer.Remove(adorner);
            }
        }

    }
}
