/*
 * Checks that the per-channel sorter splits 60 noisy cutouts of two alternating waveform shapes
 * into two units. Every spike gets its unit ID, and each unit keeps a template close to its shape.
 * A fresh cutout is matched to the right unit by its template. A cutout is also projected onto the
 * requested number of feature coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.NeuroTools;
using Branelor.NeuroTools.Sorting;
using Xunit;

namespace Tests
{
    public class ChannelSpikeSorterTests
    {
        // A 30-sample cutout: shape 0 dips to -100 at sample 10, shape 1 peaks at +80 at sample 15.
        private static Spike Cutout(Random random, int shape, long timestamp)
        {
            var cutout = new int[30];
            for (int i = 0; i < cutout.Length; i++)
                cutout[i] = random.Next(-5, 6);
            for (int i = -2; i <= 2; i++)
            {
                if (shape == 0)
                    cutout[10 + i] += -100 + 30 * Math.Abs(i);
                else
                    cutout[15 + i] += 80 - 25 * Math.Abs(i);
            }
            return new Spike { Timestamp = timestamp, Cutout = cutout };
        }

        [Fact]
        public void SortSeparatesTwoWaveformShapesIntoUnitsWithMatchingTemplates()
        {
            // The fixed seed makes the noise, and so the result of the sort, the same on every
            // run.
            var random = new Random(3);
            var spikes = Enumerable.Range(0, 60).Select(i => Cutout(random, i % 2, i * 1000L)).ToList();
            var sorter = new ChannelSpikeSorter();
            sorter.AddSpikes(spikes);

            sorter.Sort(4);

            Assert.Equal(2, sorter.NumberOfUnits);
            int unitOfDips = spikes[0].UnitID;
            int unitOfPeaks = spikes[1].UnitID;
            Assert.NotEqual(unitOfDips, unitOfPeaks);
            // Spike i has timestamp i × 1000, so Timestamp / 1000 recovers i: even i were built
            // with shape 0 (the dip), odd i with shape 1.
            Assert.All(spikes, s => Assert.Equal(s.Timestamp / 1000 % 2 == 0 ? unitOfDips : unitOfPeaks, s.UnitID));
            // The dip is -100 at its centre sample, and the noise stays within ±5, so a template
            // near the average lies within a few µV of -100.
            Assert.InRange(sorter.GetTemplateForUnit(unitOfDips)[10], -103, -97);
            Assert.Equal(unitOfPeaks, sorter.GetUnitByTemplateMatching(Cutout(random, 1, 0)));
            Assert.Equal(2, sorter.GetFeatureCoordinates(Cutout(random, 0, 0), 2).Length);
        }
    }
}
