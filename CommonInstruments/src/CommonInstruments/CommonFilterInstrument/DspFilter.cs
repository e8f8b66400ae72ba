using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using LorreNia.BranelorFilterInstrument;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// The computing of the filter instrument: the filter of a <see cref="FilterParameter"/> as a
    /// cascade of second-order (biquad) sections designed by the bilinear transform, run on each
    /// channel of the packets it is given with the state of each channel kept from one packet to the
    /// next, then the downsampling. Cutoffs are kept below half the sample rate.
    /// </summary>
    public class DspFilter
    {
        /// <summary>
        /// One section: y = b0 x + b1 x[-1] + b2 x[-2] - a1 y[-1] - a2 y[-2] (a0 = 1).
        /// </summary>
        private class Section
        {
            public double B0, B1, B2, A1, A2;
        }

        private class ChannelState
        {
            public double[] Z1;
            public double[] Z2;
            public int SamplesToSkip;
        }

        private readonly List<Section> sections = new List<Section>();
        private readonly Dictionary<int, ChannelState> states = new Dictionary<int, ChannelState>();
        private readonly double sampleRate;

        public DspFilter(FilterParameter parameter, double sampleRate)
        {
            this.sampleRate = sampleRate;
            DownsamplingFactor = Math.Max(1, parameter.DownsamplingFactor);
            int order = Math.Max(1, parameter.Order);
            double lower = Limit(parameter.LowerCutoffFrequency);
            double upper = Limit(parameter.UpperCutoffFrequency);
            switch (parameter.FilterType)
            {
                case EnFilterType.HighPass:
                    AddButterworth(lower, order, true);
                    break;
                case EnFilterType.LowPass:
                    AddButterworth(upper, order, false);
                    break;
                case EnFilterType.BandPass:
                    AddButterworth(lower, order, true);
                    AddButterworth(upper, order, false);
                    break;
                case EnFilterType.BandStop:
                    for (int i = 0; i < Math.Max(1, order / 2); i++)
                    {
                        AddNotch(lower, upper);
                    }
                    break;
            }
        }

        public int DownsamplingFactor { get; }

        /// <summary>
        /// Forgets the state of all channels.
        /// </summary>
        public void Reset()
        {
            states.Clear();
        }

        /// <summary>
        /// The filtered (and downsampled) packet. Each chunk starts at the time of its first kept
        /// sample; the time range of the packet stays.
        /// </summary>
        public RawDataPacket<int> Filter(RawDataPacket<int> packet)
        {
            long tick = (long)Math.Round(1e6 / sampleRate);
            var data = new Dictionary<int, DataChunk<int>>();
            foreach (var pair in packet.Data)
            {
                if (!states.TryGetValue(pair.Key, out ChannelState state))
                {
                    state = new ChannelState { Z1 = new double[sections.Count], Z2 = new double[sections.Count] };
                    states[pair.Key] = state;
                }

                int[] input = pair.Value.Data;
                var output = new List<int>(input.Length / DownsamplingFactor + 1);
                long firstTimeStamp = pair.Value.TimeStamp;
                for (int i = 0; i < input.Length; i++)
                {
                    double y = input[i];
                    for (int s = 0; s < sections.Count; s++)
                    {
                        Section section = sections[s];
                        double x = y;
                        y = section.B0 * x + state.Z1[s];
                        state.Z1[s] = section.B1 * x - section.A1 * y + state.Z2[s];
                        state.Z2[s] = section.B2 * x - section.A2 * y;
                    }

                    if (state.SamplesToSkip > 0)
                    {
                        state.SamplesToSkip--;
                        continue;
                    }
                    if (output.Count == 0)
                    {
                        firstTimeStamp = pair.Value.TimeStamp + i * tick;
                    }
                    output.Add((int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(y))));
                    state.SamplesToSkip = DownsamplingFactor - 1;
                }
                data[pair.Key] = new DataChunk<int>(pair.Value.ID, firstTimeStamp, pair.Value.Last, output.ToArray());
            }
            return new RawDataPacket<int>(packet.From, packet.To, data);
        }

        private double Limit(double frequency)
        {
            return Math.Min(Math.Max(frequency, 1e-3), 0.49 * sampleRate);
        }

        /// <summary>
        /// Butterworth of the order: a section per pole pair with Q = 1 / (2 sin((2k + 1) pi / (2 order))),
        /// and a first-order section for an odd order.
        /// </summary>
        private void AddButterworth(double cutoff, int order, bool highPass)
        {
            double w0 = 2 * Math.PI * cutoff / sampleRate;
            double cos = Math.Cos(w0);
            for (int k = 0; k < order / 2; k++)
            {
                double q = 1 / (2 * Math.Sin((2 * k + 1) * Math.PI / (2 * order)));
                double alpha = Math.Sin(w0) / (2 * q);
                double a0 = 1 + alpha;
                double b0 = highPass ? (1 + cos) / 2 : (1 - cos) / 2;
                sections.Add(new Section
                {
                    B0 = b0 / a0,
                    B1 = (highPass ? -2 * b0 : 2 * b0) / a0,
                    B2 = b0 / a0,
                    A1 = -2 * cos / a0,
                    A2 = (1 - alpha) / a0
                });
            }
            if (order % 2 == 1)
            {
                double t = Math.Tan(w0 / 2);
                double b = highPass ? 1 / (1 + t) : t / (1 + t);
                sections.Add(new Section { B0 = b, B1 = highPass ? -b : b, B2 = 0, A1 = (t - 1) / (t + 1), A2 = 0 });
            }
        }

        /// <summary>
        /// Notch at the centre of the band, with Q = centre / bandwidth.
        /// </summary>
        private void AddNotch(double lower, double upper)
        {
            double centre = (lower + upper) / 2;
            double q = centre / Math.Max(Math.Abs(upper - lower), 1e-3);
            double w0 = 2 * Math.PI * centre / sampleRate;
            double alpha = Math.Sin(w0) / (2 * q);
            double a0 = 1 + alpha;
            sections.Add(new Section
            {
                B0 = 1 / a0,
                B1 = -2 * Math.Cos(w0) / a0,
                B2 = 1 / a0,
                A1 = -2 * Math.Cos(w0) / a0,
                A2 = (1 - alpha) / a0
            });
        }
    }
}
