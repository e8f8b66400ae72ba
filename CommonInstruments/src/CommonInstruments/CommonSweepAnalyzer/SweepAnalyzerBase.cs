/*
 * Analyzes sweeps and averages that arrive on two single-stream input ports, and shows both the
 * sweeps and their per-ROI parameters. HandleInPortStreamSettingsChanged keeps each connected
 * stream by GUID and rebuilds channelInfos, the window, sample rate and gain of each hardware ID,
 * from all of them. This must happen before data arrives, because AnalyzeAndPlotData skips any
 * channel that has no info or no ROIs. DoContinuousWork turns sweep packets, single sweeps and
 * averages into segments; each segment is analyzed per channel with SweepAnalyzer.Analyze. The
 * results are posted to the view models on the UI thread; there are no output ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio;
using GalteLio.Parameter;
using WelraTra.Helper;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// Base of the sweep analyzer instruments: sweeps and averages come in (from the sweep
    /// explorer or the sweeps instrument); each one is shown with the ROIs of its channel, and the
    /// parameters of every ROI, computed by <see cref="SweepAnalyzer"/>, are drawn over time.
    /// </summary>
    public abstract class SweepAnalyzerBase : DataProcessingInstrumentBase
    {
        /// <summary>
        /// What the analysis needs of a channel, from the description of its sweep entity.
        /// </summary>
        private class ChannelInfo
        {
            /// <summary>
            /// Sweep window before and after the trigger, in µs.
            /// </summary>
            public long PreTrigger;
            public long PostTrigger;
            /// <summary>
            /// Hz.
            /// </summary>
            public double SampleRate;
            /// <summary>
            /// µV per AD step; Offset is the AD value at 0 V.
            /// </summary>
            public double ConversionFactor;
            public int Offset;
        }

        private readonly SweepAnalyzer analyzer = new SweepAnalyzer();
        /// <summary>
        /// Keyed by stream GUID, so the sweep stream and the average stream are kept side by side.
        /// </summary>
        private readonly Dictionary<Guid, StreamSettings> inPortStreams = new Dictionary<Guid, StreamSettings>();
        /// <summary>
        /// Replaced as a whole on each stream change.
        /// </summary>
        private Dictionary<int, ChannelInfo> channelInfos = new Dictionary<int, ChannelInfo>();
        /// <summary>
        /// Chooses the ROIs used for analysis; it changes only when a stream arrives with a layout.
        /// </summary>
        private int selectedArrayIndex;

        protected readonly SweepAnalyzerViewModel sweepAnalyzerViewModel;
        protected bool isOfflineInstrument;

        protected SweepAnalyzerBase()
        {
            Settings = new SweepAnalyzerSettings();
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.MC_RawData);
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.MC_RawDataAverager);
            // The view model gets the settings present at construction; later replacements push
            // their display settings to it separately.
            sweepAnalyzerViewModel = new SweepAnalyzerViewModel(SweepAnalyzerSettings);
        }

        public SweepAnalyzerSettings SweepAnalyzerSettings
        {
            get => (SweepAnalyzerSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The ROIs of the channels of an array (by hardware ID).
        /// </summary>
        protected virtual Dictionary<int, List<Roi>> GetRois(int arrayIndex)
        {
            // The base ignores arrayIndex and uses the ROIs of the first entry; subclasses can
            // override this to pick by array.
            return SweepAnalyzerSettings.RoiDictionary.Values.FirstOrDefault()?.RoisPerChannel ?? new Dictionary<int, List<Roi>>();
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // Deserializes the first child of the settings node; if parsing fails, the current
            // settings stay in place.
            ResultTuple result = SweepAnalyzerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SweepAnalyzerSettings settings);
            if (settings != null)
            {
                SweepAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                sweepAnalyzerViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                // The display settings and ROI count reach the parameter display on the UI thread.
                UIAction.Invoke(() =>
                {
                    sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetDisplaySettings(settings.SweepAnalyzerParameterDisplaySettings);
                    sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetNumberOfRois(settings.NumberOfRois);
                });
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            sweepAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Keeps the description of the sweep and average streams (window, sample rate, gains of
        /// each channel) and shows the selected array of their layout with its ROIs.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            // Nothing is downstream, so no notification is sent.
            notifyOutPort = false;
            if (args.StreamSettings == null)
            {
                return;
            }
            // On removal, only the channel infos are rebuilt; the displayed layout stays.
            if (changedAction == EnStreamSettingsChangedAction.StreamRemoved)
            {
                inPortStreams.Remove(args.StreamSettings.StreamID.Guid);
                channelInfos = ReadChannelInfos();
                return;
            }
            inPortStreams[args.StreamSettings.StreamID.Guid] = args.StreamSettings;
            channelInfos = ReadChannelInfos();

            MeaLayout meaLayout = args.StreamSettings.MeaLayout;
            if (meaLayout == null)
            {
                return;
            }
            // Falls back to array 0 when the selection exceeds the array count.
            selectedArrayIndex = args.StreamSettings.SelectedArrayIndex < meaLayout.GetNumberOfArrays() ? args.StreamSettings.SelectedArrayIndex : 0;
            // A local copy is used so the UI call sees the index of this change, not a later one.
            int arrayIndex = selectedArrayIndex;
            UIAction.Invoke(() => SetLayout(meaLayout, arrayIndex));
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            UIAction.Invoke(() =>
            {
                // Each run starts with empty sweep and parameter displays.
                sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.ClearAllData();
                sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.ClearAllData();
            });
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Analyzes every sweep and average of the running analysis.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (IsDataAcquisitionCanceled)
            {
                return;
            }
            switch (dataEventArgs)
            {
                case DataSweepsEventArgs sweeps:
                    // Segments from all channels are sent in timestamp order, so parameters are
                    // added over time in order.
                    foreach (DataSegment<int> segment in sweeps.Segments.Values.SelectMany(s => s).OrderBy(s => s.TimeStamp))
                    {
                        AnalyzeAndPlotData(segment);
                    }
                    break;
                case DataSegmentEventArgs sweep:
                    AnalyzeAndPlotData(sweep.Segment);
                    break;
                case DataAverageEventArgs average:
                    // An average is analyzed like a sweep made of its mean.
                    AnalyzeAndPlotData(MakeSegmentDataFromAverageData(average));
                    break;
            }
        }

        /// <summary>
        /// Shows a sweep and analyzes each of its channels in the channel's ROIs; the parameters
        /// go to the parameter display at the sweep's time.
        /// </summary>
        protected void AnalyzeAndPlotData(DataSegment<int> segment)
        {
            // Uses the ROIs of the array selected at the last layout change.
            Dictionary<int, List<Roi>> rois = GetRois(selectedArrayIndex);
            var results = new Dictionary<int, List<List<SweepAnalyzerEvent>>>();
            foreach (KeyValuePair<int, int[]> channel in segment.Segments)
            {
                // Channels without stream info or without ROIs are shown but not analyzed.
                if (!channelInfos.TryGetValue(channel.Key, out ChannelInfo info) || !rois.TryGetValue(channel.Key, out List<Roi> channelRois) || channelRois.Count == 0)
                {
                    continue;
                }
                List<SweepAnalyzerEvent> events = analyzer.Analyze(channel.Key, segment.TimeStamp, channel.Value, info.SampleRate, info.PreTrigger,
                    info.ConversionFactor, info.Offset, channelRois.ToList());
                // The parameter display expects one list of events per channel, wrapped in an
                // outer list.
                results[channel.Key] = new List<List<SweepAnalyzerEvent>> { events };
            }
            // The sweep display takes sweeps keyed by segment ID.
            var sweeps = new Dictionary<int, List<DataSegment<int>>> { { segment.SegmentID, new List<DataSegment<int>> { segment } } };
            // BeginInvoke does not wait; the results are complete before they are posted.
            UIAction.BeginInvoke(() =>
            {
                sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.AddSegmentData(sweeps);
                if (results.Count > 0)
                {
                    sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.AddParameterData(results, segment.TimeStamp);
                }
            });
        }

        /// <summary>
        /// The mean of an average as a sweep of its channel, at the time of the newest sweep in it.
        /// </summary>
        protected DataSegment<int> MakeSegmentDataFromAverageData(DataAverageEventArgs dataAverageEventArgs)
        {
            DataAverage<int> average = dataAverageEventArgs.Average;
            int hardwareID = average.SegmentID;
            // Finds the average's stream by its GUID, or else takes the first connected averager
            // stream.
            StreamSettings settings = inPortStreams.TryGetValue(dataAverageEventArgs.StreamID?.Guid ?? Guid.Empty, out StreamSettings s) ? s
                : inPortStreams.Values.FirstOrDefault(x => x.StreamID.StreamType == EnStreamType.MC_RawDataAverager);
            InfoSegment entity = (settings?.InfoStream as InfoStreamSegment)?.Entities.GetItem(average.SegmentID);
            // When the entity has source channels, the mean goes under its first channel;
            // otherwise the segment ID is used as the channel.
            if (entity != null && entity.SourceChannels.Count > 0)
            {
                hardwareID = entity.SourceChannels.Keys.First();
            }
            // The segment takes the average's end time and its Last flag.
            return new DataSegment<int>(average.SegmentID, average.To, average.Last, new Dictionary<int, int[]> { { hardwareID, average.Mean } });
        }

        private void SetLayout(MeaLayout meaLayout, int arrayIndex)
        {
            // The first channel's sample rate and window stand for the whole display.
            ChannelInfo first = channelInfos.Values.FirstOrDefault();
            var gains = new ElectrodeGains();
            foreach (KeyValuePair<int, ChannelInfo> channel in channelInfos)
            {
                gains.CalibrationData[channel.Key] = new ChannelCalibrationData(channel.Value.ConversionFactor, channel.Value.Offset);
            }
            var display = sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel;
            display.GainValues = gains;
            if (first != null)
            {
                display.ElectrodeSampleRate = (decimal)first.SampleRate;
                // Converts the window from µs to ms by integer division, so 1500 µs becomes 1.
                display.SetDisplaySettings(first.PreTrigger / 1000, first.PostTrigger / 1000, SweepAnalyzerSettings.SweepAnalyzerDisplaySettings);
            }
            display.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), GetRois(arrayIndex));
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetNumberOfRois(SweepAnalyzerSettings.NumberOfRois);
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetLayout(true, arrayIndex, meaLayout);
        }

        /// <summary>
        /// Window (µs), sample rate (Hz; from the stream, else from the channel's sample interval,
        /// else 20 kHz) and gain (µV per step) of every channel of the connected streams.
        /// </summary>
        private Dictionary<int, ChannelInfo> ReadChannelInfos()
        {
            var infos = new Dictionary<int, ChannelInfo>();
            foreach (StreamSettings settings in inPortStreams.Values)
            {
                // Streams whose description has no segments are skipped.
                if (!(settings.InfoStream is InfoStreamSegment segments))
                {
                    continue;
                }
                PhysicalUnitInfoHandler units = (settings as SampledDataStreamSettings)?.PhysicalUnitInfoHandler;
                foreach (InfoSegment entity in segments.Entities.Where(e => e.SourceChannels.Count > 0))
                {
                    // Each entity is analyzed under its first source channel only.
                    KeyValuePair<int, InfoChannel> source = entity.SourceChannels.First();
                    InfoChannel channel = source.Value;
                    // Stream rate first, then the channel interval, so an interval of 40 gives
                    // 25000 Hz; with neither, 20000 Hz is used.
                    double sampleRate = units != null && units.GetSampleRate() > 0 ? (double)units.GetSampleRate()
                        : channel != null && channel.Tick > 0 ? 1e6 / channel.Tick : 20000;
                    // The channel factor, else the stream factor, each divided by 1e6; with
                    // neither, the factor is 1.
                    double factor = channel != null && channel.ConversionFactor != 0 ? channel.ConversionFactor / 1e6
                        : units != null ? (double)units.GetConversionFactor() / 1e6 : 1;
                    // A hardware ID found in several streams keeps the last one read. Entity
                    // windows are multiplied by 1000, so a PreInterval of 5 becomes 5000 µs.
                    infos[source.Key] = new ChannelInfo
                    {
                        PreTrigger = entity.PreInterval * 1000,
                        PostTrigger = entity.PostInterval * 1000,
                        SampleRate = sampleRate,
                        ConversionFactor = factor,
                        Offset = channel?.Offset ?? 0
                    };
                }
            }
            return infos;
        }
    }
}
