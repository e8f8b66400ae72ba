/*
 * Keeps a bounded window of stimulus events, each keyed by its event time with its spike
 * timestamps, and builds a histogram per event for a spike map. AddStimulusTsData stores spikes
 * and evicts the earliest event once the count reaches MaxSize. A second sorted dictionary caches
 * one histogram per event time. SetIsDirty nulls those cached histograms whenever the window
 * edges, the resolution or the stored set changes shape. CurrentSpikeMap rebuilds any missing
 * histogram on demand and stacks the counts into a matrix. Adding and resizing take lockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.MathTools.Statistics;

namespace AlvaLio.PsthDisplay
{
    public class PostStimulusSpikeTs
    {
        #region Private members

        /// <summary>
        /// Window edges in µs relative to each event: a histogram spans event time minus
        /// preEventTime to event time plus postEventTime.
        /// </summary>
        private long preEventTime;
        private long postEventTime;
        private int resolution;
        /// <summary>
        /// Raw spikes per event time in ascending key order, so the first key is the earliest event
        /// and the one evicted.
        /// </summary>
        private readonly SortedDictionary<long, List<long>> spikeData;
        /// <summary>
        /// Cached histogram per event time; a null value or a missing key both mean
        /// ComputeHistograms must rebuild it.
        /// </summary>
        private readonly SortedDictionary<long, Histogram> spikeHistograms;
        private int maxSize;
        private readonly object lockObject;
        /// <summary>
        /// Absolute range used only by GetCurrentOverallHistogram; both stay 0 until the setters
        /// are called.
        /// </summary>
        private double lowerBound;
        private double upperBound;

        #endregion

        #region Public members

        public int MaxSize
        {
            get => maxSize;
            set
            {
                // Zero or negative sizes are ignored and the current capacity stays.
                if (value <= 0)
                {
                    return;
                }

                if (maxSize == value)
                {
                    return;
                }

                UpdateMaxSize(value);
            }
        }

        private long PreEventTime
        {
            get => preEventTime;
            // Each cached histogram's range depends on the window edges, so changing either edge
            // invalidates all of them.
            set
            {
                if (preEventTime == value)
                {
                    return;
                }

                preEventTime = value;
                SetIsDirty();
            }
        }

        private long PostEventTime
        {
            get => postEventTime;
            set
            {
                if (postEventTime == value)
                {
                    return;
                }

                postEventTime = value;
                SetIsDirty();
            }
        }

        public int CurrentSize => spikeData.Count;

        /// <summary>
        /// Passed to every per-event Histogram and also used as the column count of
        /// CurrentSpikeMap; a change marks all histograms for rebuild.
        /// </summary>
        public int Resolution
        {
            private get => resolution;
            set
            {
                if (resolution == value)
                {
                    return;
                }

                resolution = value;
                SetIsDirty();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Defaults keep one event with a window from 0 to 1000 µs after it.
        /// </summary>
        public PostStimulusSpikeTs() : this(1, 0, 1000)
        {
        }

        public PostStimulusSpikeTs(int maxSize, long preEventTime, long postEventTime)
        {
            this.maxSize = maxSize;
            spikeData = new SortedDictionary<long, List<long>>();
            spikeHistograms = new SortedDictionary<long, Histogram>();
            // With empty dictionaries the SetIsDirty calls have nothing to clear, and a value
            // equal to the field default of 0 returns early.
            PreEventTime = preEventTime;
            PostEventTime = postEventTime;
            lockObject = new object();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shrinking drops the earliest event times first: with 5 events and newValue 3, the loop
        /// runs for i = 0 and 1 and removes the two smallest keys. Growing only stores the new
        /// limit.
        /// </summary>
        private void UpdateMaxSize(int newValue)
        {
            lock (lockObject)
            {
                if (spikeData.Count > newValue)
                {
                    List<long> keyList = spikeData.Keys.ToList();
                    for (int i = 0; i < keyList.Count - newValue; i++)
                    {
                        spikeData.Remove(keyList[i]);
                        spikeHistograms.Remove(keyList[i]);
                    }

                    SetIsDirty();
                }

                maxSize = newValue;
            }
        }

        /// <summary>
        /// Adds the given spike Timestamps of the given event time to the spikeTsData
        /// </summary>
        /// <param name="eventTime">Time of stimulus in µs</param>
        /// <param name="spikeTs">List of spike Timestamps in µs</param>
        public void AddStimulusTsData(long eventTime, List<long> spikeTs)
        {
            lock (lockObject)
            {
                // Eviction runs before the duplicate check, so when full even a time already
                // stored first removes the earliest entry.
                if (spikeData.Count >= maxSize)
                {
                    long firstKey = spikeData.First().Key;
                    spikeData.Remove(firstKey);
                    if (spikeHistograms.ContainsKey(firstKey))
                    {
                        spikeHistograms.Remove(firstKey);
                    }
                }

                if (spikeData.ContainsKey(eventTime))
                {
                    // A repeated time appends to the stored list. A new time stores the caller's
                    // list itself, so later appends for that time also change the caller's list.
                    spikeData[eventTime].AddRange(spikeTs);
                }
                else
                {
                    spikeData[eventTime] = spikeTs;
                }

                // Only an existing cache entry is nulled here; a new event gets its histogram
                // entry the next time ComputeHistograms runs.
                if (spikeHistograms.ContainsKey(eventTime))
                {
                    spikeHistograms[eventTime] = null;
                }
            }
        }

        private void ComputeHistograms()
        {
            foreach (var item in spikeData)
            {
                if (spikeHistograms.ContainsKey(item.Key) && spikeHistograms[item.Key] != null)
                {
                    continue;
                }

                // Example: an event at 50000 µs with PreEventTime 0 and PostEventTime 1000 gives a
                // histogram from 50000 to 51000.
                Histogram hist = new Histogram(item.Value, Resolution, item.Key - PreEventTime,
                    item.Key + PostEventTime);
                spikeHistograms[item.Key] = hist;
            }
        }

        private void SetIsDirty()
        {
            foreach (long key in spikeHistograms.Keys.ToList())
            {
                spikeHistograms[key] = null;
            }
        }

        /// <summary>
        /// Returns the current spike map.
        /// </summary>
        /// <returns>{maxSize x resolution} sized matrix of the histograms counts.</returns>
        public double[,] CurrentSpikeMap()
        {
            double[,] counts = new double[MaxSize, Resolution];

            // Make sure histograms will be computed
            ComputeHistograms();

            List<long> eventTimes = spikeHistograms.Keys.ToList();
            // Rows are bottom-aligned. With MaxSize 5 and three events, rows 4, 3 and 2 take
            // indices 2, 1 and 0, so the newest event is in the last row. Rows 1 and 0 get index
            // -1 and stay zero.
            for (int y = MaxSize - 1; y >= 0; y--)
            {
                int sourceIndex = y + eventTimes.Count - MaxSize;
                if (sourceIndex > -1)
                {
                    // Reads Resolution counts, so each histogram must supply at least that many
                    // buckets.
                    long[] hCounts = spikeHistograms[eventTimes[sourceIndex]].GetBucketCounts();
                    for (int x = 0; x < Resolution; x++)
                    {
                        counts[y, x] = hCounts[x];
                    }
                }
                else
                {
                    for (int x = 0; x < Resolution; x++)
                    {
                        counts[y, x] = 0;
                    }
                }
            }

            return counts;
        }

        /// <summary>
        /// Returns the current spike Timestamps as sorted (on key = eventTime) list.
        /// </summary>
        /// <returns>List of tuple of event times and spike Timestamps</returns>
        public List<Tuple<long, List<long>>> GetOrderedSpikeTss()
        {
            var ordered = new List<Tuple<long, List<long>>>();

            // Tuples share the stored lists and come in ascending event-time order.
            foreach (long d in spikeData.Keys.ToList())
            {
                ordered.Add(new Tuple<long, List<long>>(d, spikeData[d]));
            }

            return ordered;
        }

        /// <summary>
        /// Clears the raw data and the histogram data.
        /// </summary>
        public void ClearData()
        {
            spikeHistograms.Clear();
            spikeData.Clear();
        }

        public Histogram GetCurrentOverallHistogram(int timeIntervalOfBucketsInMs)
        {
            // Bucket count is the bound span divided by the interval in µs. Bounds 0 and 500000
            // with 10 ms give 500000 / 10000 = 50 buckets. The interval must be positive.
            Histogram histogram = new Histogram((int) ((upperBound - lowerBound) / (timeIntervalOfBucketsInMs * 1000L)),
                (long) lowerBound, (long) upperBound);

            // Pools the spikes of every stored event into one histogram on absolute time, not
            // relative to each event.
            foreach (var postStimulusSpikeTs in spikeData)
            {
                histogram.AddData(postStimulusSpikeTs.Value);
            }

            return histogram;
        }

        public void SetLowerBound(double min)
        {
            lowerBound = min;
        }

        public void SetUpperBound(double max)
        {
            upperBound = max;
        }

        #endregion
    }
}
