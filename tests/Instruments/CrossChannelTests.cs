/*
 * Tests for cross-channel operations, which build output channels from weighted sums of the input
 * channels of one raw data packet. The packet holds three channels of three samples with the same
 * time stamp. The tests check the common average reference, where each output is its channel minus
 * the mean of all channels. They also check that an output whose inputs are not all present is
 * left out, and that Fits reports whether a set of definitions can be met by a channel list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonCrossChannelInstrument;
using Xunit;

namespace Tests
{
    public class CrossChannelTests
    {
        private static RawDataPacket<int> Packet()
        {
            var chunks = new Dictionary<int, DataChunk<int>>
            {
                { 1, new DataChunk<int>(1, 2000, false, new[] { 10, 20, 30 }) },
                { 2, new DataChunk<int>(2, 2000, false, new[] { 40, 50, 60 }) },
                { 3, new DataChunk<int>(3, 2000, false, new[] { 70, 80, 90 }) }
            };
            return new RawDataPacket<int>(2000, 2300, chunks);
        }

        [Fact]
        public void CommonAverageReferenceTakesTheMeanOfAllChannelsFromEach()
        {
            var channels = new List<int> { 1, 2, 3 };
            var definitions = CrossChannelOperation.CommonAverageReference(channels, id => "E" + id, id => Tuple.Create(0, id - 1));

            var output = CrossChannelOperation.Apply(Packet(), definitions);

            // Per sample the mean of the three channels is 40, 50 and 60, so channel 1 gives 10 -
            // 40 = -30 throughout. Channel 2 equals the mean and gives 0.
            Assert.Equal(new[] { -30, -30, -30 }, output.Data[1].Data);
            Assert.Equal(new[] { 0, 0, 0 }, output.Data[2].Data);
            Assert.Equal(new[] { 30, 30, 30 }, output.Data[3].Data);
            Assert.Equal(2000, output.Data[3].TimeStamp);
            Assert.Equal("E3", definitions[2].Label);
            // The column is Item2 of the tuple from the lambda, id - 1, so channel 3 gets 2.
            Assert.Equal(2, definitions[2].Column);
            Assert.True(CrossChannelOperation.Fits(definitions, channels));
        }

        [Fact]
        public void AnOutputChannelIsMadeOnlyWhenAllItsInputsAreThere()
        {
            var difference = new CrossChannelDefinition { ID = 100, Weights = { { 1, 1 }, { 3, -1 } } };
            var missing = new CrossChannelDefinition { ID = 101, Weights = { { 1, 1 }, { 9, -1 } } };

            // Definition 101 needs channel 9, which is not in the packet.
            var output = CrossChannelOperation.Apply(Packet(), new[] { difference, missing });

            Assert.Equal(new[] { 100 }, output.Data.Keys.ToArray());
            // Channel 1 minus channel 3: 10 - 70 = -60 for each sample.
            Assert.Equal(new[] { -60, -60, -60 }, output.Data[100].Data);
            Assert.False(CrossChannelOperation.Fits(new[] { difference, missing }, new List<int> { 1, 2, 3 }));
        }
    }
}
