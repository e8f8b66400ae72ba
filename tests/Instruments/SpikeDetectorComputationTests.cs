/*
 * Tests run SpikeDetectorComputation on one channel of synthetic data, split into 1000-sample
 * packets timed at 40 µs per sample. Noise statistics come from AddToStatistics over early
 * packets, and CalcThresholds turns them into µV thresholds using the gains. Detect then runs
 * later packets through one computation and one DetectionDataStore, so dead time and pending
 * cutouts carry from packet to packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using CommonInstruments.CommonSpikeDetector;
using GalteLio;
using MathNet.Numerics.Statistics;
using Xunit;

namespace Tests
{
    public class SpikeDetectorComputationTests
    {
        private const long Tick = 40; // 25 kHz, timestamps in µs
        private const int ChunkLength = 1000;
        private const int Channel = 12;
        private const int Offset = 100; // AD value of 0 µV

        private static ElectrodeGains Gains()
        {
            var gains = new ElectrodeGains();
            gains.CalibrationData[Channel] = new ChannelCalibrationData(0.5, Offset); // 0.5 µV per AD step
            return gains;
        }

        private static RawDataPacket<int> Packet(int[] data, int chunk)
        {
            // The chunk index picks samples chunk*1000 up to chunk*1000+999.
            int[] samples = data.Skip(chunk * ChunkLength).Take(ChunkLength).ToArray();
            // For example, chunk 7 starts at 7 × 1000 × 40 = 280000 µs.
            long from = chunk * ChunkLength * Tick;
            var chunks = new Dictionary<int, DataChunk<int>> { { Channel, new DataChunk<int>(Channel, from, false, samples) } };
            return new RawDataPacket<int>(from, from + ChunkLength * Tick, chunks);
        }

        private static int[] Noise(int chunks, double stdDev, int seed)
        {
            var random = new Random(seed);
            var data = new int[chunks * ChunkLength];
            for (int i = 0; i < data.Length; i++)
            {
                // 1 − NextDouble lies in (0, 1], so Log never gets 0.
                double u1 = 1.0 - random.NextDouble();
                double u2 = random.NextDouble();
                // The Box–Muller transform gives a normal sample with the given standard
                // deviation, rounded and centred on Offset. The seed makes every run the same.
                data[i] = Offset + (int)Math.Round(stdDev * Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2));
            }
            return data;
        }

        // Feeds the chunks one by one as the instrument does and collects what comes out.
        private static (List<long> spikes, List<Spike> cutouts) Detect(SpikeDetectorComputation computation, SpikeDetectorParameter parameter,
            DetectionDataStore store, int[] data, IEnumerable<int> chunks)
        {
            var spikes = new List<long>();
            var cutouts = new List<Spike>();
            foreach (int chunk in chunks)
            {
                // Reusing the computation and store across calls is what carries state from one
                // packet to the next. Results are keyed by channel.
                computation.Detect(Packet(data, chunk), parameter, store, Gains(), out var packetSpikes, out var packetCutouts);
                spikes.AddRange(packetSpikes[Channel]);
                cutouts.AddRange(packetCutouts[Channel]);
            }
            return (spikes, cutouts);
        }

        [Fact]
        public void ThresholdsFromTheNoiseFindBothSpikeDirectionsAcrossPackets()
        {
            // Noise of 10 AD steps = 5 µV; the first five chunks are the measure window.
            var data = Noise(10, 10, 1);
            int[] negative = { 5500, 7000, 7990 }; // 7000 starts a chunk, 7990 ends one
            int[] positive = { 6200 };
            foreach (int s in negative)
            {
                // −150 AD steps = −75 µV, well beyond a −25 µV threshold, followed by a decay back
                // toward the offset.
                data[s] = Offset - 150;
                data[s + 1] = Offset - 80;
                data[s + 2] = Offset - 20;
            }
            foreach (int s in positive)
            {
                // +150 AD steps = +75 µV, above the rising threshold.
                data[s] = Offset + 150;
                data[s + 1] = Offset + 60;
            }

            var statistics = new Dictionary<int, RunningStatistics>();
            // Only chunks 0 to 4 feed the statistics, and they hold no inserted spike (the first
            // is at sample 5500).
            for (int chunk = 0; chunk < 5; chunk++)
            {
                SpikeDetectorComputation.AddToStatistics(statistics, Packet(data, chunk));
            }
            var both = new SpikeDetectorParameter { DetectionType = DetectionType.Both };
            SpikeDetectorComputation.CalcThresholds(both, statistics, Gains(), true, true);

            // mean + 5 and - 5 standard deviations, in µV
            Assert.InRange(both.RisingThresholdValue[Channel], 23.5m, 26.5m);
            Assert.InRange(both.FallingThresholdValue[Channel], -26.5m, -23.5m);

            // Detection runs on chunks 5 to 9 only, with a fresh computation and store.
            var (spikes, cutouts) = Detect(new SpikeDetectorComputation { Tick = Tick }, both, new DetectionDataStore(), data, Enumerable.Range(5, 5));

            // Timestamps are sample index × 40 µs, for example 5500 → 220000 µs; positive and
            // negative spikes come out in time order.
            Assert.Equal(new[] { 5500, 6200, 7000, 7990 }.Select(s => s * Tick), spikes);
            // The cutout of 7990 needs the post-trigger samples of the next packet and comes with it.
            Assert.Equal(spikes, cutouts.Select(c => c.Timestamp));
            // 1000/40 = 25 samples before, 2000/40 = 50 after, plus the trigger sample: 76 in
            // total.
            Assert.All(cutouts, c => Assert.Equal(1000 / Tick + 2000 / Tick + 1, c.Cutout.Length));
            // Index 25 of each cutout is the trigger sample itself.
            Assert.All(cutouts, c => Assert.Equal(data[c.Timestamp / Tick], c.Cutout[1000 / Tick]));

            // The copy keeps the thresholds computed above, and only the direction changes.
            var fallingOnly = both.Copy();
            fallingOnly.DetectionType = DetectionType.Negative;
            var (negativeSpikes, _) = Detect(new SpikeDetectorComputation { Tick = Tick }, fallingOnly, new DetectionDataStore(), data, Enumerable.Range(5, 5));
            // Only the three falling spikes remain; 6200 is dropped.
            Assert.Equal(negative.Select(s => s * Tick), negativeSpikes);
        }

        [Fact]
        public void DeadTimeIsTheSameInsideAPacketAndAcrossPackets()
        {
            // Flat data at Offset is 0 µV, so only the dips can cross the threshold.
            var data = Enumerable.Repeat(Offset, 3 * ChunkLength).ToArray();
            // Dead time 1000 µs = 25 samples: 120 and 1010 fall inside the dead time of 100 and 990,
            // 125 + 25 and 990 + 25 are just outside.
            int[] dips = { 100, 120, 125, 150, 990, 1010, 1015 };
            foreach (int s in dips)
            {
                // −100 AD steps = −50 µV, beyond the −25 µV threshold.
                data[s] = Offset - 100;
            }
            var parameter = new SpikeDetectorParameter { DetectionType = DetectionType.Negative, DeadTime = 1000 };
            // The threshold is set directly, without any statistics.
            parameter.FallingThresholdValue[Channel] = -25;
            var computation = new SpikeDetectorComputation { Tick = Tick };
            var store = new DetectionDataStore();

            var (spikes, _) = Detect(computation, parameter, store, data, new[] { 0, 1 });

            // 120 and 1010 are suppressed. 125, exactly 25 samples after 100, is detected, so the
            // dead time ends at its boundary.
            Assert.Equal(new[] { 100, 125, 150, 990, 1015 }.Select(s => s * Tick), spikes);
            // 1015 × 40 + 1000 = 41600 µs, when the next detection may start.
            Assert.Equal(1015 * Tick + 1000, store.nextDetectionTimeStamp[Channel]);

            // With the store reset (as the explorer does for every packet) the packet is detected
            // afresh: no dead time is carried into it.
            store.lastMeasuredValue[Channel] = null;
            var (again, _) = Detect(computation, parameter, store, data, new[] { 1 });
            // 1010 is now found, and 1015 then falls inside its dead time, which runs until sample
            // 1035.
            Assert.Equal(new[] { 1010 * Tick }, again);
        }

        [Fact]
        public void AbsoluteThresholdsReplaceThoseFromTheNoise()
        {
            var statistics = new Dictionary<int, RunningStatistics>();
            SpikeDetectorComputation.AddToStatistics(statistics, Packet(Noise(1, 10, 3), 0));
            // Absolute thresholds are given in µV, while the noise statistics are present as well.
            var parameter = new SpikeDetectorParameter { UseAbsoluteThresholds = true, AbsoluteRisingThreshold = 40, AbsoluteFallingThreshold = -30 };

            SpikeDetectorComputation.CalcThresholds(parameter, statistics, Gains(), true, true);

            // The absolute values are taken as they are; the noise statistics play no part.
            Assert.Equal(40m, parameter.RisingThresholdValue[Channel]);
            Assert.Equal(-30m, parameter.FallingThresholdValue[Channel]);
        }
    }
}
