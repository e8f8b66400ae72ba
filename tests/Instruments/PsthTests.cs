/*
 * Tests for the PSTH instrument: counting spikes in regions of interest after an event, cutting
 * spike windows around trigger events in a stream, and reading settings back from XML. The ROI
 * settings are given in milliseconds, while spike times are microseconds. The trigger windows are
 * only taken once the reported stream progress has passed a window's end, unless the end of data
 * is signalled. Settings saved without the analyzer section fall back to the analyzer defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonPSTH;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using LorreNia.BranelorPSTH;
using Xunit;

namespace Tests
{
    public class PsthTests
    {
        private static TimeStamp[] Stamps(params long[] times)
        {
            return times.Select(t => new TimeStamp(t, 0)).ToArray();
        }

        [Fact]
        public void CountsSpikesFrequencyAndFirstSpikeLatencyPerRoi()
        {
            var settings = new PsthAnalyzerSettings();
            settings.RoiDictionary["MEA1"] = new RoiMap
            {
                RoisPerChannel = new Dictionary<int, List<Roi>>
                {
                    { 5, new List<Roi> { new Roi(0, 20), new Roi(20, 50) } },
                    { 6, new List<Roi> { new Roi(0, 20) } },
                    { 9, new List<Roi> { new Roi(0, 20) } }
                }
            };
            var analyzer = new PsthAnalyzer();
            analyzer.SetSettings(settings);
            // The map leads from a ROI channel to the key of its spikes in the spike dictionary.
            // Channel 9 has no entry and gets no result, and 106 has no spikes.
            var map = new Dictionary<int, int> { { 5, 105 }, { 6, 106 } };
            // Relative to the event (µs): one before it, three in the first ROI, two in the second.
            var spikes = new Dictionary<int, TimeStamp[]> { { 105, Stamps(-10000, 3000, 8000, 15000, 20000, 35000) } };

            Dictionary<int, List<PsthAnalyzerData>> rois = analyzer.AnalyzeRois("MEA1", 5000000, spikes, map);
            analyzer.AnalyzeSpikes("MEA1", 5000000, spikes, map, out Dictionary<int, PsthAnalyzerData> shown);

            Assert.Equal(new[] { 5, 6 }, rois.Keys.OrderBy(k => k));
            Assert.Equal(new double[] { 3, 2 }, rois[5].Select(d => d.NumberOfSpikes));
            // The first ROI, 0 to 20 ms, holds 3000, 8000 and 15000 µs; 3 spikes over 0.02 s is
            // 150 Hz. The spike at 20000 µs falls into the second ROI, with 35000 µs: 2 over 0.03
            // s.
            Assert.Equal(150.0, rois[5][0].MeanSpikeFrequency, 9);
            Assert.Equal(2 / 0.03, rois[5][1].MeanSpikeFrequency, 9);
            Assert.Equal(new double[] { 3000, 20000 }, rois[5].Select(d => d.RelativeTimestampOfFirstSpike));
            Assert.Equal(0, rois[6][0].NumberOfSpikes);
            // A ROI with no spikes has no first spike, so its latency is NaN.
            Assert.True(double.IsNaN(rois[6][0].RelativeTimestampOfFirstSpike));
            Assert.Equal(3, shown[5].NumberOfSpikes);
            Assert.Equal(5000000, shown[5].Timestamp);
        }

        [Fact]
        public void CutsTheSpikesAroundEachEventOnceTheStreamHasPassedItsEnd()
        {
            // The test data shows the window reaching 100000 µs before the event and 200000 µs
            // after it: 4800000 is left out, while 4900000 and 5050000 are kept.
            var windows = new PsthTriggerWindows(100000, 200000);
            windows.AddEvent(5000000);
            windows.AddSpikes(1, Stamps(4800000, 4900000, 5050000));
            windows.SetSpikesReachedTo(5100000);

            // The stream has reached only 5100000, short of the window end at 5200000.
            Assert.Empty(windows.TakeCompleteWindows());

            // Each entity's spikes come in a message of its own, the progress after all of them.
            // The window start is kept, the window end is not.
            windows.AddSpikes(1, Stamps(5200000, 6000000, 6350000));
            // Adding spikes does not advance the stream progress; only SetSpikesReachedTo does, so
            // the window stays open.
            Assert.Empty(windows.TakeCompleteWindows());
            windows.AddSpikes(2, Stamps(5150000));
            windows.SetSpikesReachedTo(6500000);
            windows.AddEvent(6400000);
            // At 6500000 only the 5000000 window is complete; the new event's window runs to
            // 6600000.
            var complete = Assert.Single(windows.TakeCompleteWindows());

            Assert.Equal(5000000, complete.Key);
            Assert.Equal(new long[] { 4900000, 5050000 }, complete.Value[1].Select(t => t.Timestamp));
            Assert.Equal(new long[] { 5150000 }, complete.Value[2].Select(t => t.Timestamp));

            // At the end of the data the last window is cut with what there is.
            var last = Assert.Single(windows.TakeCompleteWindows(true));
            Assert.Equal(6400000, last.Key);
            // The window of 6400000 starts at 6300000, so the spike at 6000000 belongs to neither
            // window. Entity 2 still gets an empty list.
            Assert.Equal(new long[] { 6350000 }, last.Value[1].Select(t => t.Timestamp));
            Assert.Empty(last.Value[2]);
        }

        [Fact]
        public void SettingsOfAnOlderFileGetTheAnalyzerDefaultsAndRoisComeBack()
        {
            var settings = new PsthInstrumentSettings();
            settings.PsthAnalyzerSettings.NumberOfRois = 2;
            settings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>
            {
                { "MEA1", new RoiMap { RoisPerChannel = Roi.MakeRois(2, new List<int> { 7 }) } }
            };
            XElement xml = XElement.Parse(settings.GetXmlString());

            Assert.True(PsthInstrumentSettings.FromXmlString(xml.ToString(), out PsthInstrumentSettings read).IsOK());
            Assert.Equal(2, read.PsthAnalyzerSettings.NumberOfRois);
            // MakeRois with 2 gives the ROIs 0 to 10 and 10 to 20 for channel 7, and the round
            // trip keeps them.
            Assert.Equal(new double[] { 0, 10, 10, 20 }, read.PsthAnalyzerSettings.RoiDictionary["MEA1"].RoisPerChannel[7].SelectMany(r => new[] { r.From, r.To }));

            // Removing the analyzer element yields XML like a file saved before that section
            // existed.
            xml.Element(nameof(PsthInstrumentSettings.PsthAnalyzerSettings)).Remove();
            Assert.True(PsthInstrumentSettings.FromXmlString(xml.ToString(), out PsthInstrumentSettings older).IsOK());
            Assert.Equal(1, older.PsthAnalyzerSettings.NumberOfRois);
            Assert.Single(older.PsthAnalyzerSettings.RoiDictionary);
        }
    }
}
