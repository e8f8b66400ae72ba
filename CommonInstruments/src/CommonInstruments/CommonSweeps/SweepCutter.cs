using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// Cuts sweeps out of continuous sampled data around trigger times. The data of each channel
    /// is kept from packet to packet (a gap starts the channel anew); a trigger waits until the
    /// data covers its window from the pre-trigger time before to the post-trigger time after it,
    /// then its sweep is given: one chunk per channel, stamped with the trigger time, of the same
    /// number of samples for every trigger of the same window. Times in µs.
    /// </summary>
    public class SweepCutter
    {
        /// <summary>
        /// One cut sweep: the trigger (index of its trigger setup and time) and the data, a packet
        /// from the window start to its end.
        /// </summary>
        public class Sweep
        {
            public Sweep(int triggerIndex, long triggerTime, RawDataPacket<int> data)
            {
                TriggerIndex = triggerIndex;
                TriggerTime = triggerTime;
                Data = data;
            }

            public int TriggerIndex { get; }

            public long TriggerTime { get; }

            public RawDataPacket<int> Data { get; }
        }

        private class ChannelBuffer
        {
            public double Start;
            public readonly List<int> Samples = new List<int>();
        }

        private class PendingTrigger
        {
            public int TriggerIndex;
            public long Time;
            public long PreTrigger;
            public long PostTrigger;
        }

        private readonly Dictionary<int, ChannelBuffer> channels = new Dictionary<int, ChannelBuffer>();
        private readonly List<PendingTrigger> pending = new List<PendingTrigger>();
        private readonly double sampleInterval;
        private double newestTime = double.MinValue;

        /// <param name="sampleRate">Sample rate of the data in Hz.</param>
        public SweepCutter(double sampleRate)
        {
            if (!(sampleRate > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(sampleRate), "The sample rate must be positive.");
            }
            SampleRate = sampleRate;
            sampleInterval = 1e6 / sampleRate;
        }

        public double SampleRate { get; }

        /// <summary>
        /// How long data is kept before the newest sample for triggers that come later than the
        /// data of their window (µs); data a waiting trigger needs is always kept.
        /// </summary>
        public long HistoryLength { get; set; } = 2000000;

        /// <summary>
        /// Number of samples of a sweep with this window.
        /// </summary>
        public int GetSweepLength(long preTrigger, long postTrigger)
        {
            return (int)Math.Round((preTrigger + postTrigger) / sampleInterval);
        }

        /// <summary>
        /// Adds a packet of data and gives the sweeps of the waiting triggers it completes.
        /// </summary>
        public List<Sweep> AddData(RawDataPacket<int> packet)
        {
            foreach (DataChunk<int> chunk in packet.Data.Values)
            {
                if (!channels.TryGetValue(chunk.ID, out ChannelBuffer buffer))
                {
                    buffer = new ChannelBuffer { Start = chunk.TimeStamp };
                    channels[chunk.ID] = buffer;
                }
                double expected = buffer.Start + buffer.Samples.Count * sampleInterval;
                if (buffer.Samples.Count > 0 && Math.Abs(chunk.TimeStamp - expected) > sampleInterval / 2)
                {
                    buffer.Samples.Clear();
                    buffer.Start = chunk.TimeStamp;
                }
                else if (buffer.Samples.Count == 0)
                {
                    buffer.Start = chunk.TimeStamp;
                }
                buffer.Samples.AddRange(chunk.Data);
                newestTime = Math.Max(newestTime, buffer.Start + buffer.Samples.Count * sampleInterval);
            }
            List<Sweep> sweeps = CutReadySweeps();
            Trim();
            return sweeps;
        }

        /// <summary>
        /// Adds a trigger of the trigger setup <paramref name="triggerIndex"/> and gives the sweeps
        /// that are complete now (its own, when the data already covers its window).
        /// </summary>
        public List<Sweep> AddTrigger(int triggerIndex, long triggerTime, long preTrigger, long postTrigger)
        {
            pending.Add(new PendingTrigger { TriggerIndex = triggerIndex, Time = triggerTime, PreTrigger = preTrigger, PostTrigger = postTrigger });
            return CutReadySweeps();
        }

        /// <summary>
        /// Number of triggers whose window the data does not cover yet.
        /// </summary>
        public int PendingTriggers => pending.Count;

        /// <summary>
        /// Forgets all data and triggers.
        /// </summary>
        public void Reset()
        {
            channels.Clear();
            pending.Clear();
            newestTime = double.MinValue;
        }

        private List<Sweep> CutReadySweeps()
        {
            var sweeps = new List<Sweep>();
            foreach (PendingTrigger trigger in pending.OrderBy(t => t.Time).ToList())
            {
                long from = trigger.Time - trigger.PreTrigger;
                int length = GetSweepLength(trigger.PreTrigger, trigger.PostTrigger);
                var chunks = new Dictionary<int, DataChunk<int>>();
                bool waiting = channels.Count == 0;
                foreach (KeyValuePair<int, ChannelBuffer> channel in channels)
                {
                    // First sample at or after the window start.
                    int first = (int)Math.Ceiling((from - channel.Value.Start) / sampleInterval - 1e-6);
                    if (first < 0)
                    {
                        continue; // the start of the window is gone (or was never received) for this channel
                    }
                    if (first + length > channel.Value.Samples.Count)
                    {
                        waiting = true;
                        continue;
                    }
                    int[] samples = channel.Value.Samples.GetRange(first, length).ToArray();
                    chunks[channel.Key] = new DataChunk<int>(channel.Key, trigger.Time, false, samples);
                }
                if (waiting)
                {
                    continue;
                }
                pending.Remove(trigger);
                if (chunks.Count > 0)
                {
                    sweeps.Add(new Sweep(trigger.TriggerIndex, trigger.Time, new RawDataPacket<int>(from, trigger.Time + trigger.PostTrigger, chunks)));
                }
            }
            return sweeps;
        }

        private void Trim()
        {
            double keepFrom = newestTime - HistoryLength;
            if (pending.Count > 0)
            {
                keepFrom = Math.Min(keepFrom, pending.Min(t => t.Time - t.PreTrigger));
            }
            foreach (ChannelBuffer buffer in channels.Values)
            {
                int drop = Math.Min(buffer.Samples.Count, (int)Math.Floor((keepFrom - buffer.Start) / sampleInterval));
                if (drop > 0)
                {
                    buffer.Samples.RemoveRange(0, drop);
                    buffer.Start += drop * sampleInterval;
                }
            }
        }
    }
}
