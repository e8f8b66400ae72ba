/*
 * Holds the shared state behind the event explorer: the list of event plots, the visible time
 * window, the cursor position and which panel is selected. The border and cursor setters push each
 * new value into every EventPlotData. The cursor also goes to a separate TotalRangeCtrlViewModel,
 * which this class creates and attaches to the control's TotalRangeEventCtrl. Navigation commands
 * act only while a panel is selected and delegate to EventsExplorerCtrl, which reads and writes
 * this object's borders and cursor back through its DataContext. Cursor moves made in the total
 * range control travel the other way, through the control's SetTotalEventsCursorPosition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.EventExplorerDisplay
{
    public class EventsExplorerCtrlViewModel : ViewModelBase
    {
        public ObservableCollection<EventPlotData> EventPlotItems { get; private set; }

        /// <summary>
        /// The control this view model drives; the constructor that receives it also makes this
        /// object its DataContext.
        /// </summary>
        private readonly EventsExplorerCtrl eventsExplorer;

        private long rightBorderTime;
        private long leftBorderTime;
        /// <summary>
        /// -1 means no panel is selected; the navigation commands return early in that state.
        /// </summary>
        private int selectedEventsPanelIndex;
        private long totalRightBorderTime;
        private EventPlotData totalEventPlotData;
        private long totalEventCursorPosition;
        private TotalRangeCtrlViewModel totalRangeCtrlViewModel;

        public long LeftBorderTime
        {
            get => leftBorderTime;
            // Assigns the field before fanning out, so the getter already reports the new value
            // while each plot item is updated; items added later keep their own border until the
            // next assignment.
            set
            {
                leftBorderTime = value;
                foreach (var eventdata in EventPlotItems)
                {
                    eventdata.LeftBorderTime = value;
                }

                OnChanged("LeftBorderTime");
            }
        }

        public long RightBorderTime
        {
            get => rightBorderTime;
            set
            {
                rightBorderTime = value;
                foreach (var eventdata in EventPlotItems)
                {
                    eventdata.RightBorderTime = value;
                }

                OnChanged("RightBorderTime");
            }
        }

        public long TotalLeftBorderTime { get; set; }
        /// <summary>
        /// Computed on each read, so changes to IsVisible must be announced by raising this
        /// property's name, as OnUnhideAllEvents and EventDataOnEvtEventHide do. It is true only
        /// when at least two items are visible: two visible items give true, one or none give
        /// false.
        /// </summary>
        public bool IsLastEventVisible
        {
            get
            {
                int count = 0;
                foreach (var plotDataItem in EventPlotItems)
                {
                    if (plotDataItem.IsVisible)
                        count++;
                }

                return count > 1;
            }
        }

        /// <summary>
        /// True when any item is HiddenByUser; also recomputed on every read.
        /// </summary>
        public bool AreEventsHidden
        {
            get
            {
                int count = 0;
                foreach (var plotDataItem in EventPlotItems)
                {
                    if (plotDataItem.HiddenByUser)
                        count++;
                }

                return count>0;
            }
        }

        public long TotalEventCursorPosition
        {
            get => totalEventCursorPosition;
            set
            {
                totalEventCursorPosition = value;
                // set position of cursor in the data context of total range ctrl
                totalRangeCtrlViewModel.EventCursorPosition = value;

                // Every plot item draws its indicator at the same position as the total range
                // cursor.
                foreach (var item in EventPlotItems)
                {
                    item.IndicatorPosition = value;
                }
              
                OnChanged("TotalEventCursorPosition");
            }
        }

        public long TotalRightBorderTime
        {
            get => totalRightBorderTime;
            set
            {
                totalRightBorderTime = value;
                OnChanged("TotalRightBorderTime");
            }
        }

        public EventPlotData TotalEventPlotData
        {
            get => totalEventPlotData;
            set
            {
                totalEventPlotData = value;
                OnChanged("TotalEventPlotData");
            }
        }

        /// <summary>
        /// Read-only view of the selection, -1 when no panel is selected.
        /// </summary>
        public int TotalEventsPanelIndex => selectedEventsPanelIndex;
        public EventDisplayTimeRanges TimeRanges { get; set; }

        public int EventLabelWidth { get; set; }

        public ICommand CmdScrollToNextEvent { get; set; }
        public ICommand CmdScrollToPreviousEvent { get; set; }
        public ICommand CmdScrollToLastEvent { get; set; }
        public ICommand CmdScrollToFirstEvent { get; set; }
        public ICommand CmdUnhideAllEvents { get; set; }

        /// <summary>
        /// Creates its own control and fills it with two sample plots; unlike the other
        /// constructor, it does not set the control's DataContext.
        /// </summary>
        public EventsExplorerCtrlViewModel()
        {
            eventsExplorer = new EventsExplorerCtrl();

            Construct();

            this.SetEventPlotItems();
        }

        public EventsExplorerCtrlViewModel(EventsExplorerCtrl eventsExplorer)
        {
            // The field must be assigned before Construct, which reaches into the control's
            // TotalRangeEventCtrl.
            this.eventsExplorer = eventsExplorer;
            Construct();
            eventsExplorer.DataContext = this;
        }

        private void Construct()
        {
            // Created first because the border and cursor setters iterate it.
            EventPlotItems = new ObservableCollection<EventPlotData>();

            int lw = 160;
            EventLabelWidth = lw;

            selectedEventsPanelIndex = -1;

            // All five commands report that they can always execute; the scroll handlers check for
            // a selected panel themselves.
            CmdScrollToPreviousEvent = new ActionCommand(OnScrollToPreviousEvent, OnCanScrollToPreviousEvent);
            CmdScrollToNextEvent = new ActionCommand(OnScrollToNextEvent, OnCanScrollToNextEvent);
            CmdScrollToLastEvent = new ActionCommand(OnScrollToLastEvent, OnCanScrollToLastEvent);
            CmdScrollToFirstEvent = new ActionCommand(OnScrollToFirstEvent, OnCanScrollToFirstEvent);
            CmdUnhideAllEvents = new ActionCommand(OnUnhideAllEvents, OnCanExecuteUnhideAllEvents);

            TimeRanges = new EventDisplayTimeRanges();

            TotalEventPlotData = new EventPlotData();
            TotalEventPlotData.EventCoordinatesList = new List<EventCoordinate>();

            totalRangeCtrlViewModel = new TotalRangeCtrlViewModel();
            eventsExplorer.TotalRangeEventCtrl.DataContext = totalRangeCtrlViewModel;            
            // Relies on TotalRangeCtrlViewModel having created its EventPlotData with a list,
            // since Clear is called on it directly.
            totalRangeCtrlViewModel.EventPlotData.EventCoordinatesList.Clear();
            totalRangeCtrlViewModel.EventCursorPosition = 250;
            // Cursor moves in the total range control are passed on to the control, which raises
            // EvtTotalEventCursorPositionChanged.
            totalRangeCtrlViewModel.EvtTotalEventCursorPositionChanged += TotalRangeCtrlViewModelOnEvtTotalEventCursorPositionChanged;
        }

        private bool OnCanExecuteUnhideAllEvents(object obj)
        {
            return true;
        }

        private void OnUnhideAllEvents(object obj)
        {
            foreach (var plotDataItem in EventPlotItems)
            {
                if (plotDataItem.HiddenByUser)
                {
                    plotDataItem.SetUnHidden();
                }
            }
            // Both properties are computed, so they are announced explicitly once all items are
            // unhidden.
            OnChanged("AreEventsHidden");
            OnChanged("IsLastEventVisible");

        }

        private void TotalRangeCtrlViewModelOnEvtTotalEventCursorPositionChanged(double obj)
        {
            eventsExplorer?.SetTotalEventsCursorPosition(obj);
        }

        private void SetEventPlotItems()
        {
            var eventPlot = CreateEventData(0);
            
            EventPlotItems.Add(eventPlot);

            var epd2 = CreateEventData(1);
            
            EventPlotItems.Add(epd2);
        }

        /// <summary>
        /// Builds four fixed coordinates and shifts the second and fourth by index: index 0 gives
        /// (25,30) and (170,171), index 1 gives (35,40) and (190,201). Index 0 is blue and any
        /// other index LimeGreen.
        /// </summary>
        private static EventPlotData CreateEventData(int index)
        {
            List<EventCoordinate> eventCoordinates = new List<EventCoordinate>();
            eventCoordinates.Add(new EventCoordinate(1, 20));
            eventCoordinates.Add(new EventCoordinate(25+index*10, 30 + index * 10));
            eventCoordinates.Add(new EventCoordinate(100, 150));
            eventCoordinates.Add(new EventCoordinate(170 + index * 20, 171 + index * 30));
            EventPlotData eventPlot = new EventPlotData(0, $"Event{index+1}", eventCoordinates, Guid.Empty);
            if (index == 0)
                eventPlot.EventColor = new SolidColorBrush(Colors.Blue);
            else
                eventPlot.EventColor = new SolidColorBrush(Colors.LimeGreen);
            return eventPlot;
        }

        public void ShowGroupHeader(bool show)
        {
            eventsExplorer?.ShowGroupHeader(show);
        }

        public void DeselectEventsPanel()
        {
            selectedEventsPanelIndex = -1;
            foreach (var plotDataItem in EventPlotItems)
            {
                plotDataItem.EventPanelSelected = false;
            }
        }

        /// <summary>
        /// Returns true when selection of control was changed.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetEventPanelSelected(int index)
        {
            // Acts as a toggle. Example: with panel 1 selected, calling with 1 clears all flags,
            // sets the index to -1 and returns false. Calling with 0 instead selects panel 0,
            // copies its coordinates and returns true. The index must lie within EventPlotItems,
            // or the indexer throws.
            var wasAlreadySelected = EventPlotItems[index].EventPanelSelected;
            if (wasAlreadySelected)
            {
                selectedEventsPanelIndex = -1;
            }

            foreach (var plotDataItem in EventPlotItems)
            {
                plotDataItem.EventPanelSelected = false;
            }

            if (!wasAlreadySelected)
            {
                EventPlotItems[index].EventPanelSelected = true;
                selectedEventsPanelIndex = index;

                // TotalEventPlotData keeps its list object, which is refilled with the selected
                // panel's own coordinate instances.
                TotalEventPlotData.EventCoordinatesList.Clear();
                foreach (var eventCoordinate in EventPlotItems[index].EventCoordinatesList)
                {
                    TotalEventPlotData.EventCoordinatesList.Add(eventCoordinate);
                }

                // The total range control instead gets a new list object, filled with each
                // coordinate's Copy() result.
                totalRangeCtrlViewModel.EventPlotData.EventCoordinatesList = new List<EventCoordinate>();
                foreach (var eventCoordinate in EventPlotItems[index].Copy().EventCoordinatesList)
                {
                    totalRangeCtrlViewModel.EventPlotData.EventCoordinatesList.Add(eventCoordinate.Copy());
                }
            }

            // Raised in both branches, deselection included.
            OnChanged("TotalEventsPanelIndex");

            return !wasAlreadySelected;
        }

        #region COMMANDS

        private bool OnCanScrollToNextEvent(object obj)
        {
            return true;
        }

        private void OnScrollToNextEvent(object obj)
        {
            // With no panel selected there is nothing to navigate.
            if (selectedEventsPanelIndex == -1)
                return;
            if (eventsExplorer == null)
                return;

            eventsExplorer.ScrollToNextEvent(selectedEventsPanelIndex);
        }

        private bool OnCanScrollToLastEvent(object obj)
        {
            return true;
        }

        private void OnScrollToLastEvent(object obj)
        {
            if (selectedEventsPanelIndex == -1)
                return;

            if (eventsExplorer == null)
                return;

            eventsExplorer.ScrollToLastEvent(selectedEventsPanelIndex);
        }

        private bool OnCanScrollToFirstEvent(object obj)
        {
            return true;
        }

        private void OnScrollToFirstEvent(object obj)
        {
            if (selectedEventsPanelIndex == -1)
                return;

            if (eventsExplorer == null)
                return;

            eventsExplorer.ScrollToFirstEvent(selectedEventsPanelIndex);
        }


        private bool OnCanScrollToPreviousEvent(object obj)
        {
            return true;
        }

        private void OnScrollToPreviousEvent(object obj)
        {
            if (selectedEventsPanelIndex == -1)
                return;

            if (eventsExplorer == null)
                return;
            eventsExplorer.ScrollToPreviousEvent(selectedEventsPanelIndex);
        }
        #endregion

  
        public void IncrementTimeRanges()
        {
            TimeRanges.Increment();
            // The left border stays put and only the right border moves, so the window takes the
            // new step width.
            RightBorderTime = LeftBorderTime + TimeRanges.ActualValueInMicroSeconds;
        }

        public void DecrementTimeRanges()
        {
            TimeRanges.Decrement();
            RightBorderTime = LeftBorderTime + TimeRanges.ActualValueInMicroSeconds;
        }

        public void SetToMaxRange(int left, long right)
        {
            LeftBorderTime = left;
            // Never shrinks the window: with RightBorderTime 500, a right of 300 leaves it at 500,
            // while 800 raises it to 800.
            RightBorderTime = Math.Max(RightBorderTime, right);

            // Integer division of the right argument, not of the widened border: right 2500 gives
            // 2 and right 300 gives 0.
            TimeRanges.MaxValue = (right)/1000;
            TotalLeftBorderTime = left;
            TotalRightBorderTime = RightBorderTime;

            // to total range ctrl view model
            totalRangeCtrlViewModel.TotalLeftBorderTime = leftBorderTime;
            totalRangeCtrlViewModel.TotalRightBorderTime = rightBorderTime;
        }

        public void SetEventPlotItems(EventPlotInfos eventPlotInfos)
        {
            // Unsubscribing before Clear stops removed items from notifying this view model and
            // keeps their event from holding a reference to it.
            foreach (var epd in EventPlotItems)
            {
                epd.EvtEventHide -= EventDataOnEvtEventHide;
            }
           
            EventPlotItems.Clear();
            // Flattens every group into one list, keeping the group order.
            foreach (var eventDataInfo in eventPlotInfos.EventPlotDataInfos)
            {
                foreach (var eventData in eventDataInfo.Value)
                {
                    // Items are added unchanged when TrialID is 0 or less; otherwise the key's
                    // ToString() text followed by ": " is prepended to EventUserName.
                    EventPlotItems.Add(eventData);
                    
                    //append number of iteration
                    if (eventDataInfo.Key.TrialID>0)
                        eventData.EventUserName =$"{eventDataInfo.Key}: " + eventData.EventUserName;

                    eventData.EvtEventHide += EventDataOnEvtEventHide;
                }
            }
        }

        /// <summary>
        /// Hiding an item changes both computed properties, so both are announced again.
        /// </summary>
        private void EventDataOnEvtEventHide(EventPlotData obj)
        {
            OnChanged("IsLastEventVisible");
            OnChanged("AreEventsHidden");
        }
    }
}
