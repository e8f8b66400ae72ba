using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Collects spike timestamps (per timestamp entity) and trigger events as they are dispatched,
    /// and cuts the spikes of each trigger event's window (pre-trigger time before it to
    /// post-trigger time after it, µs; start included, end not) once the spike stream's progress,
    /// which comes after the spikes of all entities, has reached the window's end. Events come in
    /// time order; spikes before the window of the last event cut are dropped.
    /// </summary>
    public class PsthTriggerWindows
    {
        private readonly Dictionary<int, List<TimeStamp>> spikes = new Dictionary<int, List<TimeStamp>>();
        private readonly List<long> pendingEvents = new List<long>();
        private long spikesReachedTo = long.MinValue;
        private long keepSpikesFrom = long.MinValue;

        public PsthTriggerWindows(long preTrigger, long postTrigger)
        {
            PreTrigger = preTrigger;
            PostTrigger = postTrigger;
        }

        public long PreTrigger { get; }

        public long PostTrigger { get; }

        public void AddSpikes(int timeStampID, IEnumerable<TimeStamp> timestamps)
        {
            if (!spikes.TryGetValue(timeStampID, out List<TimeStamp> list))
            {
                list = new List<TimeStamp>();
                spikes.Add(timeStampID, list);
            }
            list.AddRange(timestamps);
        }

        public void SetSpikesReachedTo(long to)
        {
            spikesReachedTo = System.Math.Max(spikesReachedTo, to);
        }

        public void AddEvent(long eventTimestamp)
        {
            pendingEvents.Add(eventTimestamp);
        }

        /// <summary>
        /// The windows whose spikes have all come (all pending ones when <paramref name="all"/>),
        /// in event order: the event and the absolute spike times of each entity in its window.
        /// </summary>
        public List<KeyValuePair<long, Dictionary<int, TimeStamp[]>>> TakeCompleteWindows(bool all = false)
        {
            var result = new List<KeyValuePair<long, Dictionary<int, TimeStamp[]>>>();
            foreach (long eventTimestamp in pendingEvents.OrderBy(e => e).ToList())
            {
                if (!all && eventTimestamp + PostTrigger > spikesReachedTo)
                {
                    break;
                }
                long from = eventTimestamp - PreTrigger;
                long to = eventTimestamp + PostTrigger;
                result.Add(new KeyValuePair<long, Dictionary<int, TimeStamp[]>>(eventTimestamp,
                    spikes.ToDictionary(p => p.Key, p => p.Value.Where(t => t.Timestamp >= from && t.Timestamp < to).OrderBy(t => t.Timestamp).ToArray())));
                pendingEvents.Remove(eventTimestamp);
                keepSpikesFrom = from;
            }
            foreach (List<TimeStamp> list in spikes.Values)
            {
                list.RemoveAll(t => t.Timestamp < keepSpikesFrom);
            }
            return result;
        }
    }
}
