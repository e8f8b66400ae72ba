// Stand-in for the missing Branelor.Dispatcher library: only the members this program calls.
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.Dispatcher
{
    /// <summary>
    /// Streams recorded data as events, as if it came in live: the state, the regions of time to
    /// play and the data events of each kind of stream. Times are µs.
    /// </summary>
    public abstract class DispatcherBase
    {
        /// <summary>
        /// State of the dispatcher. The explorers name the end of a run Finished, eoStream and
        /// RS_FINISHED; they are one value.
        /// </summary>
        public enum enState
        {
            Idle = 0,
            Running = 1,
            Finished = 2,
            eoStream = Finished,
            RS_FINISHED = Finished
        }

        /// <summary>
        /// A time range to play, From and To included.
        /// </summary>
        public class RegionOfInterest
        {
            public long From { get; set; }

            public long To { get; set; }
        }

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs(enState state)
            {
                State = state;
            }

            public enState State { get; }
        }

        /// <summary>
        /// Samples of an analog stream: stream GUID and a packet with one chunk per channel ID.
        /// </summary>
        public event Action<Guid, RawDataPacket<int>> EvtRawDataInt32;

        /// <summary>
        /// Segments of a segment stream in a time range, per entity ID.
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataSegment<int>>>> EvtSegments;

        /// <summary>
        /// Averages of a segment stream that holds averages, in a time range, per entity ID.
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataAverage<int>>>> EvtAverages;

        /// <summary>
        /// Timestamps of a timestamp stream in a time range, per entity ID.
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, DataTimeStamp>> EvtTimestamp;

        /// <summary>
        /// Events of an event stream in a time range, per entity ID.
        /// </summary>
        public event Action<Guid, long, long, Dictionary<int, List<DataEvent<int>>>> EvtDataEvents;

        /// <summary>
        /// A stream has sent all its data of the run.
        /// </summary>
        public event Action<Guid> EvtStreamFinished;

        public event EventHandler<StateEventArgs> EvtState;

        protected void SetState(enState state)
        {
            EvtState?.Invoke(this, new StateEventArgs(state));
        }

        protected void OnRawData(Guid stream, RawDataPacket<int> packet)
        {
            EvtRawDataInt32?.Invoke(stream, packet);
        }

        protected void OnSegments(Guid stream, long from, long to, Dictionary<int, List<DataSegment<int>>> segments)
        {
            EvtSegments?.Invoke(stream, from, to, segments);
        }

        protected void OnAverages(Guid stream, long from, long to, Dictionary<int, List<DataAverage<int>>> averages)
        {
            EvtAverages?.Invoke(stream, from, to, averages);
        }

        protected void OnTimestamps(Guid stream, long from, long to, Dictionary<int, DataTimeStamp> timeStamps)
        {
            EvtTimestamp?.Invoke(stream, from, to, timeStamps);
        }

        protected void OnDataEvents(Guid stream, long from, long to, Dictionary<int, List<DataEvent<int>>> events)
        {
            EvtDataEvents?.Invoke(stream, from, to, events);
        }

        protected void OnStreamFinished(Guid stream)
        {
            EvtStreamFinished?.Invoke(stream);
        }
    }
}
