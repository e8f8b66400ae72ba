using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonSweepAnalyzer;
using GalteLio.Parameter;
using LorreNia.BranelorPSTH;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Analyzes the spikes of one trigger event per region of interest of each channel: the number
    /// of spikes in the ROI, their mean frequency over the ROI's length (Hz) and the time of the
    /// first of them after the event (µs; NaN without spikes). ROIs are From/To in ms after the
    /// event (From included, To not); spike times come relative to the event, in µs.
    /// </summary>
    public class PsthAnalyzer
    {
        private PsthAnalyzerSettings settings = new PsthAnalyzerSettings();

        public void SetSettings(PsthAnalyzerSettings psthAnalyzerSettings)
        {
            settings = psthAnalyzerSettings ?? new PsthAnalyzerSettings();
        }

        /// <summary>
        /// The values of every ROI of each channel (hardware ID) of the array
        /// <paramref name="meaID"/> that has a timestamp entity; a channel without spikes in the
        /// event's window gets zero spikes.
        /// </summary>
        public Dictionary<int, List<PsthAnalyzerData>> AnalyzeRois(string meaID, long eventTimestamp, Dictionary<int, TimeStamp[]> relativeSpikesPerTsId,
            Dictionary<int, int> mapChannelIdToTsId)
        {
            var result = new Dictionary<int, List<PsthAnalyzerData>>();
            if (!settings.RoiDictionary.TryGetValue(meaID ?? string.Empty, out RoiMap roiMap))
            {
                roiMap = settings.RoiDictionary.Values.FirstOrDefault();
            }
            if (roiMap == null)
            {
                return result;
            }
            foreach (var pair in roiMap.RoisPerChannel)
            {
                if (!mapChannelIdToTsId.TryGetValue(pair.Key, out int tsId))
                {
                    continue;
                }
                relativeSpikesPerTsId.TryGetValue(tsId, out TimeStamp[] spikes);
                List<long> times = (spikes ?? new TimeStamp[0]).Select(t => t.Timestamp).OrderBy(t => t).ToList();
                result[pair.Key] = pair.Value.Select(roi => Analyze(eventTimestamp, times, roi)).ToList();
            }
            return result;
        }

        /// <summary>
        /// The values of the first ROI of each channel, as the analyzer display shows them.
        /// </summary>
        public void AnalyzeSpikes(string meaID, long eventTimestamp, Dictionary<int, TimeStamp[]> relativeSpikesPerTsId, Dictionary<int, int> mapChannelIdToTsId,
            out Dictionary<int, PsthAnalyzerData> parameterResult)
        {
            parameterResult = AnalyzeRois(meaID, eventTimestamp, relativeSpikesPerTsId, mapChannelIdToTsId)
                .Where(p => p.Value.Count > 0).ToDictionary(p => p.Key, p => p.Value[0]);
        }

        private static PsthAnalyzerData Analyze(long eventTimestamp, List<long> relativeTimes, Roi roi)
        {
            double from = roi.From * 1000;
            double to = roi.To * 1000;
            List<long> inRoi = relativeTimes.Where(t => t >= from && t < to).ToList();
            return new PsthAnalyzerData
            {
                Timestamp = eventTimestamp,
                NumberOfSpikes = inRoi.Count,
                MeanSpikeFrequency = to > from ? inRoi.Count / ((to - from) / 1e6) : 0,
                RelativeTimestampOfFirstSpike = inRoi.Count > 0 ? inRoi[0] : double.NaN
            };
        }
    }
}
