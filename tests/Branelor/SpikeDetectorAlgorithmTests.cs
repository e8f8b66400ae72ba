/*
 * Tests a streaming spike detector by generating Gaussian noise, planting spikes or rises at known
 * samples and feeding the data in 1000-sample chunks. Each chunk is stamped with its first
 * sample's index times Tick, so sample s is expected at s * Tick microseconds. Handlers collect
 * the detector's threshold, timestamp and spike events into lists, and assertions check those
 * lists after all chunks are fed. The detector starts with thresholds of ±1000, so spikes of -150
 * can only be found once thresholds estimated from the noise replace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;
using Xunit;

namespace Tests
{
    public class SpikeDetectorAlgorithmTests
    {
        private const long Tick = 40; // 25 kHz, timestamps in µs
        private const int ChunkLength = 1000;

        private static SpikeDetectorAlgorithm NewDetector()
        {
            return new SpikeDetectorAlgorithm(7)
            {
                Tick = Tick,
                ConversionFactor = 1,
                RisingThreshold = true,
                FallingThreshold = true,
                DeadTime = 1000,
                PreTrigger = 1000,
                PostTrigger = 2000,
                MeasureTime = 5 * ChunkLength * Tick,
                // Out of reach until the estimate replaces them.
                RisingThresholdValue = 1000,
                FallingThresholdValue = -1000,
            };
        }

        // Gaussian noise with the given standard deviation per chunk, rounded to raw counts.
        private static int[] Noise(Random random, int chunks, Func<int, double> stdDevOfChunk)
        {
            var data = new int[chunks * ChunkLength];
            for (int i = 0; i < data.Length; i++)
            {
                // Box-Muller transform; taking 1 minus NextDouble keeps u1 in (0, 1], so Math.Log
                // never receives zero.
                double u1 = 1.0 - random.NextDouble();
                double u2 = random.NextDouble();
                // i / ChunkLength is the chunk index, so the standard deviation can change from
                // chunk to chunk, e.g. sample 5999 uses chunk 5.
                data[i] = (int)Math.Round(stdDevOfChunk(i / ChunkLength) * Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2));
            }
            return data;
        }

        private static void Feed(SpikeDetectorAlgorithm detector, int[] data)
        {
            for (int c = 0; c * ChunkLength < data.Length; c++)
            {
                // Take returns fewer samples for a trailing partial chunk; here every length is a
                // multiple of ChunkLength.
                detector.AddRawData(new DataChunk<int>(7, c * ChunkLength * Tick, false, data.Skip(c * ChunkLength).Take(ChunkLength).ToArray()));
            }
        }

        [Fact]
        public void FindsSpikesAtKnownTimesWithThresholdsEstimatedFromTheNoise()
        {
            var data = Noise(new Random(1), 25, c => 10);
            // Negative spikes after the 5-chunk measuring window; 15000 starts a chunk.
            int[] spikeSamples = { 8000, 12345, 15000, 20010 };
            foreach (int s in spikeSamples)
            {
                data[s] = -150;
                data[s + 1] = -80;
                data[s + 2] = -20;
            }

            var detector = NewDetector();
            var thresholds = new List<SpikeDetectorAlgorithm.SpikeThresholdsEventArgs>();
            var timeStamps = new List<long>();
            var spikes = new List<Spike>();
            detector.EvtThresholdsEstimated += (s, e) => thresholds.Add(e);
            detector.EvtSpikeTimeStamps += (s, e) => timeStamps.AddRange(e.TimeStamps);
            detector.EvtSpikes += (s, e) => spikes.AddRange(e.Spikes);

            Feed(detector, data);

            var estimate = Assert.Single(thresholds);
            // Both ranges bracket ±50, five times the noise standard deviation of 10.
            Assert.InRange(estimate.RisingThreshold, 47, 53);
            Assert.InRange(estimate.FallingThreshold, -53, -47);
            // For example, sample 12345 must be reported at 493800 µs, and in the order the spikes
            // were planted.
            Assert.Equal(spikeSamples.Select(s => s * Tick), timeStamps);
            Assert.Equal(spikeSamples.Select(s => s * Tick), spikes.Select(s => s.Timestamp));
            // PreTrigger 1000 µs is 25 samples and PostTrigger 2000 µs is 50, so 25 + 1 + 50 = 76,
            // with the -150 peak at index 25.
            Assert.All(spikes, s => Assert.Equal(76, s.Cutout.Length));
            Assert.All(spikes, s => Assert.Equal(-150, s.Cutout[25]));
        }

        [Fact]
        public void SlopeDetectionInStandardDeviationModeIgnoresTheBaselineOffset()
        {
            // Noise of SD 10 around a raw offset of 500, with rises of 200 within two samples that
            // fall back after four, all after the measuring window.
            var data = Noise(new Random(3), 25, c => 10).Select(v => v + 500).ToArray();
            int[] spikeSamples = { 8000, 12345, 20010 };
            foreach (int s in spikeSamples)
            {
                for (int i = 1; i <= 4; i++)
                {
                    // Samples s+1 to s+4 jump from about 500 to 700 and then drop back to noise
                    // around 500.
                    data[s + i] = 700;
                }
            }

            var detector = NewDetector();
            detector.DetectionType = SpikeDetectorAlgorithm.enDetectionType.Slope;
            detector.SlopeDetection = SpikeDetectorAlgorithm.enSlopeDetectionType.SlopeStdDev;
            detector.MinSlopeStdDev = 8;
            // These allow rise times of 2 to 10 samples, that is 80 to 400 µs.
            detector.MinSlopeRiseTime = 2 * Tick;
            detector.MaxSlopeRiseTime = 10 * Tick;
            var timeStamps = new List<long>();
            detector.EvtSpikeTimeStamps += (s, e) => timeStamps.AddRange(e.TimeStamps);

            Feed(detector, data);

            // A rise is found once the 10-sample window starts just before it.
            Assert.Equal(spikeSamples.Select(s => (s + 9) * Tick), timeStamps);
        }

        [Fact]
        public void ThresholdEstimationKeepsTheQuietestOfSeveralWindows()
        {
            // Windows of chunks 0-4, 6-9 and 11-14 (the chunk that ends a window is not counted)
            // with standard deviations 30, 10 and 20.
            var data = Noise(new Random(2), 17, c => c <= 5 ? 30 : c <= 10 ? 10 : 20);
            var detector = NewDetector();
            detector.BaselineRepetitions = 3;
            var thresholds = new List<SpikeDetectorAlgorithm.SpikeThresholdsEventArgs>();
            detector.EvtThresholdsEstimated += (s, e) => thresholds.Add(e);

            Feed(detector, data);

            // Three windows still give one event, and ±50 matches the SD-10 window rather than the
            // SD-30 window (±150) or the SD-20 window (±100).
            var estimate = Assert.Single(thresholds);
            Assert.InRange(estimate.RisingThreshold, 46, 54);
            Assert.InRange(estimate.FallingThreshold, -54, -46);
        }
    }
}
