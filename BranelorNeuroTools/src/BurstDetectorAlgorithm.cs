using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// Finds the bursts in the spike train of one channel by the maximum interval method. Spike
    /// times (µs) come in time order, packet by packet:
    /// - a burst starts with two spikes no more than MaxIntervalToStart apart,
    /// - it goes on while the next spike follows within MaxIntervalToEnd,
    /// - a burst that starts less than MinIntervalBetweenBursts after the end of the one before is
    ///   merged into it (with the spikes between them),
    /// - a burst shorter than MinBurstDuration or with fewer than MinSpikesInBurst spikes is dropped.
    /// A burst is final once no later spike can extend it or merge with it; until then it is
    /// reported as ongoing (Finished false) as soon as it is long enough and has enough spikes.
    /// </summary>
    public class BurstDetectorAlgorithm
    {
        /// <summary>
        /// A burst as reported: start and duration (µs), spikes, and whether it is final.
        /// </summary>
        public class DetectedBurst
        {
            public long Start { get; set; }

            public long Duration { get; set; }

            public int SpikeCount { get; set; }

            public bool Finished { get; set; }
        }

        private class Candidate
        {
            public long Start;
            public long End;
            public int Count;
            public long ReportedEnd = long.MinValue;
            public int ReportedCount;
        }

        private readonly List<DetectedBurst> finished = new List<DetectedBurst>();
        private Candidate open;
        private Candidate closed;
        private long? lastSpike;
        private bool lastSpikeInBurst;
        private int looseSpikesSinceClosed;
        private long now = long.MinValue;

        public long MaxIntervalToStart { get; set; }

        public long MaxIntervalToEnd { get; set; }

        public long MinIntervalBetweenBursts { get; set; }

        public long MinBurstDuration { get; set; }

        public int MinSpikesInBurst { get; set; }

        public void Reset()
        {
            finished.Clear();
            open = null;
            closed = null;
            lastSpike = null;
            lastSpikeInBurst = false;
            looseSpikesSinceClosed = 0;
            now = long.MinValue;
        }

        /// <summary>
        /// Tells the detector that every spike before <paramref name="timestamp"/> has been added.
        /// </summary>
        public void SetCurrentTime(long timestamp)
        {
            now = Math.Max(now, timestamp);
            CloseByTime();
        }

        /// <summary>
        /// Adds spikes; spikes older than the last one added are ignored.
        /// </summary>
        public void AddSpikes(IEnumerable<long> spikeTimes)
        {
            foreach (long spike in spikeTimes.OrderBy(t => t))
            {
                if (lastSpike.HasValue && spike < lastSpike.Value)
                {
                    continue;
                }
                AddSpike(spike);
            }
        }

        /// <summary>
        /// The bursts that became final or changed since the last call: final ones first, then the
        /// ongoing one (if it is long enough and has enough spikes).
        /// </summary>
        public List<DetectedBurst> Flush()
        {
            CloseByTime();
            var result = new List<DetectedBurst>(finished);
            finished.Clear();
            foreach (Candidate candidate in new[] { closed, open })
            {
                if (candidate != null && IsValid(candidate) && (candidate.End != candidate.ReportedEnd || candidate.Count != candidate.ReportedCount))
                {
                    result.Add(Report(candidate, false));
                }
            }
            return result;
        }

        /// <summary>
        /// Ends the data: every burst is closed and final. Returns what Flush returns.
        /// </summary>
        public List<DetectedBurst> Finish()
        {
            if (open != null)
            {
                CloseOpen();
            }
            FinalizeClosed();
            return Flush();
        }

        private void AddSpike(long spike)
        {
            now = Math.Max(now, spike);
            if (open != null)
            {
                if (spike - open.End <= MaxIntervalToEnd)
                {
                    open.End = spike;
                    open.Count++;
                    lastSpike = spike;
                    lastSpikeInBurst = true;
                    return;
                }
                CloseOpen();
            }

            if (lastSpike.HasValue && !lastSpikeInBurst && spike - lastSpike.Value <= MaxIntervalToStart)
            {
                long start = lastSpike.Value;
                if (closed != null && start - closed.End < MinIntervalBetweenBursts)
                {
                    // The loose spikes since the closed burst (the start spike among them) join it.
                    open = closed;
                    closed = null;
                    open.Count += looseSpikesSinceClosed + 1;
                    open.End = spike;
                }
                else
                {
                    FinalizeClosed();
                    open = new Candidate { Start = start, End = spike, Count = 2 };
                }
                looseSpikesSinceClosed = 0;
                lastSpikeInBurst = true;
            }
            else
            {
                lastSpikeInBurst = false;
                if (closed != null)
                {
                    looseSpikesSinceClosed++;
                }
            }
            lastSpike = spike;
            CloseByTime();
        }

        private void CloseByTime()
        {
            if (open != null && now - open.End > MaxIntervalToEnd)
            {
                CloseOpen();
            }
            if (closed != null && !CanStillMerge())
            {
                FinalizeClosed();
            }
        }

        /// <summary>
        /// Whether a burst can still start less than MinIntervalBetweenBursts after the closed one:
        /// with a spike yet to come, or with the last (loose) spike and one yet to come.
        /// </summary>
        private bool CanStillMerge()
        {
            if (now - closed.End < MinIntervalBetweenBursts)
            {
                return true;
            }
            return !lastSpikeInBurst && lastSpike.HasValue && lastSpike.Value - closed.End < MinIntervalBetweenBursts
                && now - lastSpike.Value <= MaxIntervalToStart;
        }

        private void CloseOpen()
        {
            closed = open;
            open = null;
            looseSpikesSinceClosed = 0;
        }

        private void FinalizeClosed()
        {
            if (closed != null && IsValid(closed))
            {
                finished.Add(Report(closed, true));
            }
            closed = null;
        }

        private bool IsValid(Candidate candidate)
        {
            return candidate.Count >= MinSpikesInBurst && candidate.End - candidate.Start >= MinBurstDuration;
        }

        private static DetectedBurst Report(Candidate candidate, bool isFinished)
        {
            candidate.ReportedEnd = candidate.End;
            candidate.ReportedCount = candidate.Count;
            return new DetectedBurst { Start = candidate.Start, Duration = candidate.End - candidate.Start, SpikeCount = candidate.Count, Finished = isFinished };
        }
    }
}
