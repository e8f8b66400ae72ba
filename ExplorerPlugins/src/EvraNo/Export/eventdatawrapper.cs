/*
 * Adapts an EventPlotData item to IEventDataWrapper. It exposes the item's user name, its hidden
 * flag, and its event coordinates as a list of From/To time ranges.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaLio.EventExplorerDisplay;

namespace ExplorerPlugins.EvraNo.Export
{
    internal class TimeRange
    {
        public TimeRange(long f, long t)
        {
            From = f;
            To = t;
        }

        public long From { get; }

        public long To { get; }
    }

	internal class EventDataWrapper : IEventDataWrapper
	{
		private readonly EventPlotData eventData;

		public string Name => this.eventData.EventUserName;

		public bool HiddenByUser => this.eventData.HiddenByUser;

		public List<TimeRange> Events { get; }

		public EventDataWrapper(EventPlotData eventData)
		{
			this.eventData = eventData;
            // The list is built once here from X1 and X2, so later changes to the plot's
            // coordinate list are not reflected.
            this.Events = eventData.EventCoordinatesList.Select(e => new TimeRange((long)e.X1, (long)e.X2)).ToList();
		}
	}
}
