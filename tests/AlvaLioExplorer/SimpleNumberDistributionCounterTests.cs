/*
 * Checks the counter that tallies how often each integer was added: Add returns the new tally for
 * that value, IsEmpty turns false once anything is counted, and Reset starts over while a
 * NumberCounts dictionary fetched earlier keeps its old counts.
 */
using AlvaLio.SpikeExplorerDisplay;
using Xunit;

namespace Tests
{
    public class SimpleNumberDistributionCounterTests
    {
        [Fact]
        public void CountsEachValueAndReturnsTheNewCount()
        {
            var counter = new SimpleNumberDistributionCounter();
            Assert.True(counter.IsEmpty);

            Assert.Equal(1, counter.Add(7));
            Assert.Equal(1, counter.Add(-3));
            // A repeated value raises its existing entry instead of adding a key, so 7 ends at 2
            // and the dictionary holds only two keys.
            Assert.Equal(2, counter.Add(7));

            Assert.False(counter.IsEmpty);
            Assert.Equal(2, counter.NumberCounts[7]);
            Assert.Equal(1, counter.NumberCounts[-3]);
            Assert.Equal(2, counter.NumberCounts.Count);
        }

        [Fact]
        public void ResetStartsAfreshAndLeavesAnEarlierViewUnchanged()
        {
            var counter = new SimpleNumberDistributionCounter();
            counter.Add(5);
            counter.Add(5);
            var before = counter.NumberCounts;

            counter.Reset();

            Assert.True(counter.IsEmpty);
            Assert.Equal(1, counter.Add(5));
            Assert.Equal(2, before[5]);
        }
    }
}
