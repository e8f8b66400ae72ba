using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using GalteLio;
using MathNet.Numerics.Statistics;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// The computing of the spike detector, without ports and views: noise statistics per channel,
    /// thresholds from them, and per packet the spikes and their cutouts, found per channel by the
    /// SpikeDetectorAlgorithm of NeuroTools. A channel is detected as one stream while its packets
    /// follow each other: its algorithm keeps the samples before (for a crossing at the packet start
    /// and the pre-trigger part of a cutout), the dead time of the last spike and the spikes still
    /// waiting for their post-trigger samples, whose cutouts then come with the next packet. The
    /// channel starts afresh when the store holds no last value for it or a packet does not follow
    /// the one before (within a sample interval).
    /// </summary>
    public class SpikeDetectorComputation
    {
        private class Channel
        {
            public readonly SpikeDetectorAlgorithm Algorithm;
            public readonly List<long> Timestamps = new List<long>();
            public readonly List<Spike> Spikes = new List<Spike>();
            public long? NextFrom;

            public Channel(int id)
            {
                Algorithm = new SpikeDetectorAlgorithm(id);
                Algorithm.EvtSpikeTimeStamps += (sender, e) => Timestamps.AddRange(e.TimeStamps);
                Algorithm.EvtSpikes += (sender, e) => Spikes.AddRange(e.Spikes);
            }
        }

        private readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();

        /// <summary>
        /// Sample interval in µs (40 at 25 kHz).
        /// </summary>
        public long Tick { get; set; } = 40;

        /// <summary>
        /// Adds the samples of every channel of the packet to its statistics.
        /// </summary>
        public static void AddToStatistics(Dictionary<int, RunningStatistics> statistics, RawDataPacket<int> packet)
        {
            foreach (var pair in packet.Data)
            {
                if (!statistics.TryGetValue(pair.Key, out RunningStatistics channelStatistics))
                {
                    channelStatistics = new RunningStatistics();
                    statistics[pair.Key] = channelStatistics;
                }
                foreach (int sample in pair.Value.Data)
                {
                    channelStatistics.Push(sample);
                }
            }
        }

        /// <summary>
        /// Sets the rising and/or falling threshold (µV) of each channel: the absolute thresholds when
        /// the parameter says so, else noise mean + factor * standard deviation, calibrated by the
        /// channel's gain. A channel with fewer than two samples of noise keeps its thresholds.
        /// </summary>
        public static void CalcThresholds(SpikeDetectorParameter parameter, Dictionary<int, RunningStatistics> statistics, ElectrodeGains gains, bool rising, bool falling)
        {
            var channelIDs = statistics.Keys.Union(parameter.RisingThresholdValue.Keys).Union(parameter.FallingThresholdValue.Keys).ToList();
            foreach (int id in channelIDs)
            {
                if (parameter.UseAbsoluteThresholds)
                {
                    if (rising)
                    {
                        parameter.RisingThresholdValue[id] = parameter.AbsoluteRisingThreshold;
                    }
                    if (falling)
                    {
                        parameter.FallingThresholdValue[id] = parameter.AbsoluteFallingThreshold;
                    }
                    continue;
                }

                if (!statistics.TryGetValue(id, out RunningStatistics noise) || noise.Count < 2)
                {
                    continue;
                }
                GetCalibration(gains, id, out double factor, out int offset);
                if (rising)
                {
                    double raw = noise.Mean + (double)parameter.RisingStdDevFactor * noise.StandardDeviation;
                    parameter.RisingThresholdValue[id] = (decimal)((raw - offset) * factor);
                }
                if (falling)
                {
                    double raw = noise.Mean + (double)parameter.FallingStdDevFactor * noise.StandardDeviation;
                    parameter.FallingThresholdValue[id] = (decimal)((raw - offset) * factor);
                }
            }
        }

        /// <summary>
        /// Detects the spikes of each channel of the packet with the parameter's thresholds. Returns
        /// the spike times per channel and the cutouts completed by this packet (PreTrigger before to
        /// PostTrigger after the spike); updates the channel's last value and next detection time in
        /// the store.
        /// </summary>
        public void Detect(RawDataPacket<int> packet, SpikeDetectorParameter parameter, DetectionDataStore store, ElectrodeGains gains,
            out Dictionary<int, List<long>> spikes, out Dictionary<int, List<Spike>> cutouts)
        {
            spikes = new Dictionary<int, List<long>>();
            cutouts = new Dictionary<int, List<Spike>>();
            foreach (var pair in packet.Data)
            {
                int id = pair.Key;
                DataChunk<int> chunk = pair.Value;
                if (chunk.Data.Length == 0)
                {
                    continue;
                }

                if (!channels.TryGetValue(id, out Channel channel))
                {
                    channel = new Channel(id);
                    channels[id] = channel;
                }
                bool continues = store.lastMeasuredValue.TryGetValue(id, out int? lastValue) && lastValue.HasValue
                    && channel.NextFrom.HasValue && Math.Abs(chunk.TimeStamp - channel.NextFrom.Value) < Tick;
                if (!continues)
                {
                    channel.Algorithm.Reset();
                    channel.Algorithm.SetThresholdEstimationEnabled(false);
                }
                Configure(channel.Algorithm, parameter, gains, id);

                channel.Timestamps.Clear();
                channel.Spikes.Clear();
                channel.Algorithm.AddRawData(chunk);
                channel.NextFrom = chunk.TimeStamp + chunk.Data.Length * Tick;

                spikes[id] = channel.Timestamps.ToList();
                cutouts[id] = channel.Spikes.ToList();
                store.lastMeasuredValue[id] = chunk.Data[chunk.Data.Length - 1];
                if (spikes[id].Count > 0)
                {
                    store.nextDetectionTimeStamp[id] = spikes[id][spikes[id].Count - 1] + parameter.DeadTime;
                }
                else if (!continues)
                {
                    store.nextDetectionTimeStamp[id] = 0;
                }
            }
        }

        /// <summary>
        /// The thresholds go to the algorithm in raw AD values (conversion factor 1): a crossing of
        /// the µV threshold x is a crossing of floor(raw x) upwards and of ceiling(raw x) downwards.
        /// </summary>
        private void Configure(SpikeDetectorAlgorithm algorithm, SpikeDetectorParameter parameter, ElectrodeGains gains, int id)
        {
            GetCalibration(gains, id, out double factor, out int offset);
            algorithm.Tick = Tick;
            algorithm.ConversionFactor = 1;
            algorithm.DeadTime = parameter.DeadTime;
            algorithm.PreTrigger = parameter.PreTrigger;
            algorithm.PostTrigger = parameter.PostTrigger;

            bool rising = parameter.RisingThreshold && parameter.RisingThresholdValue.ContainsKey(id);
            algorithm.RisingThreshold = rising;
            if (rising)
            {
                algorithm.RisingThresholdValue = (long)Math.Floor((double)parameter.RisingThresholdValue[id] / factor + offset);
            }
            bool falling = parameter.FallingThreshold && parameter.FallingThresholdValue.ContainsKey(id);
            algorithm.FallingThreshold = falling;
            if (falling)
            {
                algorithm.FallingThresholdValue = (long)Math.Ceiling((double)parameter.FallingThresholdValue[id] / factor + offset);
            }
        }

        /// <summary>
        /// µV per AD step and the AD value of 0 µV; 1 and 0 for a channel without gain.
        /// </summary>
        private static void GetCalibration(ElectrodeGains gains, int id, out double factor, out int offset)
        {
            factor = 1;
            offset = 0;
            if (gains != null && gains.CalibrationData.TryGetValue(id, out ChannelCalibrationData calibration) && calibration.ConversionFactor > 0)
            {
                factor = calibration.ConversionFactor;
                offset = calibration.Offset;
            }
        }
    }
}
