/*
 * Unit tests for the burst analysis chain, fed with synthetic spike trains whose times are
 * microseconds. They cover the streaming channel detector, the bare detection algorithm, the
 * network burst detector across channels, the aggregation of bursts into per-channel statistics,
 * and the text export. Detect mimics the live feed: set the packet time, add that second's spikes,
 * flush, and call Finish once after the last packet. The expected numbers are worked out by hand
 * from the train start, the step and the spike count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlvaLio.BurstAnalyzerDisplay;
using Branelor.DataStream;
using Branelor.NeuroTools;
using CommonInstruments.CommonBurstAnalyzer;
using Xunit;

namespace Tests
{
    public class BurstAnalyzerTests
    {
        /// <summary>
        /// One settings object shared by every test, read only. The test data treats these values
        /// as milliseconds: four spikes 5 ms apart span 15 ms, which is below MinDuration 30, so
        /// that train is no burst.
        /// </summary>
        private static readonly BurstDetectorSettings Settings = new BurstDetectorSettings
        {
            MaxIntervalToStart = 15,
            MaxIntervalToEnd = 20,
            MinIntervalBetweenBursts = 50,
            MinDuration = 30,
            MinNumberOfSpikesInBurst = 4
        };

        /// <summary>
        /// Spike times (µs) from start in equal steps.
        /// </summary>
        private static IEnumerable<long> Train(long start, long step, int count)
        {
            // Spike i falls at start + i * step, so count spikes span (count - 1) * step; for
            // example Train(1000000, 10000, 5) runs from 1.00 s to 1.04 s.
            return Enumerable.Range(0, count).Select(i => start + i * step);
        }

        private static TimeStamp[] Stamps(IEnumerable<long> times)
        {
            return times.Select(t => new TimeStamp(t, 0)).ToArray();
        }

        /// <summary>
        /// Feeds one-second packets as the burst analyzer does (packet start, spikes, flush), then
        /// ends the data; returns every report.
        /// </summary>
        private static List<(Burst Burst, bool IsNew)> Detect(IEnumerable<long> spikes, int seconds)
        {
            var reports = new List<(Burst, bool)>();
            var detector = new BurstDetector(7, Settings);
            detector.EvtBurst += (d, burst, isNew) => reports.Add((burst, isNew));
            List<long> all = spikes.ToList();
            // Packets cover the half-open ranges [from, from + 1 s), so a spike on a boundary goes
            // into exactly one packet. The 1000000L literal makes the loop bound a long.
            for (long from = 0; from < seconds * 1000000L; from += 1000000)
            {
                detector.SetCurrentTimestamp(from);
                detector.AddTimestamps(Stamps(all.Where(t => t >= from && t < from + 1000000)));
                detector.Flush();
            }
            // Finish ends the data, so a burst still open at the end can still be reported as
            // finished.
            detector.Finish();
            return reports;
        }

        [Fact]
        public void FindsTheKnownBurstsOfASpikeTrainAndDropsTheTooShortOne()
        {
            // The two singles at 2.5 s and 2.7 s lie 200 ms apart, far above MaxIntervalToStart,
            // so they never start a burst. The 2 s train has the minimum of four spikes but lasts
            // only 15 ms.
            var spikes = Train(1000000, 10000, 5)          // 5 spikes over 40 ms: a burst
                .Concat(Train(2000000, 5000, 4))           // 4 spikes over 15 ms: too short
                .Concat(new long[] { 2500000, 2700000 })   // single spikes
                .Concat(Train(3000000, 10000, 11));        // 11 spikes over 100 ms: a burst

            // Only the reports that carry a finished burst are kept, because a burst can be
            // reported several times while it is still growing.
            List<Burst> finished = Detect(spikes, 4).Where(r => r.Burst.Finished).Select(r => r.Burst).ToList();

            Assert.Equal(new long[] { 1000000, 3000000 }, finished.Select(b => b.Timestamp));
            Assert.Equal(new long[] { 40000, 100000 }, finished.Select(b => b.Duration));
            Assert.Equal(new[] { 5, 11 }, finished.Select(b => b.SpikeCount));
            // The expected 100 Hz is the 10 intervals over 0.1 s, not 11 spikes over 0.1 s, which
            // would give 110 Hz.
            Assert.Equal(100.0, finished[1].SpikeFrequency, 9);
        }

        [Fact]
        public void ABurstAcrossPacketsIsReportedOngoingFirstThenFinishedWhole()
        {
            // From 2.95 s to 3.05 s, crossing the packet boundary at 3 s.
            List<(Burst Burst, bool IsNew)> reports = Detect(Train(2950000, 10000, 11), 5);

            (Burst Burst, bool IsNew) first = reports.First();
            // The first packet that holds spikes is the one for 2 s. It holds 2.95 s to 2.99 s,
            // five spikes over 40 ms, so the detector reports them as a new burst that is not
            // finished yet.
            Assert.True(first.IsNew);
            Assert.False(first.Burst.Finished);
            Assert.Equal(40000, first.Burst.Duration);
            (Burst Burst, bool IsNew) last = reports.Last();
            // Once the spikes of the 3 s packet come in, the same burst is reported again as
            // finished and not new, now with all 11 spikes and 100 ms.
            Assert.True(last.Burst.Finished);
            Assert.False(last.IsNew);
            Assert.Equal(2950000, last.Burst.Timestamp);
            Assert.Equal(100000, last.Burst.Duration);
            Assert.Equal(11, last.Burst.SpikeCount);
            // Exactly one report is marked new and exactly one is finished, so a burst that spans
            // two packets is never counted twice.
            Assert.Single(reports, r => r.IsNew);
            Assert.Single(reports, r => r.Burst.Finished);
        }

        [Fact]
        public void BurstsCloserThanTheMinimumIntervalAreMergedWithTheSpikesBetween()
        {
            var algorithm = new BurstDetectorAlgorithm();
            // The shared settings are copied onto the algorithm, which then takes raw spike times
            // with no packets and no flushing.
            Settings.ApplyTo(algorithm);
            // Two bursts 45 ms apart (less than 50 ms) with a single spike between them.
            algorithm.AddSpikes(Train(1000000, 10000, 4).Concat(new long[] { 1055000 }).Concat(Train(1075000, 10000, 4)));

            // Trace: the bursts at 1.000 to 1.030 s and 1.075 to 1.105 s are 45 ms apart, under
            // the 50 ms minimum. The lone spike at 1.055 s lies more than 15 ms from each
            // neighbour, so it starts nothing on its own. The merged burst spans 105 ms and holds
            // 4 + 1 + 4 spikes.
            BurstDetectorAlgorithm.DetectedBurst burst = Assert.Single(algorithm.Finish());

            Assert.Equal(1000000, burst.Start);
            Assert.Equal(105000, burst.Duration);
            Assert.Equal(9, burst.SpikeCount);
        }

        [Fact]
        public void FindsTheNetworkBurstWhereEnoughChannelsBurstTogether()
        {
            // A network burst here needs at least 3 channels, at least 2 of them bursting at the
            // same time, and counts only the spikes inside channel bursts.
            var detector = new NetworkBurstDetector(0, Settings, new NetworkBurstDetectorSettings
            {
                MinChannelsActive = 3,
                MinSimultaneousChannels = 2,
                SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.enOnlyInBursts
            });
            List<Burst> found = null;
            // The handler keeps only the last list it receives.
            detector.EvtNetworkBursts += (d, bursts) => found = bursts;
            // Channels 1 to 3 burst together around 1 s, channel 4 alone at 5 s, and channels 1
            // and 2 together at 8 s (too few channels).
            detector.AddTimeStamps(1, Stamps(Train(1000000, 10000, 5).Concat(Train(8000000, 10000, 5))));
            detector.AddTimeStamps(2, Stamps(Train(1020000, 10000, 6).Concat(Train(8010000, 10000, 5))));
            detector.AddTimeStamps(3, Stamps(Train(1030000, 10000, 4).Concat(new long[] { 1200000 })));
            detector.AddTimeStamps(4, Stamps(Train(5000000, 10000, 8)));

            // The stream time is moved past all spikes before the collected bursts are analyzed,
            // and the flush comes after the analysis.
            detector.SetCurrentTimestamp(10000000, 10000000);
            detector.AnalyzeCollectedBursts();
            detector.Flush();

            Burst network = Assert.Single(found);
            Assert.Equal(1000000, network.Timestamp);
            Assert.Equal(70000, network.Duration);
            // Channels 1, 2 and 3 span 1.00 to 1.07 s and add up to 5 + 6 + 4 spikes. The lone
            // spike of channel 3 at 1.2 s is outside every burst, and the 8 s bursts of two
            // channels fall short of 3 channels.
            Assert.Equal(15, network.SpikeCount);
            // AnalyzedSpikeCount counts every spike added, 10 + 11 + 5 + 8 = 34, not just the
            // spikes inside bursts.
            Assert.Equal(34, detector.AnalyzedSpikeCount);
        }

        [Fact]
        public void TheSpikeCountModeDecidesWhichSpikesANetworkBurstCounts()
        {
            var algorithm = new NetworkBurstDetectorAlgorithm { MinChannelsActive = 2, MinSimultaneousChannels = 2 };
            Settings.ApplyTo(algorithm.ChannelBurstParameters);
            algorithm.AddSpikes(1, Train(1000000, 10000, 5));
            // A lone spike of channel 2 inside the network burst, before its own burst.
            algorithm.AddSpikes(2, new long[] { 1005000 }.Concat(Train(1030000, 10000, 4)));

            var counts = new List<int>();
            foreach (NetworkBurstDetectorAlgorithm.enSpikeCountMode mode in new[] { NetworkBurstDetectorAlgorithm.enSpikeCountMode.enNoSpikeCounting,
                NetworkBurstDetectorAlgorithm.enSpikeCountMode.enOnlyInBursts, NetworkBurstDetectorAlgorithm.enSpikeCountMode.enAllInDuration })
            {
                // The same algorithm and the same spikes are analyzed again under each mode, so
                // only the counting rule differs between the runs.
                algorithm.SpikeCountMode = mode;
                NetworkBurstDetectorAlgorithm.NetworkBurst burst = Assert.Single(algorithm.Analyze(0, 2000000));
                Assert.Equal(new[] { 1, 2 }, burst.Channels);
                counts.Add(burst.SpikeCount);
            }

            // No counting gives 0. OnlyInBursts gives the 5 + 4 burst spikes. AllInDuration also
            // counts the lone spike of channel 2 at 1.005 s, which lies inside the network burst.
            Assert.Equal(new[] { 0, 9, 10 }, counts);
        }

        [Fact]
        public void AggregatesBurstsWithIntervalsAndTheShareOfSpikesInBursts()
        {
            var results = new BurstResults();
            // 40 spikes on channel 12; the two bursts hold 11 + 9 = 20 of them, hence the 50
            // percent below.
            results.AddSpikes(12, 40);
            results.AddChannelBurst(12, new Burst { Timestamp = 1000000, Duration = 100000, SpikeCount = 11, Finished = true });
            var second = results.AddChannelBurst(12, new Burst { Timestamp = 1600000, Duration = 300000, SpikeCount = 9, Finished = true });

            var aggregated = results.GetChannelAggregatedData(12);

            // The interval runs from the end of the first burst to the start of the second:
            // 1600000 - (1000000 + 100000) = 500000. The first burst has none, so the mean
            // interval is this one value.
            Assert.Equal(500000, second.InterBurstInterval);
            Assert.Equal(2, aggregated.TotalBurstCount);
            Assert.Equal(200000, aggregated.MeanDuration, 9);
            Assert.Equal(10, aggregated.MeanSpikesInBursts, 9);
            // The mean rate averages the per-burst rates: 10 intervals over 0.1 s gives 100, and 8
            // intervals over 0.3 s gives 80/3.
            Assert.Equal((100.0 + 80.0 / 3) / 2, aggregated.MeanSpikeRate, 9);
            Assert.Equal(500000, aggregated.MeanInterBurstInterval, 9);
            Assert.Equal(50, aggregated.PercentageSpikesInBursts, 9);
        }

        [Fact]
        public void ExportsTheBurstsInOneFileOrOneFilePerParameter()
        {
            var results = new BurstResults();
            results.AddChannelBurst(12, new Burst { Timestamp = 1000000, Duration = 100000, SpikeCount = 11, Finished = true });
            results.AddChannelBurst(12, new Burst { Timestamp = 1600000, Duration = 300000, SpikeCount = 9, Finished = true });
            results.AddChannelBurst(13, new Burst { Timestamp = 2000000, Duration = 50000, SpikeCount = 6, Finished = true });
            // A folder with a fresh GUID in its name keeps runs apart, and the finally block
            // deletes it with everything in it.
            string folder = Path.Combine(Path.GetTempPath(), "BurstExport" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Only electrode 12 is exported, so the burst on channel 13 must not show up in
                // the file.
                var exporter = new BurstResultsExporter { Electrodes = new List<int> { 12 }, ChannelName = id => "E" + id };
                exporter.NetworkBurstExportConfig.Enabled = false;
                exporter.AggregatedBurstExportConfig.Enabled = false;
                exporter.AggregatedNetworkBurstExportConfig.Enabled = false;
                exporter.BurstExportConfig.SpikeRate = false;

                List<string> files = exporter.Export(Path.Combine(folder, "run.txt"), results);

                // The file names come from the given path, with the section name inserted before
                // the extension. The first burst's interval column is empty because it has no
                // earlier burst.
                Assert.Equal(new[] { Path.Combine(folder, "run_Bursts.txt") }, files);
                Assert.Equal(new[]
                {
                    "Channel\tTimestamp [µs]\tBurst Duration [µs]\tSpike Count\tInterburst Interval [µs]",
                    "E12\t1000000\t100000\t11\t",
                    "E12\t1600000\t300000\t9\t500000"
                }, File.ReadAllLines(files[0]));

                exporter.AsciiFormat = EnAsciiFormat.OneFilePerParameter;
                exporter.BurstExportConfig.TimeStamp = false;
                files = exporter.Export(Path.Combine(folder, "run.txt"), results);

                // With one file per parameter and both TimeStamp and SpikeRate turned off, the
                // three remaining columns each get a file of their own. Each file keeps the
                // Channel column.
                Assert.Equal(new[] { "run_Bursts_BurstDuration.txt", "run_Bursts_SpikeCount.txt", "run_Bursts_InterburstInterval.txt" }, files.Select(Path.GetFileName));
                Assert.Equal(new[] { "Channel\tSpike Count", "E12\t11", "E12\t9" }, File.ReadAllLines(files[1]));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
