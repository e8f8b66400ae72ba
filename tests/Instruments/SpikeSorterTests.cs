/*
 * Tests feed SpikeSorterComputation with cutouts of two clearly different shapes on one channel.
 * The sorter holds a channel's spikes until MinimumNumberOfSpikes is reached, then releases them
 * all with unit IDs. From then on it assigns each new spike straight away, and Finish forces the
 * sort on channels still below the minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonSpikeSorter;
using Xunit;

namespace Tests
{
    public class SpikeSorterTests
    {
        // Cutouts of 30 samples as a spike detector sends them: shape 0 dips at sample 10, shape 1 peaks at sample 15.
        private static DataSegment<int> Cutout(Random random, int hwid, int shape, long timestamp)
        {
            var samples = new int[30];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = random.Next(-5, 6);
            for (int i = -2; i <= 2; i++)
            {
                // Shape 0 adds −100, −70, −40 around sample 10; shape 1 adds 80, 55, 30 around
                // sample 15.
                if (shape == 0)
                    samples[10 + i] += -100 + 30 * Math.Abs(i);
                else
                    samples[15 + i] += 80 - 25 * Math.Abs(i);
            }
            // Entity 0, with the samples under the given hardware channel ID.
            return new DataSegment<int>(0, timestamp, false, new Dictionary<int, int[]> { { hwid, samples } });
        }

        private static List<DataSegment<int>> Cutouts(Random random, int hwid, int first, int count)
        {
            // Timestamps are i × 1000, and even i gives shape 0, so timestamp/1000 being even
            // marks a dip.
            return Enumerable.Range(first, count).Select(i => Cutout(random, hwid, i % 2, i * 1000L)).ToList();
        }

        [Fact]
        public void AChannelIsSortedIntoTwoUnitsOnceItHasEnoughSpikesAndLaterSpikesFollowTheTemplates()
        {
            var random = new Random(5);
            var sorter = new SpikeSorterComputation { MinimumNumberOfSpikes = 40, MaximalNumberOfUnits = 4 };

            // 30 spikes are below the minimum of 40, so none are released yet.
            Assert.Empty(sorter.AddSpikes(5, SpikeSorterComputation.MakeSpikes(5, Cutouts(random, 5, 0, 30), 1000, 2000)));
            Assert.False(sorter.IsSorted(5));

            // The total reaches 60 ≥ 40, so the channel is sorted and all 60 come out.
            var released = sorter.AddSpikes(5, SpikeSorterComputation.MakeSpikes(5, Cutouts(random, 5, 30, 30), 1000, 2000));

            Assert.Equal(60, released.Count);
            Assert.Equal(new List<int> { 1, 2 }, sorter.GetUnits(5));
            int unitOfDips = released.First(s => s.Timestamp / 1000 % 2 == 0).UnitID;
            // Every even-thousand spike has the dip unit and every odd one the other: the two
            // shapes are fully separated.
            Assert.All(released, s => Assert.Equal(s.Timestamp / 1000 % 2 == 0, s.UnitID == unitOfDips));
            // The pre interval passed to MakeSpikes is carried into each spike.
            Assert.Equal(1000, released[0].PreInterval);

            // A later spike of the sorted channel is released at once, with the unit of its shape;
            // a cutout of another length is not taken.
            var later = SpikeSorterComputation.MakeSpikes(5, new[] { Cutout(random, 5, 0, 90000) }, 1000, 2000);
            // A 12-sample cutout against the 30 samples the channel was sorted with.
            later.Add(new Branelor.NeuroTools.Spike { Timestamp = 91000, Cutout = new int[12] });
            var next = Assert.Single(sorter.AddSpikes(5, later));
            Assert.Equal(unitOfDips, next.UnitID);
            // Each sorted spike has three feature coordinates.
            Assert.Equal(3, sorter.GetFeatureCoordinates(5, next).Length);
        }

        [Fact]
        public void FinishingSortsTheChannelsThatAreStillCollecting()
        {
            var random = new Random(8);
            var sorter = new SpikeSorterComputation { MinimumNumberOfSpikes = 100 };
            // 20 spikes stay collecting under a minimum of 100.
            sorter.AddSpikes(3, SpikeSorterComputation.MakeSpikes(3, Cutouts(random, 3, 0, 20), 0, 0));

            var released = sorter.Finish();

            // Finish releases all 20 spikes despite the minimum.
            Assert.Equal(20, released[3].Count);
            Assert.All(released[3], s => Assert.True(s.UnitID >= 1));
            Assert.True(sorter.IsSorted(3));
            // A second Finish has nothing left to release.
            Assert.Empty(sorter.Finish());
        }
    }
}
