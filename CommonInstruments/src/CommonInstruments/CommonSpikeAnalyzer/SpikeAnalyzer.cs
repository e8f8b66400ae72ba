using System;
using System.Collections.Generic;
using System.Linq;
using BranelorSDK.Core.Ports;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// The computing of the spike analyzer, per timestamp entity (channel): for each spike the
    /// interspike interval, the instantaneous rate and the spike count so far; the spikes counted in
    /// bins of the bin time from the start time (count, rate, mean interspike interval), each bin
    /// given once it is complete, empty bins too; and a histogram of the interspike intervals.
    /// Times in µs.
    /// </summary>
    public class SpikeAnalyzer
    {
        private class Channel
        {
            public long? LastSpike;
            public long SpikeCount;
            public long NextBin;
            public readonly Dictionary<long, List<long>> IntervalsOfOpenBins = new Dictionary<long, List<long>>();
            public readonly Dictionary<long, int> CountsOfOpenBins = new Dictionary<long, int>();
            public long[] Histogram;
        }

        private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private long startTime;

        public long BinTime { get; private set; } = 1000000;

        public long HistogramColumnWidth { get; private set; } = 1000;

        public int HistogramColumns { get; private set; } = 100;

        /// <summary>
        /// Takes the bin time (the settings hold it in ns) and the histogram layout of the settings.
        /// </summary>
        public void SetSettings(SpikeAnalyzerSettings settings)
        {
            SetSettings(settings.BinTime / 1000, settings.HistogramColumnWidth, settings.HistogramColumns);
        }

        public void SetSettings(long binTime, long histogramColumnWidth, int histogramColumns)
        {
            BinTime = Math.Max(1, binTime);
            HistogramColumnWidth = Math.Max(1, histogramColumnWidth);
            HistogramColumns = Math.Max(1, histogramColumns);
        }

        /// <summary>
        /// Forgets all spikes and bins.
        /// </summary>
        public void Reset()
        {
            channels.Clear();
        }

        /// <summary>
        /// The first bin starts here (the start of the explored or analyzed time).
        /// </summary>
        public void SetStartTimeForFirstBin(long startTime)
        {
            this.startTime = startTime;
        }

        /// <summary>
        /// Analyzes the spikes of one entity: <paramref name="result"/> gets one entry per spike,
        /// <paramref name="bins"/> the bins that end by the end of the packet's time range.
        /// </summary>
        public void AnalyzeSpikes(SpikeTimestampsEventArgs args, ref SpikeAnalyzerEvent result, ref SpikeAnalyzerEvent bins)
        {
            int id = args.Timestamp.ID;
            Channel channel = GetChannel(id);
            result = new SpikeAnalyzerEvent { ID = id };
            foreach (long spike in args.Timestamp.TimeStamps.Select(t => t.Timestamp).OrderBy(t => t))
            {
                long interval = channel.LastSpike.HasValue ? spike - channel.LastSpike.Value : 0;
                channel.SpikeCount++;
                result.AnalyzerData.Add(new SpikeAnalyzerData
                {
                    timestamp = spike,
                    isi = interval,
                    frequency = interval > 0 ? 1e6 / interval : 0,
                    number = channel.SpikeCount
                });
                if (spike >= startTime)
                {
                    long bin = (spike - startTime) / BinTime;
                    channel.CountsOfOpenBins.TryGetValue(bin, out int count);
                    channel.CountsOfOpenBins[bin] = count + 1;
                    if (!channel.IntervalsOfOpenBins.ContainsKey(bin))
                    {
                        channel.IntervalsOfOpenBins[bin] = new List<long>();
                    }
                    if (interval > 0)
                    {
                        channel.IntervalsOfOpenBins[bin].Add(interval);
                    }
                }
                if (interval > 0 && interval / HistogramColumnWidth < HistogramColumns)
                {
                    channel.Histogram[interval / HistogramColumnWidth]++;
                }
                channel.LastSpike = spike;
            }

            bins = new SpikeAnalyzerEvent { ID = id };
            bins.AnalyzerData.AddRange(CompleteBins(channel, args.Timestamp.To, false));
        }

        /// <summary>
        /// Gives every entity's bins that are still open and start before <paramref name="endTime"/>,
        /// the last one with its rate over the part before the end time.
        /// </summary>
        public Dictionary<int, List<SpikeAnalyzerData>> CompleteBins(long endTime)
        {
            return channels.ToDictionary(c => c.Key, c => CompleteBins(c.Value, endTime, true));
        }

        /// <summary>
        /// The interspike interval histogram of each entity: column i counts the intervals from
        /// i * HistogramColumnWidth to (i + 1) * HistogramColumnWidth; longer intervals are not counted.
        /// </summary>
        public Dictionary<int, long[]> GetHistograms()
        {
            return channels.ToDictionary(c => c.Key, c => (long[])c.Value.Histogram.Clone());
        }

        private Channel GetChannel(int id)
        {
            if (!channels.TryGetValue(id, out Channel channel))
            {
                channel = new Channel { Histogram = new long[HistogramColumns] };
                channels[id] = channel;
            }
            return channel;
        }

        private List<SpikeAnalyzerData> CompleteBins(Channel channel, long endTime, bool withPartialBin)
        {
            var completed = new List<SpikeAnalyzerData>();
            while (true)
            {
                long binStart = startTime + channel.NextBin * BinTime;
                long binEnd = binStart + BinTime;
                if (binEnd > endTime && !(withPartialBin && binStart < endTime))
                {
                    break;
                }
                long length = Math.Min(binEnd, endTime) - binStart;
                channel.CountsOfOpenBins.TryGetValue(channel.NextBin, out int count);
                channel.IntervalsOfOpenBins.TryGetValue(channel.NextBin, out List<long> intervals);
                completed.Add(new SpikeAnalyzerData
                {
                    timestamp = binStart,
                    number = count,
                    frequency = count * 1e6 / length,
                    isi = intervals != null && intervals.Count > 0 ? intervals.Average() : 0
                });
                channel.CountsOfOpenBins.Remove(channel.NextBin);
                channel.IntervalsOfOpenBins.Remove(channel.NextBin);
                channel.NextBin++;
            }
            return completed;
        }
    }
}
