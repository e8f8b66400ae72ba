/*
 * Tests for DspFilter, which filters each channel of a stream of raw integer packets at 25 kHz and
 * can downsample. Sine builds 1000-sample packets of a sine of amplitude 1000 whose phase runs on
 * across packet boundaries. Amplitude measures the peak of the filtered output only after the
 * filter has settled. The tests check the pass band and stop band of four filter types, and check
 * that splitting the data into packets changes neither the samples nor the time stamps of the
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonFilterInstrument;
using LorreNia.BranelorFilterInstrument;
using Xunit;

namespace Tests
{
    public class DspFilterTests
    {
        private const double SampleRate = 25000;
        /// <summary>
        /// Microseconds per sample: 1000000 / 25000 = 40, so each packet covers 40000 µs.
        /// </summary>
        private const long Tick = 40;
        private const int ChunkLength = 1000;

        private static List<RawDataPacket<int>> Sine(double frequency, int chunks)
        {
            var packets = new List<RawDataPacket<int>>();
            for (int c = 0; c < chunks; c++)
            {
                var samples = new int[ChunkLength];
                for (int i = 0; i < ChunkLength; i++)
                {
                    // The sample index counts from the first packet, (c * ChunkLength + i), so the
                    // sine has no phase jump at a packet edge.
                    samples[i] = (int)Math.Round(1000 * Math.Sin(2 * Math.PI * frequency * (c * ChunkLength + i) / SampleRate));
                }
                long from = c * ChunkLength * Tick;
                packets.Add(new RawDataPacket<int>(from, from + ChunkLength * Tick,
                    new Dictionary<int, DataChunk<int>> { { 5, new DataChunk<int>(5, from, false, samples) } }));
            }
            return packets;
        }

        // Amplitude of the filtered sine once the filter has settled (last two of 12 packets).
        private static double Amplitude(FilterParameter parameter, double frequency)
        {
            var filter = new DspFilter(parameter, SampleRate);
            var output = Sine(frequency, 12).Select(p => filter.Filter(p)).ToList();
            // Twelve packets are 0.48 s; only the last two are measured, so the filter's start-up
            // transient is skipped.
            return output.Skip(10).SelectMany(p => p.Data[5].Data).Max(v => Math.Abs(v));
        }

        [Theory]
        [InlineData(EnFilterType.HighPass, 2, 3000, 30)]
        [InlineData(EnFilterType.LowPass, 4, 100, 5000)]
        [InlineData(EnFilterType.BandPass, 2, 1000, 50)]
        [InlineData(EnFilterType.BandStop, 2, 200, 50)]
        public void PassesSinesInsideTheBandAndDampsThoseOutside(EnFilterType type, int order, double inside, double outside)
        {
            // High-pass takes the lower cutoff, low-pass the upper one, the others both.
            var parameter = new FilterParameter { FilterType = type, Order = order, LowerCutoffFrequency = type == EnFilterType.BandStop ? 45 : 300, UpperCutoffFrequency = type == EnFilterType.BandStop ? 55 : 1000 };
            if (type == EnFilterType.BandPass)
            {
                parameter.UpperCutoffFrequency = 3000;
            }

            // Inside the band the amplitude must stay within 970 to 1010 of the input's 1000.
            // Outside it must drop to at most 30, three percent.
            Assert.InRange(Amplitude(parameter, inside), 970, 1010);
            Assert.InRange(Amplitude(parameter, outside), 0, 30);
        }

        [Fact]
        public void KeepsTheStateOfEachChannelAndTheDownsamplingAcrossPackets()
        {
            var parameter = new FilterParameter { FilterType = EnFilterType.LowPass, Order = 3, UpperCutoffFrequency = 2000, DownsamplingFactor = 3 };
            var packets = Sine(700, 3);
            var whole = new RawDataPacket<int>(0, 3 * ChunkLength * Tick, new Dictionary<int, DataChunk<int>>
            {
                { 5, new DataChunk<int>(5, 0, false, packets.SelectMany(p => p.Data[5].Data).ToArray()) }
            });

            var inPackets = new DspFilter(parameter, SampleRate);
            var chunks = packets.Select(p => inPackets.Filter(p).Data[5]).ToList();
            // One filter gets the three packets in turn, and a fresh filter gets the same 3000
            // samples as one packet. Equal output shows that the filter state and the downsampling
            // phase carry over between packets.
            var inOne = new DspFilter(parameter, SampleRate).Filter(whole).Data[5];

            Assert.Equal(inOne.Data, chunks.SelectMany(c => c.Data));
            // 3000 samples kept every third sample give 1000.
            Assert.Equal(1000, inOne.Data.Length);
            // Samples 0, 3, ..., 999, 1002, ...: the second packet starts with its third sample.
            Assert.Equal(new long[] { 0, (ChunkLength + 2) * Tick, (2 * ChunkLength + 1) * Tick }, chunks.Select(c => c.TimeStamp));
        }
    }
}
