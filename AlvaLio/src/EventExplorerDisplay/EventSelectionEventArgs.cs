using System;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// A click on (or a step to) an event of one panel. Selected is false for a click beside every
    /// event; EventCoordinate is null then.
    /// </summary>
    public class EventElementSelectionEventArgs : EventArgs
    {
        public EventCoordinate EventCoordinate { get; set; }

        /// <summary>
        /// Index of the event within its panel.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Index of the panel (event row) the event belongs to.
        /// </summary>
        public int PanelIndex { get; set; }

        public bool Selected { get; set; }
    }

    /// <summary>
    /// A click on the label of an event panel: the panel was selected (Selected true) or
    /// deselected.
    /// </summary>
    public class EventPanelSelectionEventArgs : EventArgs
    {
        public EventPanelSelectionEventArgs(int panelIndex, string eventName, bool selected)
        {
            PanelIndex = panelIndex;
            EventName = eventName;
            Selected = selected;
        }

        public int PanelIndex { get; }

        public string EventName { get; }

        public bool Selected { get; }
    }
}
