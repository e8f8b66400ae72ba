/*
 * Holds the plot state of one event for a WPF view: its stream, names, coordinate list, color,
 * time borders, indicator position and visibility. The panel property setters call the base
 * class's OnChanged so that bound views refresh. The hide command makes the event invisible, flags
 * it as hidden by the user and raises EvtEventHide with this instance. SetUnHidden clears both
 * flags without raising any event. Copy builds a second instance whose coordinate list is filled
 * from each coordinate's Copy().
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.EventExplorerDisplay
{
    public class EventPlotData : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Leaves EventCoordinatesList and CmdHideEvent null and IsVisible false, so Copy and the
        /// hide command need the four-argument constructor.
        /// </summary>
        public EventPlotData()
        {
            Index = 0;
            EventName = "TestEvent";
            EventDisplayName = "Event Display Name";
            EventUserName = "Event user name";
        }

        /// <summary>
        /// All three names start as the same value. The event starts visible and not hidden by the
        /// user, with its own hide command.
        /// </summary>
        public EventPlotData(int index, string name, List<EventCoordinate> coord, Guid guid)
        {
            Index = index;
            EventName = name;
            EventDisplayName = name;
            EventUserName = name;
            EventCoordinatesList = coord;
            StreamGuid = guid;
            EventColor = new SolidColorBrush(Colors.OrangeRed);
            IsVisible = true;
            CmdHideEvent = new ActionCommand((b => Hide()), (b => CanHide()));
            hiddenByUser = false;
        }

        #endregion

        #region Fields

        private long leftBorderTime;
        private long rightBorderTime;
        private bool eventPanelSelected;
        private int eventPanelIndex;
        private List<EventCoordinate> eventCoordinatesList;
        private long indicatorPosition;
        private string eventUserName;
        private bool hiddenByUser;
        private bool isVisible;

        #endregion

        #region Properties

        /// <summary>
        /// Backed by eventPanelIndex and set only by the constructors.
        /// </summary>
        public int Index
        {
            get => eventPanelIndex;
            private set => eventPanelIndex = value;
        }

        /// <summary>
        /// Changed only by the constructor, Hide and SetUnHidden, and it raises no change
        /// notification.
        /// </summary>
        public bool HiddenByUser => hiddenByUser;

        #endregion

        #region Event Properties

        public Guid StreamGuid { get; private set; }
        public string EventName { get; set; }
        public string EventGroupName { get; set; }
        public string EventDisplayName { get; set; }

        public string EventUserName
        {
            // Falls back when the stored name is null or empty. For example, with eventUserName
            // null and EventDisplayName "Speed", this returns "Speed".
            get => !string.IsNullOrEmpty(eventUserName) ? eventUserName : EventDisplayName;
            set => eventUserName = value;
        }

        #endregion

        #region Panel Properties

        public bool EventPanelSelected
        {
            get => eventPanelSelected;
            set
            {
                eventPanelSelected = value;
                OnChanged(nameof(EventPanelSelected));
            }
        }

        public List<EventCoordinate> EventCoordinatesList
        {
            get => eventCoordinatesList;
            set
            {
                eventCoordinatesList = value;
                OnChanged(nameof(EventCoordinatesList));
            }
        }

        public long IndicatorPosition
        {
            get => indicatorPosition;
            set
            {
                indicatorPosition = value;
                OnChanged(nameof(IndicatorPosition));
            }
        }

        public long LeftBorderTime
        {
            get => leftBorderTime;
            set
            {
                leftBorderTime = value;
                OnChanged(nameof(LeftBorderTime));
            }
        }

        public long RightBorderTime
        {
            get => rightBorderTime;
            set
            {
                rightBorderTime = value;
                OnChanged(nameof(RightBorderTime));
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                OnChanged(nameof(IsVisible));
                // Visibility is computed from IsVisible, so bindings to it must be told
                // separately.
                OnChanged(nameof(Visibility));
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a hidden event takes no layout space.
        /// </summary>
        public Visibility Visibility => IsVisible ? Visibility.Visible : Visibility.Collapsed;

        public Brush EventColor { get; set; }

        public event Action<EventPlotData> EvtEventHide;

        public ICommand CmdHideEvent { get; set; }

        private bool CanHide()
        {
            return true;
        }

        private void Hide()
        {
            // EvtEventHide is raised last, so handlers already see IsVisible false and
            // HiddenByUser true.
            IsVisible = false;
            hiddenByUser = true;
            OnChanged(nameof(Visibility));
            OnEvtEventHide(this);
        }

        public EventPlotData Copy()
        {
            var newCoordinates = new List<EventCoordinate>();

            // EventCoordinatesList must be non-null here.
            foreach (var coordinate in EventCoordinatesList)
                newCoordinates.Add(coordinate.Copy());

            // The initializer runs after the constructor, so the copy is visible and not hidden by
            // the user, has a new command and has no EvtEventHide subscribers. IndicatorPosition
            // and EventGroupName are not carried over. EventUserName is read through its getter,
            // so a fallback display name is stored in the copy as its user name.
            return new EventPlotData(Index, EventName, newCoordinates, StreamGuid)
            {
                StreamGuid = StreamGuid,
                EventDisplayName = EventDisplayName,
                EventName = EventName,
                EventUserName = EventUserName,
                EventPanelSelected = EventPanelSelected,
                LeftBorderTime = LeftBorderTime,
                RightBorderTime = RightBorderTime,
                EventColor = EventColor
            };
        }

        protected virtual void OnEvtEventHide(EventPlotData obj)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            EvtEventHide?.Invoke(obj);
        }

        /// <summary>
        /// Raises no hide event. The IsVisible setter notifies both IsVisible and Visibility.
        /// </summary>
        public void SetUnHidden()
        {
            IsVisible = true;
            hiddenByUser = false;
        }

        #endregion
    }
}
