using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using BranelorUserControls;
using GalteLio;
using WelraTra.Helper;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Base of the spike detector instruments: raw electrode data comes in, spike timestamps and
    /// spike cutouts go out. The computing is done by <see cref="SpikeDetectorComputation"/>; this
    /// class holds the settings, the packets and the state of the detection, and the stream
    /// descriptions of the out-ports (one timestamp and one segment entity per sent channel).
    /// </summary>
    public abstract class SpikeDetectorBase : SampledDataInstrumentBase
    {
        /// <summary>
        /// One cutout: the samples from the pre-trigger time before to the post-trigger time after
        /// the spike at Timestamp (µs).
        /// </summary>
        public class SpikeCutout
        {
            public SpikeCutout(long timestamp, int[] data)
            {
                Timestamp = timestamp;
                Data = data;
            }

            public long Timestamp { get; }

            public int[] Data { get; }
        }

        private readonly SpikeDetectorComputation computation = new SpikeDetectorComputation();

        protected SpikeDetectorViewModelBase spikeDetectorViewModel;
        protected DetectionDataStore detectionDataStore;
        protected List<RawDataPacket<int>> rawDataPackets;
        protected Dictionary<int, int> mapChannelIdToTimestampId;
        protected Dictionary<int, int> mapChannelIdToSegmentId;
        protected StreamSettings spikeDetectorTimestampStreamSettings;
        protected SampledDataStreamSettings spikeDetectorSegmentStreamSettings;

        /// <summary>
        /// Whether the next statistics go to all arrays or only to the selected one.
        /// </summary>
        protected bool forAllArrays;

        /// <summary>
        /// Start (µs) of the measure window of the noise statistics; null: the next packet.
        /// </summary>
        protected long? tsBeginStatEstimation;

        protected long? TsBeginStatEstimation => tsBeginStatEstimation;

        /// <summary>
        /// True while the noise statistics are to be measured before detecting.
        /// </summary>
        public bool EstimateStatisticalValues { get; set; } = true;

        public SpikeDetectorSettings SpikeDetectorSettings
        {
            get => (SpikeDetectorSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The parameters of an array.
        /// </summary>
        public virtual SpikeDetectorParameter GetDetectorSettings(int arrayIndex)
        {
            return SpikeDetectorSettings.DetectorSettings.TryGetValue(arrayIndex, out SpikeDetectorParameter parameter)
                ? parameter : SpikeDetectorSettings.DetectorSettings.First().Value;
        }

        /// <summary>
        /// The in-port for electrode data and the out-ports for spike timestamps and cutouts.
        /// </summary>
        protected void InitializeStreams()
        {
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.BRANELOR_DATA);
            spikeDetectorTimestampStreamSettings = new StreamSettings(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS, EnStreamSpecificType.RelativeSpikes, "Spike Timestamps", false)
            {
                InfoStream = new InfoStreamTimeStamp { DataSubType = enTimeStampSubType.Spike }
            };
            spikeDetectorSegmentStreamSettings = new SampledDataStreamSettings(EnStreamType.BRANELOR_SPIKE_WAVEFORMS, EnStreamSpecificType.ExtractedCutout, "Spike Cutouts", false)
            {
                InfoStream = new InfoStreamSegment { DataSubType = enSegmentSubType.Spike }
            };
            AddDataOutPort(spikeDetectorTimestampStreamSettings);
            AddDataOutPort(spikeDetectorSegmentStreamSettings);
        }

        /// <summary>
        /// Adds the samples of the packet to the noise statistics.
        /// </summary>
        protected void AddDataToStatisticalValEstimates(RawDataPacket<int> dataPacket)
        {
            SpikeDetectorComputation.AddToStatistics(detectionDataStore.statValEstimates, dataPacket);
        }

        /// <summary>
        /// Sets the thresholds of the selected array (or of all arrays) from the noise statistics.
        /// </summary>
        protected void CalcAbsoluteThresholdsFromStatistics(bool rising, bool falling, ElectrodeGains gains)
        {
            var parameters = forAllArrays ? SpikeDetectorSettings.DetectorSettings.Values.ToList()
                : new List<SpikeDetectorParameter> { GetDetectorSettings(SelectedArrayIndex) };
            foreach (SpikeDetectorParameter parameter in parameters.Distinct())
            {
                SpikeDetectorComputation.CalcThresholds(parameter, detectionDataStore.statValEstimates, gains, rising, falling);
            }
            RefreshView();
        }

        /// <summary>
        /// Detects the spikes of rawDataPackets[index] with the parameters of the selected array.
        /// </summary>
        protected void DetectSpikes(int index, out Dictionary<int, List<long>> spikes, out Dictionary<int, List<SpikeCutout>> cutouts, ElectrodeGains gains)
        {
            computation.Detect(rawDataPackets[index], GetDetectorSettings(SelectedArrayIndex), detectionDataStore, gains, out spikes, out var spikeCutouts);
            cutouts = spikeCutouts.ToDictionary(p => p.Key, p => p.Value.Select(s => new SpikeCutout(s.Timestamp, s.Cutout)).ToList());
        }

        protected void UpdateSettingsValuesForSampleRate(decimal sampleRate)
        {
            if (sampleRate > 0)
            {
                computation.Tick = (long)Math.Round(1000000m / sampleRate);
            }
        }

        /// <summary>
        /// Sets absolute thresholds for every channel of the selected array, and detects again.
        /// </summary>
        public void ApplyAbsoluteThreshold(decimal risingThreshold, decimal fallingThreshold)
        {
            SpikeDetectorParameter parameter = GetDetectorSettings(SelectedArrayIndex);
            parameter.UseAbsoluteThresholds = true;
            parameter.AbsoluteRisingThreshold = risingThreshold;
            parameter.AbsoluteFallingThreshold = fallingThreshold;
            SpikeDetectorComputation.CalcThresholds(parameter, detectionDataStore.statValEstimates, spikeDetectorViewModel.GainValues, true, true);
            RecalculateAndDrawSpikes();
            RefreshView();
        }

        /// <summary>
        /// Gives every array a copy of the parameters of the selected array.
        /// </summary>
        public void ApplySelectedSpikeDetectorToAllArrays()
        {
            SpikeDetectorParameter selected = GetDetectorSettings(SelectedArrayIndex);
            foreach (int arrayIndex in SpikeDetectorSettings.DetectorSettings.Keys.ToList())
            {
                if (SpikeDetectorSettings.DetectorSettings[arrayIndex] != selected)
                {
                    SpikeDetectorSettings.DetectorSettings[arrayIndex] = selected.Copy();
                }
            }
            RecalculateAndDrawSpikes();
        }

        /// <summary>
        /// Selects or deselects a channel whose spikes are sent on, and tells the connected
        /// instruments.
        /// </summary>
        public void UpdateChannelSelected(int hardwareID, bool selected)
        {
            ChannelStateMap incoming = GetInPortStreamSettings()?.ChannelStateMap;
            if (SpikeDetectorSettings.ChannelStateMap == null)
            {
                SpikeDetectorSettings.ChannelStateMap = incoming?.Copy() ?? new ChannelStateMap();
            }
            SpikeDetectorSettings.ChannelStateMap.ChannelIDs[hardwareID] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Available;
            MakeInfoFromChannelStateMap();
            foreach (DataOutPort outPort in Ports.GetDataOutPorts())
            {
                outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ChannelSelectionChanged));
            }
            RecalculateAndDrawSpikes();
        }

        public virtual void RemeasureStatisticalValues(bool doForAllArrays)
        {
            EstimateStatisticalValues = true;
            forAllArrays = doForAllArrays;
        }

        public virtual void RecalculateAndDrawSpikes()
        {
        }

        public virtual void UpdateSpikeDetectorSettings()
        {
        }

        protected override void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            spikeDetectorSegmentStreamSettings.PhysicalUnitInfoHandler = (args.StreamSettings as SampledDataStreamSettings)?.PhysicalUnitInfoHandler;
            base.CopySettingsToOutPort(args);
        }

        /// <summary>
        /// One timestamp and one segment entity (IDs from 0) per channel that is selected in the
        /// incoming stream and by the detector, with the channel as source and the cutout window.
        /// </summary>
        protected override void MakeInfoFromChannelStateMap()
        {
            var timestampInfo = new InfoStreamTimeStamp { DataSubType = enTimeStampSubType.Spike, Stream = spikeDetectorTimestampStreamSettings.StreamID.Guid };
            var segmentInfo = new InfoStreamSegment { DataSubType = enSegmentSubType.Spike, Stream = spikeDetectorSegmentStreamSettings.StreamID.Guid };
            mapChannelIdToTimestampId = new Dictionary<int, int>();
            mapChannelIdToSegmentId = new Dictionary<int, int>();

            StreamSettings inPortSettings = GetInPortStreamSettings();
            var channels = inPortSettings?.InfoStream as InfoStreamAnalog;
            if (channels != null)
            {
                timestampInfo.SourceStream = segmentInfo.SourceStream = channels.Stream;
                SpikeDetectorParameter parameter = GetDetectorSettings(SelectedArrayIndex);
                int id = 0;
                foreach (InfoChannel channel in channels.Entities.Where(c => IsSent(inPortSettings.ChannelStateMap, c.ID)))
                {
                    var source = new Dictionary<int, InfoChannel> { { channel.ID, channel } };
                    timestampInfo.Entities.Add(new InfoTimeStamp { ID = id, GroupID = channel.GroupID, Label = channel.Label, SourceChannels = source, Unit = new Unit(enUnit.AD, -6) });
                    segmentInfo.Entities.Add(new InfoSegment
                    {
                        ID = id,
                        GroupID = channel.GroupID,
                        Label = channel.Label,
                        SourceChannels = source,
                        PreInterval = parameter.PreTrigger,
                        PostInterval = parameter.PostTrigger
                    });
                    mapChannelIdToTimestampId[channel.ID] = id;
                    mapChannelIdToSegmentId[channel.ID] = id;
                    id++;
                }
            }

            spikeDetectorTimestampStreamSettings.InfoStream = timestampInfo;
            spikeDetectorSegmentStreamSettings.InfoStream = segmentInfo;
            SetInfoStreamLabel(spikeDetectorTimestampStreamSettings);
            SetInfoStreamLabel(spikeDetectorSegmentStreamSettings);
            if (SpikeDetectorSettings.ChannelStateMap != null)
            {
                foreach (StreamSettings settings in new[] { spikeDetectorTimestampStreamSettings, spikeDetectorSegmentStreamSettings })
                {
                    if (settings.ChannelStateMap != null)
                    {
                        settings.ChannelStateMap.GenerateMapWithSelection(new ChannelStateMap(mapChannelIdToTimestampId.Keys, ChannelStateMap.EnChannelState.Selected));
                    }
                }
            }
        }

        protected override void InitializeMultiwellLayout(MeaLayout meaLayout)
        {
            if (spikeDetectorViewModel?.MultiwellLayoutViewModel == null)
            {
                return;
            }
            MultiwellLayoutSettings layoutSettings = SpikeDetectorSettings.MultiwellLayoutSettings;
            layoutSettings.SelectedArrayIndex = SelectedArrayIndex;
            ChannelStateMap incoming = GetInPortStreamSettings()?.ChannelStateMap;
            layoutSettings.InitButtonStates(meaLayout, incoming?.ChannelIDs.Keys.Where(id => IsSent(incoming, id)), ButtonPanelItem.EnMeaButtonState.Checked);
            spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(false, meaLayout, layoutSettings,
                ButtonPanelViewModel.EnButtonPanelType.SelectionPanel, ButtonPanelItem.EnMeaButtonState.Checked);
        }

        private bool IsSent(ChannelStateMap incoming, int hardwareID)
        {
            bool selectedIncoming = incoming == null || (incoming.ChannelIDs.TryGetValue(hardwareID, out var state) && state == ChannelStateMap.EnChannelState.Selected);
            ChannelStateMap own = SpikeDetectorSettings.ChannelStateMap;
            bool selectedOwn = own == null || !own.ChannelIDs.TryGetValue(hardwareID, out var ownState) || ownState == ChannelStateMap.EnChannelState.Selected;
            return selectedIncoming && selectedOwn;
        }

        private void RefreshView()
        {
            if (spikeDetectorViewModel != null)
            {
                UIAction.BeginInvoke(spikeDetectorViewModel.RefreshGui);
            }
        }
    }
}
