using System.Collections.Generic;
using System.Linq;

namespace AlvaLio.EventExplorerDisplay
{
    /// <summary>
    /// Where the events of a panel come from.
    /// </summary>
    public enum EnEventCategory
    {
        DefaultEvents,
        CampdenEvents,
        PanlabSmartEvents,
        Panlab = PanlabSmartEvents
    }

    /// <summary>
    /// The event panels of a recording, grouped by category and trial. Entries are ordered by
    /// category, then trial, so the recording's own events (DefaultEvents, trial 0) come first.
    /// </summary>
    public class EventPlotInfos
    {
        /// <summary>
        /// Category and trial of a group of event panels; trial 0 stands for events without
        /// trials.
        /// </summary>
        public class EventTrialInfo
        {
            public EventTrialInfo(EnEventCategory category, int trialID, string trialName)
            {
                Category = category;
                TrialID = trialID;
                TrialName = trialName;
            }

            public EnEventCategory Category { get; }

            public int TrialID { get; }

            public string TrialName { get; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(TrialName) ? $"Trial {TrialID}" : TrialName;
            }
        }

        private class TrialOrder : IComparer<EventTrialInfo>
        {
            public int Compare(EventTrialInfo x, EventTrialInfo y)
            {
                int result = x.Category.CompareTo(y.Category);
                return result != 0 ? result : x.TrialID.CompareTo(y.TrialID);
            }
        }

        public EventPlotInfos()
        {
            EventPlotDataInfos = new SortedDictionary<EventTrialInfo, List<EventPlotData>>(new TrialOrder());
        }

        public SortedDictionary<EventTrialInfo, List<EventPlotData>> EventPlotDataInfos { get; }

        /// <summary>
        /// Number of event panels over all groups.
        /// </summary>
        public int EventCount => EventPlotDataInfos.Values.Sum(list => list.Count);

        /// <summary>
        /// Adds a panel of the category that has no trials.
        /// </summary>
        public void Add(EnEventCategory category, EventPlotData eventPlotData)
        {
            Add(new EventTrialInfo(category, 0, string.Empty), eventPlotData);
        }

        public void Add(EventTrialInfo trialInfo, EventPlotData eventPlotData)
        {
            if (!EventPlotDataInfos.TryGetValue(trialInfo, out List<EventPlotData> list))
            {
                list = new List<EventPlotData>();
                EventPlotDataInfos.Add(trialInfo, list);
            }

            list.Add(eventPlotData);
        }

        /// <summary>
        /// Removes every group of the category, all its trials included.
        /// </summary>
        public void ClearEventCategory(EnEventCategory category)
        {
            foreach (var key in EventPlotDataInfos.Keys.Where(k => k.Category == category).ToList())
            {
                EventPlotDataInfos.Remove(key);
            }
        }
    }
}
