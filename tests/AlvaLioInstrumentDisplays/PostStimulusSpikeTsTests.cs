/*
 * Exercises the per-event spike store behind the post-stimulus histogram. Each event time is added
 * with spike times relative to that event. The constructor takes the number of events to keep,
 * then the spans before and after each event. Only the newest events are kept, in time order. A
 * histogram over the bounded window pools the spikes of all stored events.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaLio.PsthDisplay;
using Xunit;

namespace Tests
{
    public class PostStimulusSpikeTsTests
    {
        [Fact]
        public void SpikesAroundEventsArePooledIntoTheHistogramBins()
        {
            // 100 ms before to 400 ms after each event, spike times relative to their event in µs.
            var psth = new PostStimulusSpikeTs(10, 100000, 400000);
            psth.SetLowerBound(-100000);
            psth.SetUpperBound(400000);
            psth.AddStimulusTsData(5000000, new List<long> { -50000, 20000, 150000 });
            psth.AddStimulusTsData(9000000, new List<long> { 30000, 390000, 450000 });

            // The window from -100000 to 400000 µs, split at a width of 100, gives 5 bins of 100
            // ms. -50000 falls in bin 0, 20000 and 30000 in bin 1, 150000 in bin 2, nothing in bin
            // 3 and 390000 in bin 4.
            var histogram = psth.GetCurrentOverallHistogram(100);

            Assert.Equal(5, histogram.BucketCount);
            Assert.Equal(new long[] { 1, 2, 1, 0, 1 }, histogram.GetBucketCounts());
            // The spike 450 ms after the second event lies outside the window.
            Assert.Equal(5, histogram.DataCount);
        }

        [Fact]
        public void KeepsTheNewestEventsInTimeOrderAndAppendsRepeatedOnes()
        {
            var psth = new PostStimulusSpikeTs(3, 0, 1000);
            psth.AddStimulusTsData(3000, new List<long> { 1 });
            psth.AddStimulusTsData(1000, new List<long> { 2 });
            // Event time 1000 arrives a second time, and its spike is appended to the existing
            // entry, checked below as { 2, 3 }. So four calls leave only three events.
            psth.AddStimulusTsData(1000, new List<long> { 3 });
            psth.AddStimulusTsData(2000, new List<long> { 4 });

            var ordered = psth.GetOrderedSpikeTss();
            Assert.Equal(new long[] { 1000, 2000, 3000 }, ordered.Select(t => t.Item1));
            Assert.Equal(new long[] { 2, 3 }, ordered[0].Item2);

            // A fourth event pushes out the earliest one.
            psth.AddStimulusTsData(4000, new List<long> { 5 });
            Assert.Equal(new long[] { 2000, 3000, 4000 }, psth.GetOrderedSpikeTss().Select(t => t.Item1));
        }

        [Fact]
        public void ShrinkingTheHistoryDropsTheEarliestEvents()
        {
            var psth = new PostStimulusSpikeTs(4, 0, 1000);
            foreach (var eventTime in new long[] { 100, 200, 300, 400 })
            {
                psth.AddStimulusTsData(eventTime, new List<long> { eventTime });
            }

            // A MaxSize of 0 leaves the stored events as they are: CurrentSize still reports all
            // 4.
            psth.MaxSize = 0;
            Assert.Equal(4, psth.CurrentSize);

            // Shrinking to 2 drops the earliest events, so only 300 and 400 remain.
            psth.MaxSize = 2;
            Assert.Equal(2, psth.MaxSize);
            Assert.Equal(new long[] { 300, 400 }, psth.GetOrderedSpikeTss().Select(t => t.Item1));
        }
    }
}
