/*
 * Tests give SweepAnalyzer.Analyze a synthetic sweep and regions of interest in ms. It returns one
 * event per region holding its parameters and, with two regions, a further event holding the
 * second region's values relative to the first. The arguments 10000, 0.5 and 100 match the
 * waveform's 10 kHz rate and its 0.5 µV per step with offset 100.
 */
using System;
using System.Linq;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using Xunit;

namespace Tests
{
    public class SweepAnalyzerTests
    {
        // 10 kHz from -1 ms: 0 µV until 1 ms, up to 1000 µV at 2 ms, flat until 3 ms, down to
        // -500 µV at 4 ms, flat until 6 ms. AD values with 0.5 µV per step and offset 100.
        private static int[] Waveform()
        {
            return Enumerable.Range(0, 71).Select(i =>
            {
                // t runs from −1 to 6 ms in 0.1 ms steps, giving 71 samples.
                double t = -1 + i * 0.1;
                double v = t < 1 ? 0 : t < 2 ? 1000 * (t - 1) : t < 3 ? 1000 : t < 4 ? 1000 - 1500 * (t - 3) : -500;
                // µV × 2 + 100 undoes the 0.5 µV per step and the offset of 100.
                return (int)Math.Round(v * 2 + 100);
            }).ToArray();
        }

        [Fact]
        public void ParametersOfEachRoiAndTheirRatios()
        {
            var analyzer = new SweepAnalyzer();
            // Two regions give three events: one per region, plus one of ratios.
            var events = analyzer.Analyze(12, 7000000, Waveform(), 10000, 1000, 0.5, 100, new[] { new Roi(0, 2.5), new Roi(3, 5) });

            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.Equal(12, e.Hwid));
            Assert.All(events, e => Assert.Equal(7000000, e.Timestamp));

            var first = events[0].ParameterValues;
            Assert.Equal(0, first[EnSweepAnalyzerParameter.VoltageMin], 6);
            Assert.Equal(1000, first[EnSweepAnalyzerParameter.VoltageMax], 6);
            Assert.Equal(1000, first[EnSweepAnalyzerParameter.PeakAmplitude], 6);
            Assert.Equal(0, first[EnSweepAnalyzerParameter.TimeToVoltageMin], 6);
            Assert.Equal(2000, first[EnSweepAnalyzerParameter.TimeToVoltageMax], 6);
            // 1000 µV gained over 2 ms from the region start = 500000 µV per second.
            Assert.Equal(500000, first[EnSweepAnalyzerParameter.Slope], 3);
            // The ramp climbs 1000 µV per ms, so every part of it gives 1000000 µV per second.
            Assert.Equal(1000000, first[EnSweepAnalyzerParameter.Slope1090], 3);
            Assert.Equal(1000000, first[EnSweepAnalyzerParameter.Slope3070], 3);
            // 500 µV·ms under the ramp plus 500 µV·ms over the flat part to 2.5 ms = 1000 µV·ms,
            // which is 1.0 here.
            Assert.Equal(1.0, first[EnSweepAnalyzerParameter.Area], 9);

            var second = events[1].ParameterValues;
            Assert.Equal(-500, second[EnSweepAnalyzerParameter.VoltageMin], 6);
            Assert.Equal(4000, second[EnSweepAnalyzerParameter.TimeToVoltageMin], 6);
            Assert.Equal(3000, second[EnSweepAnalyzerParameter.TimeToVoltageMax], 6);
            // From 1000 µV at 3 ms down to −500 µV at 4 ms: −1500 µV per ms.
            Assert.Equal(-1500000, second[EnSweepAnalyzerParameter.Slope], 3);
            Assert.Equal(-1500000, second[EnSweepAnalyzerParameter.Slope2080], 3);
            // The ramp from 3 to 4 ms gives +250 µV·ms and the flat part to 5 ms gives −500, so
            // −250 µV·ms in total.
            Assert.Equal(-0.25, second[EnSweepAnalyzerParameter.Area], 9);

            var ratios = events[2].ParameterValues;
            // Second region over first: peak amplitude 1500/1000, time to maximum 3000/2000, slope
            // −1500000/500000, area −0.25/1.
            Assert.Equal(1.5, ratios[EnSweepAnalyzerParameter.PeakAmplitudeInRelationToRaster], 9);
            Assert.Equal(1.5, ratios[EnSweepAnalyzerParameter.TimeToVoltageMaxInRelationToRaster], 9);
            Assert.Equal(-3, ratios[EnSweepAnalyzerParameter.SlopeInRelationToRaster], 9);
            Assert.Equal(-0.25, ratios[EnSweepAnalyzerParameter.AreaInRelationToRaster], 9);
            Assert.True(double.IsNaN(ratios[EnSweepAnalyzerParameter.VoltageMinInRelationToRaster])); // over a minimum of 0
        }

        [Fact]
        public void OneRoiGivesNoRatiosAndARoiWithoutSamplesGivesNaN()
        {
            // The region from 20 to 30 ms lies past the waveform's end at 6 ms, so it contains no
            // samples.
            var events = new SweepAnalyzer().Analyze(1, 0, Waveform(), 10000, 1000, 0.5, 100, new[] { new Roi(20, 30) });

            var single = Assert.Single(events);
            Assert.True(double.IsNaN(single.ParameterValues[EnSweepAnalyzerParameter.VoltageMax]));
            // The event still holds every region parameter, and no ratio event follows a single
            // region.
            Assert.Equal(SweepAnalyzer.RoiParameters.Length, single.ParameterValues.Count);
        }
    }
}
