/*
 * Tests give SpikeAnalyzer spike timestamp blocks once SetSettings and SetStartTimeForFirstBin are
 * set. They then check the per-spike results and the closed bins it returns through the two ref
 * arguments, its interval histograms, and the open bin that CompleteBins closes. A separate test
 * checks the tab-separated layout SpikeBinResultsExporter writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CommonInstruments.CommonSpikeAnalyzer;
using GalteLio.Parameter;
using Xunit;

namespace Tests
{
    public class SpikeAnalyzerTests
    {
        private static SpikeTimestampsEventArgs Spikes(int id, long from, long to, params long[] times)
        {
            // Each time becomes a TimeStamp with 0 as its second argument; the block covers from
            // to to for entity id.
            var timestamp = new DataTimeStamp(id, from, to, false, times.Select(t => new TimeStamp(t, 0)));
            return new SpikeTimestampsEventArgs(new StreamID(EnStreamType.Timestamp, EnStreamSpecificType.RelativeSpikes, "Spikes"), timestamp);
        }

        [Fact]
        public void CountsSpikesAndRatesPerBinFromTheStartWithEmptyBinsFilled()
        {
            var analyzer = new SpikeAnalyzer();
            analyzer.SetSettings(1000000, 100000, 10); // 1 s bins, 100 ms histogram columns
            analyzer.SetStartTimeForFirstBin(0);
            SpikeAnalyzerEvent result = null;
            SpikeAnalyzerEvent bins = null;

            // Spikes at 0.1, 0.2, 0.5, 2.25 and 2.75 s, in a block covering 0 to 3 s.
            analyzer.AnalyzeSpikes(Spikes(3, 0, 3000000, 100000, 200000, 500000, 2250000, 2750000), ref result, ref bins);

            Assert.Equal(3, result.ID);
            Assert.Equal(new double[] { 1, 2, 3, 4, 5 }, result.AnalyzerData.Select(d => d.number));
            // The first spike has no predecessor and gets 0; the rest are gaps, for example
            // 2250000 − 500000 = 1750000.
            Assert.Equal(new double[] { 0, 100000, 300000, 1750000, 500000 }, result.AnalyzerData.Select(d => d.isi));
            // 1000000 / 100000 µs interval = 10 Hz for the second spike.
            Assert.Equal(10.0, result.AnalyzerData[1].frequency, 9);

            Assert.Equal(new long[] { 0, 1000000, 2000000 }, bins.AnalyzerData.Select(d => d.timestamp));
            // Bin 1 to 2 s holds no spike but is still reported, with 0.
            Assert.Equal(new double[] { 3, 0, 2 }, bins.AnalyzerData.Select(d => d.number));
            // Rates equal counts because each bin lasts exactly one second.
            Assert.Equal(new double[] { 3, 0, 2 }, bins.AnalyzerData.Select(d => d.frequency));

            // Intervals of 100, 300 and 500 ms; the one of 1750 ms lies beyond the ten columns.
            Assert.Equal(new long[] { 0, 1, 0, 1, 0, 1, 0, 0, 0, 0 }, analyzer.GetHistograms()[3]);
        }

        [Fact]
        public void BinsStartAtTheExplorerStartAndTheLastOneIsCompletedAtTheEnd()
        {
            var analyzer = new SpikeAnalyzer();
            analyzer.SetSettings(1000000, 1000, 100);
            analyzer.SetStartTimeForFirstBin(500000);
            SpikeAnalyzerEvent result = null;
            SpikeAnalyzerEvent bins = null;

            // The block ends at 1.8 s, so only the bin 0.5 to 1.5 s is closed, holding 600000 and
            // 700000; 1600000 opens the next bin.
            analyzer.AnalyzeSpikes(Spikes(4, 500000, 1800000, 600000, 700000, 1600000), ref result, ref bins);
            var bin = Assert.Single(bins.AnalyzerData);
            Assert.Equal(500000, bin.timestamp);
            Assert.Equal(2, bin.number);

            // The open bin from 1.5 s is given with its rate over the half second up to the end.
            var last = Assert.Single(analyzer.CompleteBins(2000000)[4]);
            Assert.Equal(1500000, last.timestamp);
            Assert.Equal(1, last.number);
            // 1 spike over 0.5 s = 2 Hz.
            Assert.Equal(2.0, last.frequency, 9);
        }

        [Fact]
        public void ExporterWritesTheBinsOfEachChannelAsTabSeparatedLinesUnderAHeader()
        {
            var bins = new Dictionary<int, List<SpikeAnalyzerData>>
            {
                [12] = new List<SpikeAnalyzerData> { new SpikeAnalyzerData { timestamp = 500000, number = 1, frequency = 2.5 } },
                [7] = new List<SpikeAnalyzerData>
                {
                    new SpikeAnalyzerData { timestamp = 0, number = 3, frequency = 3 },
                    new SpikeAnalyzerData { timestamp = 1000000, number = 0, frequency = 0 }
                }
            };
            string file = Path.GetTempFileName();
            try
            {
                // Channel 12 was added before 7, yet the file lists channel 7 first, so rows come
                // out ordered by channel.
                new SpikeBinResultsExporter().Export(file, bins);

                Assert.Equal(new[]
                {
                    "Channel\tBin Start [µs]\tSpike Count\tRate [Hz]",
                    "7\t0\t3\t3",
                    "7\t1000000\t0\t0",
                    "12\t500000\t1\t2.5"
                }, File.ReadAllLines(file));
            }
            finally
            {
                // Deleted in finally so the temp file goes away even when an assertion fails.
                File.Delete(file);
            }
        }
    }
}
