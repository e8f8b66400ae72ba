/*
 * Code-behind for a control that shows one event panel per item of EventItemsControl and lets the
 * user move between the events of the selected panel. Navigation requests arrive as panel indexes.
 * Each one finds that panel's EventRenderPanel through the visual tree and asks it for the target
 * event's coordinate. It then shifts the view model's time window so that event sits on the right
 * border, places the adorner and raises EvtEventSelection. A click on a panel label toggles that
 * panel's selection in the view model and jumps to its first event. DataContext must be an
 * EventsExplorerCtrlViewModel before any scroll method runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfTools;
using Xceed.Wpf.Toolkit;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// Interaktionslogik für eventsExplorerCtrl.xaml
    /// </summary>
    public partial class EventsExplorerCtrl : UserControl
    {
        public EventsExplorerCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised after a panel label click, carrying the panel index, the panel's EventName and
        /// whether the selection actually changed.
        /// </summary>
        public event Action<EventPanelSelectionEventArgs> EvtEventPanelSelection;

        protected virtual void OnEvtEventPanelSelection(EventPanelSelectionEventArgs obj)
        {
            EvtEventPanelSelection?.Invoke(obj);
        }

        /// <summary>
        /// Raised by the four navigation methods and when a render panel reports its own element
        /// selection or deselection.
        /// </summary>
        public event Action<EventElementSelectionEventArgs> EvtEventSelection;

        protected virtual void OnEvtEventSelection(EventElementSelectionEventArgs obj)
        {
            EvtEventSelection?.Invoke(obj);
        }

        public event Action<double> EvtTotalEventCursorPositionChanged;

        protected virtual void OnEvtTotalEventCursorPositionChanged(double obj)
        {
            EvtTotalEventCursorPositionChanged?.Invoke(obj);
        }

        /// <summary>
        /// Does nothing when the index has no panel or the panel returns no coordinate; otherwise
        /// it scrolls, places the adorner and raises the selection event, in that order.
        /// </summary>
        public void ScrollToLastEvent(int panelIndex)
        {
            var erp = GetEventRenderPanelByIndex(panelIndex);
            if (erp != null)
            {
                int lastIndex;
                var ec = erp.GetLastEventCoordinate(out lastIndex);
                if (ec != null)
                {
                    ScrollTo(ec);
                    // GetLastEventCoordinate returns the index of the returned event itself, so it
                    // is used unchanged for the adorner and the selection event.
                    erp.SetAdorner(lastIndex);
                    UpdateSelectedEventOnDataContext(panelIndex, lastIndex, ec);
                }
            }
        }

        public void ScrollToFirstEvent(int panelIndex)
        {
            var erp = GetEventRenderPanelByIndex(panelIndex);
            if (erp != null)
            {
                var ec = erp.GetFirstEventCoordinate();
                if (ec != null)
                {
                    ScrollTo(ec);
                    // so that the first event will have this adorner
                    erp.SetAdorner(0);
                    UpdateSelectedEventOnDataContext(panelIndex, 0, ec);
                }
            }
        }

        /// <summary>
        /// Set the position of the cursor, connect the input argument with x-axis time range
        /// </summary>
        /// <param name="pos"></param>
        public void SetTotalEventsCursorPosition(double pos)
        {
           // Only relays the value; the view model calls this when the total range control's
           // cursor moves, so subscribers here see those moves.
           OnEvtTotalEventCursorPositionChanged(pos);
        }

        public void ScrollToNextEvent(int panelIndex)
        {
            var erp = GetEventRenderPanelByIndex(panelIndex);
            if (erp != null)
            {
                int currentIndex;
                var ec = erp.GetNextEventCoordinate(out currentIndex);
                if (ec != null)
                {
                    ScrollTo(ec);
                    // The panel returns the highlighted index; the returned event is the one after
                    // it, so the adorner and the selection event both take that index.
                    erp.SetAdorner(currentIndex + 1);
                    UpdateSelectedEventOnDataContext(panelIndex, currentIndex + 1, ec);
                }
            }
        }

        public void ScrollToPreviousEvent(int panelIndex)
        {
            var erp = GetEventRenderPanelByIndex(panelIndex);
            if (erp != null)
            {
                int currentIndex;
                var ec = erp.GetPreviousEventCoordinate(out currentIndex);
                if (ec != null)
                {
                    ScrollTo(ec);
                    // Mirrors the next-event case: the returned event is the one before the
                    // highlighted index, used for both the adorner and the selection event.
                    erp.SetAdorner(currentIndex - 1);
                    UpdateSelectedEventOnDataContext(panelIndex, currentIndex - 1, ec);
                }
            }
        }

        /// <summary>
        /// Always reports Selected = true; deselections reach EvtEventSelection only through the
        /// render panel handler below.
        /// </summary>
        private void UpdateSelectedEventOnDataContext(int panelIndex, int index, EventCoordinate ec)
        {
            EventElementSelectionEventArgs args = new EventElementSelectionEventArgs
            {
                PanelIndex = panelIndex,
                Index = index,
                Selected = true,
                EventCoordinate = ec,
                
            };
            OnEvtEventSelection(args);
        }

        /// <summary>
        /// Keeps the current window width and puts the event's X1 on the right border, clamping the
        /// left border at 0. Example: with borders 0 and 100 and X1 = 170, the window is 100, left
        /// becomes 70, right 170 and the cursor 170. With X1 = 50, left becomes max(0, -50) = 0 and
        /// right 100, so the cursor at 50 lies inside the window.
        /// </summary>
        private void ScrollTo(EventCoordinate ec)
        {
            var model = ((EventsExplorerCtrlViewModel) DataContext);
            var window = model.RightBorderTime - model.LeftBorderTime;
            model.LeftBorderTime = Math.Max(0, (long)(ec.X1 - window));
            // Right has to be set after Left because it is computed from the new, possibly
            // clamped, left border.
            model.RightBorderTime = model.LeftBorderTime + window;
            model.TotalEventCursorPosition = (long)ec.X1;
        }

        /// <summary>
        /// Only indexes from 0 to Items.Count - 1 reach the lookup; any other index, including -1,
        /// falls through to null, which the scroll methods treat as nothing to do.
        /// </summary>
        private EventRenderPanel GetEventRenderPanelByIndex(int i)
        {
            for (int cnt = 0; cnt < EventItemsControl.Items.Count; cnt++)
            {
                if (cnt==i)
                    return WpfTools.WpfHelper.FindVisualChild<EventRenderPanel>(EventItemsControl.ItemContainerGenerator.ContainerFromIndex(cnt));
            }
            
            return null;
        }

        private void PanelOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((IInputElement)e.Source);
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((IInputElement)e.Source);

        }

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((IInputElement)e.Source);

            // Marking the event handled stops the button-up from routing further up the element
            // tree.
            e.Handled = true;
        }

        private void LabelOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition((IInputElement)e.Source);

            // The label's Tag must hold the panel index as integer text, or int.Parse throws.
            var selectedIndex = int.Parse(((Label)sender).Tag.ToString());

            EventsExplorerCtrlViewModel eventsExplorerCtrlViewModel = (EventsExplorerCtrlViewModel)DataContext;
            // Acts as a toggle: clicking the label of an already selected panel deselects it, and
            // the returned flag is then false.
            bool selectedChanged = eventsExplorerCtrlViewModel.SetEventPanelSelected(selectedIndex);

            // Clearing every panel's adorners first leaves only the one ScrollToFirstEvent places
            // on index 0 of the clicked panel; the scroll runs even when the click deselected the
            // panel.
            RemoveAllAdorners();

            ScrollToFirstEvent(selectedIndex);

            // Raised last, after the view model and the time window already reflect the click.
            OnEvtEventPanelSelection(new EventPanelSelectionEventArgs(selectedIndex,eventsExplorerCtrlViewModel.EventPlotItems[selectedIndex].EventName,selectedChanged));
           
        }

        public void RemoveAllAdorners()
        {
            for (int cnt = 0; cnt < EventItemsControl.Items.Count; cnt++)
            {
                WpfTools.WpfHelper.FindVisualChild<EventRenderPanel>(EventItemsControl.ItemContainerGenerator.ContainerFromIndex(cnt))
                    .RemoveAllEventAdorners();
            }
        }

        /// <summary>
        /// Keeps adorners on a single panel: a selection in one panel clears the adorners of every
        /// other panel, while a deselection is forwarded without touching any panel.
        /// </summary>
        private void EventRenderPanel_OnEvtEventElementSelection(EventElementSelectionEventArgs args)
        {
            if (!args.Selected)
            {
                OnEvtEventSelection(args);
                return;
            }


            for (int cnt = 0; cnt < EventItemsControl.Items.Count; cnt++)
            {
                if (cnt
                    == args.PanelIndex)
                    continue;

                WpfTools.WpfHelper.FindVisualChild<EventRenderPanel>(EventItemsControl.ItemContainerGenerator.ContainerFromIndex(cnt))
                    .RemoveAllEventAdorners();
            }
            OnEvtEventSelection(args);
        }

        private void SpinnerOnValueChanged(object sender, SpinEventArgs e)
        {
            // Each spin step changes the window width by one TimeRanges step while the left border
            // stays fixed.
            var viewModel = this.DataContext as EventsExplorerCtrlViewModel;
            
            if (e.Direction == SpinDirection.Increase)
                viewModel.IncrementTimeRanges();
            else
                viewModel.DecrementTimeRanges();
        }

        public void ShowGroupHeader(bool show)
        {
            return;
        }

        private void LabelOnMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
