/*
 * Tests for sweep cutting, sweep averaging and trigger setup against event streams, each feeding
 * inputs in a fixed order and checking the returned values and the pending count. Times are
 * microseconds throughout, so a sample's value can be worked out from its time by dividing by 100.
 * The cutter holds triggers until their window is covered by data and keeps earlier data so a
 * window can span two packets. The averager is checked in both modes over the same three sweeps,
 * and the settings test checks which event entity each trigger setup ends up with.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using BranelorSDK.Core.Instruments.TriggerHandling;
using CommonInstruments.CommonSweeps;
using Xunit;

namespace Tests
{
    public class SweepsTests
    {
        // 10 kHz: one sample every 100 µs; channel 1 holds its sample number, channel 2 its negative.
        private static RawDataPacket<int> Packet(long from, int firstSample, int samples)
        {
            // Both channels are keyed by their own number, which is how the sweep asserts read
            // them back.
            var chunks = new Dictionary<int, DataChunk<int>>
            {
                { 1, new DataChunk<int>(1, from, false, Enumerable.Range(firstSample, samples).ToArray()) },
                { 2, new DataChunk<int>(2, from, false, Enumerable.Range(firstSample, samples).Select(v => -v).ToArray()) }
            };
            // The end time is the start plus 100 µs per sample, so 10000 samples from 0 end at
            // 1000000.
            return new RawDataPacket<int>(from, from + samples * 100L, chunks);
        }

        [Fact]
        public void SweepsAreCutAroundTriggersOnceTheirDataHasCome()
        {
            var cutter = new SweepCutter(10000);

            // A trigger before its data waits for it; 10 ms before and 20 ms after give 300 samples.
            Assert.Empty(cutter.AddTrigger(0, 500000, 10000, 20000));
            // The window runs from 490000 to 520000 µs, inside the first packet's 0 to 1000000, so
            // the waiting trigger is cut at once.
            var sweep = Assert.Single(cutter.AddData(Packet(0, 0, 10000)));
            Assert.Equal(500000, sweep.TriggerTime);
            Assert.Equal(490000, sweep.Data.From);
            Assert.Equal(520000, sweep.Data.To);
            // 490000 / 100 gives first sample 4900, and 30000 µs / 100 gives 300 samples.
            Assert.Equal(Enumerable.Range(4900, 300), sweep.Data.Data[1].Data);
            Assert.Equal(-4900, sweep.Data.Data[2].Data[0]);
            // The chunk's time stamp is the trigger time, not the window start held in Data.From.
            Assert.Equal(500000, sweep.Data.Data[1].TimeStamp);

            // A window reaching into the next packet is cut when that packet comes.
            Assert.Empty(cutter.AddTrigger(1, 995000, 10000, 20000));
            Assert.Equal(1, cutter.PendingTriggers);
            var late = Assert.Single(cutter.AddData(Packet(1000000, 10000, 10000)));
            Assert.Equal(1, late.TriggerIndex);
            // The window starts at sample 9850 in the first packet and runs to 10149 in the
            // second, so the cutter must keep the first packet's tail.
            Assert.Equal(Enumerable.Range(9850, 300), late.Data.Data[1].Data);

            // A trigger whose window starts before the data gives no sweep and does not wait.
            Assert.Empty(cutter.AddTrigger(0, 5000, 10000, 20000));
            // Zero also shows the late trigger was released once its sweep was cut.
            Assert.Equal(0, cutter.PendingTriggers);
        }

        [Fact]
        public void AveragesAreLinearOverAllSweepsOrMovingOverTheLastWindows()
        {
            var linear = new Averager(AverageType.Linear, 2);
            var moving = new Averager(AverageType.Moving, 2);
            int[][] sweeps = { new[] { 1, 2, 3 }, new[] { 3, 4, 5 }, new[] { 5, 6, 7 } };
            DataAverage<int> linearAverage = null;
            DataAverage<int> movingAverage = null;
            for (int i = 0; i < sweeps.Length; i++)
            {
                // Time stamps are 1, 2 and 3 seconds in microseconds, giving the From and To
                // checked below.
                linearAverage = linear.Add(7, 1000000L * (i + 1), sweeps[i]);
                movingAverage = moving.Add(7, 1000000L * (i + 1), sweeps[i]);
            }

            Assert.Equal(new[] { 3, 4, 5 }, linearAverage.Mean);
            // The per-point deviations are -2, 0 and 2; the integer result holds 2.
            Assert.Equal(new[] { 2, 2, 2 }, linearAverage.StdDev); // sqrt(8/3) = 1.63
            Assert.Equal(3, linearAverage.Samples);
            Assert.Equal(1000000, linearAverage.From);
            Assert.Equal(3000000, linearAverage.To);
            Assert.Equal(7, linearAverage.SegmentID);

            // Only the last two sweeps count: (3+5)/2 = 4, (4+6)/2 = 5, (5+7)/2 = 6, each one away
            // from its mean.
            Assert.Equal(new[] { 4, 5, 6 }, movingAverage.Mean);
            Assert.Equal(new[] { 1, 1, 1 }, movingAverage.StdDev);
            Assert.Equal(2, movingAverage.Samples);
            // From is the time stamp of the oldest sweep still in the window.
            Assert.Equal(2000000, movingAverage.From);

            // With no averaging type a sweep yields no average at all.
            Assert.Null(new Averager(AverageType.None, 1).Add(7, 0, sweeps[0]));
        }

        [Fact]
        public void TriggersTakeAnEntityOfTheConnectedEventStream()
        {
            var settings = new SweepsSettings();
            // The final assert yields two values, so a new SweepsSettings already holds one setup
            // and this adds the second.
            settings.TriggerSetups.Add(new TriggerSetup());
            settings.TriggerSetups[1].TriggerConfig1.EventEntityIDStart = 2;
            var events = new InfoStreamEvent();
            events.Entities.Add(new InfoEvent { ID = 1, Label = "Bit 0" });
            events.Entities.Add(new InfoEvent { ID = 2, Label = "Bit 1" });

            settings.SetEventEntities(events);

            // The default entity 0 is not in the stream: the first one is taken; entity 2 stays.
            Assert.Equal(new[] { 1, 2 }, settings.TriggerSetups.Select(s => s.TriggerConfig1.EventEntityIDStart));
        }
    }
}
