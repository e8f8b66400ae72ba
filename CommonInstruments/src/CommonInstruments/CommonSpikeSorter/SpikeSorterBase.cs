/*
 * Sorts incoming spike cutouts into units, one channel at a time, and sends the sorted spikes out
 * on two ports: one for timestamps and one for cutouts. HandleInPortStreamSettingsChanged fills
 * channelEntities, which maps each hardware ID to its incoming entity. It must run before data
 * arrives, because HandleSortedSpikes drops any channel that has no entity. Each start resets
 * spikeSorterComputation and copies the unit and spike-count limits into it. The computation then
 * holds a channel's spikes until enough have collected, or until a stop packet flushes them.
 * Subclasses show the results by overriding HandleSortedSpikes or ShowSortedSpikes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.NeuroTools;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio;
using WelraTra.Helper;

namespace CommonInstruments.CommonSpikeSorter
{
    /// <summary>
    /// Base of the spike sorter instruments: spike cutouts come in; the spikes of each channel are
    /// sorted into units by <see cref="SpikeSorterComputation"/> (with the channel spike sorter of
    /// the neuro tools), and the sorted spikes go out as timestamps and cutouts tagged with their
    /// unit, under the entities of the incoming cutouts.
    /// </summary>
    public abstract class SpikeSorterBase : DataProcessingInstrumentBase
    {
        /// <summary>
        /// Holds the collected spikes and sort state of every channel across packets; ResetSorting
        /// clears it at each start.
        /// </summary>
        protected readonly SpikeSorterComputation spikeSorterComputation = new SpikeSorterComputation();
        /// <summary>
        /// Stays null until a subclass sets it; every use in this class checks for null first.
        /// </summary>
        protected SpikeSorterViewModelBase spikeSorterViewModel;
        protected bool isOfflineInstrument;
        /// <summary>
        /// These two describe the output streams; each packet sent is tagged with their StreamID,
        /// and each input settings change replaces their InfoStream.
        /// </summary>
        protected StreamSettings sortedTimestampStreamSettings;
        protected SampledDataStreamSettings sortedCutoutStreamSettings;

        /// <summary>
        /// Cutout entity of each channel (hardware ID).
        /// </summary>
        protected Dictionary<int, InfoSegment> channelEntities = new Dictionary<int, InfoSegment>();

        /// <summary>
        /// Creates one input port and two output ports; each output port owns the settings object
        /// it sends under.
        /// </summary>
        protected SpikeSorterBase()
        {
            Settings = new SpikeSorterSettings();
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.BRANELOR_SPIKE_WAVEFORMS);
            sortedTimestampStreamSettings = new StreamSettings(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS, EnStreamSpecificType.RelativeSpikes, "Sorted Spike Timestamps", false)
            {
                InfoStream = new InfoStreamTimeStamp { DataSubType = enTimeStampSubType.Spike }
            };
            sortedCutoutStreamSettings = new SampledDataStreamSettings(EnStreamType.BRANELOR_SPIKE_WAVEFORMS, EnStreamSpecificType.ExtractedCutout, "Sorted Spike Cutouts", false)
            {
                InfoStream = new InfoStreamSegment { DataSubType = enSegmentSubType.Spike }
            };
            // Each output settings object becomes both the own port and the origin port of its
            // port; HandleSortedSpikes later finds these ports by stream type.
            foreach (StreamSettings settings in new[] { sortedTimestampStreamSettings, sortedCutoutStreamSettings })
            {
                DataOutPort port = Ports.AddDataOutPort(this, EnPortMultiplicity.Infinite, settings);
                settings.SetOwnPort(port);
                settings.SetOriginPort(port);
            }
        }

        public SpikeSorterSettings SpikeSorterSettings
        {
            get => (SpikeSorterSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The settings of the cutout stream, or null.
        /// </summary>
        public StreamSettings GetInPortStreamSettings()
        {
            // Null when there is no input port or no stream connected to it.
            return Ports.GetDataInPorts().FirstOrDefault()?.InPortStreamSettings.FirstOrDefault();
        }

        /// <summary>
        /// Gains of the channels of the cutouts: conversion factor (pV per step, shown in µV) and
        /// offset.
        /// </summary>
        public ElectrodeGains GetChannelGains()
        {
            var gains = new ElectrodeGains();
            foreach (KeyValuePair<int, InfoSegment> channel in channelEntities)
            {
                // The key is the entity's first source channel (see
                // HandleInPortStreamSettingsChanged), so this lookup finds the channel that was
                // registered there.
                InfoChannel info = channel.Value.SourceChannels[channel.Key];
                // A missing channel gives factor 0 and offset 0; otherwise the factor is divided
                // by 1e6, so 100000 becomes 0.1.
                gains.CalibrationData[channel.Key] = new ChannelCalibrationData((info?.ConversionFactor ?? 0) / 1e6, info?.Offset ?? 0);
            }
            return gains;
        }

        /// <summary>
        /// Sample rate of the cutouts in Hz: the stream's, else from a channel's sample interval;
        /// 0 when unknown.
        /// </summary>
        public decimal GetSampleRate()
        {
            // This handler is copied from the incoming stream and is null when that stream carries
            // no sampled-data settings.
            decimal rate = sortedCutoutStreamSettings.PhysicalUnitInfoHandler?.GetSampleRate() ?? 0;
            if (rate > 0)
            {
                return rate;
            }
            // Takes the first positive sample interval in dictionary order; an interval of 50
            // gives 1000000 / 50 = 20000 Hz.
            long tick = channelEntities.Select(c => c.Value.SourceChannels[c.Key]?.Tick ?? 0).FirstOrDefault(t => t > 0);
            return tick > 0 ? 1000000m / tick : 0;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // Deserializes the first child of the settings node.
            ResultTuple result = SpikeSorterSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SpikeSorterSettings settings);
            // A failed parse leaves the current settings in place, but its result is still
            // returned.
            if (settings != null)
            {
                SpikeSorterSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                if (spikeSorterViewModel != null)
                {
                    spikeSorterViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                }
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            if (spikeSorterViewModel != null)
            {
                spikeSorterViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
            }
        }

        /// <summary>
        /// Takes the cutout entities of the incoming stream, describes the sorted streams with
        /// them and with its layout, and shows the selected array.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            // Always true, so downstream instruments hear about removals as well as changes.
            notifyOutPort = true;
            StreamSettings incoming = args.StreamSettings;
            // On removal, or with no settings, the channel map and both outputs' layout and
            // channel states are cleared; InfoStream and the other fields keep their last values.
            if (incoming == null || changedAction == EnStreamSettingsChangedAction.StreamRemoved)
            {
                channelEntities = new Dictionary<int, InfoSegment>();
                foreach (StreamSettings settings in new[] { sortedTimestampStreamSettings, sortedCutoutStreamSettings })
                {
                    settings.MeaLayout = null;
                    settings.ChannelStateMap = null;
                }
                return;
            }

            var cutouts = incoming.InfoStream as InfoStreamSegment;
            // Fresh descriptions are built each time; SourceStream is the default Guid when the
            // input does not describe segments.
            var timestampInfo = new InfoStreamTimeStamp { DataSubType = enTimeStampSubType.Spike, Stream = sortedTimestampStreamSettings.StreamID.Guid, SourceStream = cutouts?.Stream ?? default };
            var cutoutInfo = new InfoStreamSegment { DataSubType = enSegmentSubType.Spike, Stream = sortedCutoutStreamSettings.StreamID.Guid, SourceStream = cutouts?.Stream ?? default };
            var entities = new Dictionary<int, InfoSegment>();
            if (cutouts != null)
            {
                // Entities without source channels are skipped. If two entities share a first
                // channel, the map keeps the later one, but both stay in cutoutInfo.
                foreach (InfoSegment entity in cutouts.Entities.Where(e => e.SourceChannels.Count > 0))
                {
                    entities[entity.SourceChannels.Keys.First()] = entity;
                    cutoutInfo.Entities.Add(entity);
                    // The timestamp entity copies the cutout entity's ID, group, label and
                    // channels, so sorted timestamps and cutouts of a channel share one entity ID.
                    timestampInfo.Entities.Add(new InfoTimeStamp { ID = entity.ID, GroupID = entity.GroupID, Label = entity.Label, SourceChannels = entity.SourceChannels, Unit = new Unit(enUnit.AD, -6) });
                }
            }
            // The map is replaced as a whole instead of being edited in place.
            channelEntities = entities;
            sortedTimestampStreamSettings.InfoStream = timestampInfo;
            sortedCutoutStreamSettings.InfoStream = cutoutInfo;
            sortedCutoutStreamSettings.PhysicalUnitInfoHandler = (incoming as SampledDataStreamSettings)?.PhysicalUnitInfoHandler;
            foreach (StreamSettings settings in new[] { sortedTimestampStreamSettings, sortedCutoutStreamSettings })
            {
                settings.MeaLayout = incoming.MeaLayout;
                settings.CascadedMeaLayout = incoming.CascadedMeaLayout;
                settings.DisplayMeaLayout = incoming.DisplayMeaLayout;
                // Each output gets its own copy of the channel state map.
                settings.ChannelStateMap = incoming.ChannelStateMap?.Copy();
                settings.SelectedArrayIndex = incoming.SelectedArrayIndex;
                settings.DeviceID = incoming.DeviceID;
                settings.DoesNotSendProgress = incoming.DoesNotSendProgress;
                settings.StreamID.SetSourceInstrument(ID);
                SetInfoStreamLabel(settings);
            }

            MeaLayout meaLayout = incoming.MeaLayout;
            if (meaLayout != null && spikeSorterViewModel != null)
            {
                // An out-of-range selection falls back to the first array; with two arrays and
                // index 3, index 0 is shown.
                int arrayIndex = incoming.SelectedArrayIndex < meaLayout.GetNumberOfArrays() ? incoming.SelectedArrayIndex : 0;
                // The layout is set on the UI thread.
                UIAction.Invoke(() => spikeSorterViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), meaLayout.GetArrayNameFromArrayIndex(arrayIndex)));
            }
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Each run starts with no spikes and with the limits from the current settings.
            ResetSorting();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Sorts the cutouts of the running analysis; the stop packet sorts the channels that are
        /// still collecting and is passed on.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // A canceled acquisition drops every packet, including the stop packet, which is then
            // not passed on.
            if (IsDataAcquisitionCanceled)
            {
                return;
            }
            if (dataEventArgs is StopPacketEventsArgs)
            {
                // long.MaxValue makes each flushed packet end one step after its last spike.
                FinishSorting(long.MaxValue, false);
                // The stop packets go out only after the flushed spikes have been sent.
                Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtStopPacket(new StopPacketEventsArgs(sortedTimestampStreamSettings.StreamID));
                Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtStopPacket(new StopPacketEventsArgs(sortedCutoutStreamSettings.StreamID));
                return;
            }
            if (dataEventArgs is DataSweepsEventArgs cutouts)
            {
                foreach (KeyValuePair<int, List<Spike>> released in AddCutouts(cutouts))
                {
                    // Every released channel gets this packet's end time, even when its spikes
                    // came from earlier packets.
                    HandleSortedSpikes(released.Key, released.Value, cutouts.To, false);
                }
            }
        }

        /// <summary>
        /// Forgets all spikes and takes the settings of the sorting.
        /// </summary>
        protected void ResetSorting()
        {
            // Reset runs before the limits are set, so channels created later use the new limits.
            spikeSorterComputation.Reset();
            spikeSorterComputation.MaximalNumberOfUnits = SpikeSorterSettings.MaximalNumberOfUnits;
            spikeSorterComputation.MinimumNumberOfSpikes = SpikeSorterSettings.MinimumNumberOfSpikes;
        }

        /// <summary>
        /// Adds the cutouts of every channel to the sorting and gives the spikes released by it.
        /// </summary>
        protected Dictionary<int, List<Spike>> AddCutouts(DataSweepsEventArgs cutouts)
        {
            var released = new Dictionary<int, List<Spike>>();
            // Collects every hardware ID that occurs in any segment of the packet, each only once.
            foreach (int hwid in cutouts.Segments.Values.SelectMany(list => list).SelectMany(s => s.Segments.Keys).Distinct().ToList())
            {
                // A channel without an entity gets a cutout window of 0.
                channelEntities.TryGetValue(hwid, out InfoSegment entity);
                List<Spike> spikes = SpikeSorterComputation.MakeSpikes(hwid, cutouts.Segments.Values.SelectMany(list => list), entity?.PreInterval ?? 0, entity?.PostInterval ?? 0);
                // Returns nothing while a channel is collecting, all collected spikes once it is
                // sorted, and only the new spikes after that; empty results are left out.
                List<Spike> sorted = spikeSorterComputation.AddSpikes(hwid, spikes);
                if (sorted.Count > 0)
                {
                    released[hwid] = sorted;
                }
            }
            return released;
        }

        /// <summary>
        /// Sorts the channels that are still collecting and hands on their spikes.
        /// </summary>
        protected void FinishSorting(long to, bool asExplorerPacket)
        {
            // Finish sorts only channels that are unsorted and hold at least one spike; each one
            // is sent with the given end time.
            foreach (KeyValuePair<int, List<Spike>> released in spikeSorterComputation.Finish())
            {
                HandleSortedSpikes(released.Key, released.Value, to, asExplorerPacket);
            }
        }

        /// <summary>
        /// Sends sorted spikes of a channel, as timestamps and as cutouts tagged with their unit
        /// (as explorer packets while exploring), and shows them.
        /// </summary>
        protected virtual void HandleSortedSpikes(int hwid, List<Spike> spikes, long to, bool asExplorerPacket)
        {
            // Empty lists, and channels missing from channelEntities, send nothing.
            if (spikes.Count == 0 || !channelEntities.TryGetValue(hwid, out InfoSegment entity))
            {
                return;
            }
            // The packet runs from the earliest spike, so the spikes are put in time order first.
            List<Spike> ordered = spikes.OrderBy(s => s.Timestamp).ToList();
            long from = ordered[0].Timestamp;
            // With to = long.MaxValue and a last spike at 5000, the end is 5001; otherwise the
            // given end time is used.
            long end = to == long.MaxValue ? ordered[ordered.Count - 1].Timestamp + 1 : to;
            var timestamps = new SpikeTimestampsEventArgs(sortedTimestampStreamSettings.StreamID,
                new DataTimeStamp(entity.ID, from, end, false, ordered.Select(s => new TimeStamp(s.Timestamp, s.UnitID))));
            var segments = new Dictionary<int, List<DataSegment<int>>> { { hwid, MakeSegments(hwid, entity.ID, ordered) } };
            var cutouts = new DataSweepsEventArgs(sortedCutoutStreamSettings.StreamID, from, end, segments);
            DataOutPort timestampPort = Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS);
            DataOutPort cutoutPort = Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS);
            // Explorer packets are sent without progress events.
            if (asExplorerPacket)
            {
                timestampPort.SendEvtExplorerDatapacket(timestamps);
                cutoutPort.SendEvtExplorerDatapacket(cutouts);
            }
            else
            {
                timestampPort.SendEvtNewSpikeTimestamps(timestamps);
                cutoutPort.SendEvtNewDataSweeps(cutouts);
                // Progress on both streams is reported at the packet's end.
                timestampPort.SendEvtProgress(new ProgressEventArgs(end, sortedTimestampStreamSettings.StreamID));
                cutoutPort.SendEvtProgress(new ProgressEventArgs(end, sortedCutoutStreamSettings.StreamID));
            }
            ShowSortedSpikes(hwid, ordered, end);
        }

        /// <summary>
        /// The cutouts of sorted spikes, tagged with their unit.
        /// </summary>
        protected static List<DataSegment<int>> MakeSegments(int hwid, int entityID, IEnumerable<Spike> spikes)
        {
            // Each spike becomes a segment of the entity at the spike's time, holding its cutout
            // under the hardware ID and carrying its unit ID.
            return spikes.Select(s => new DataSegment<int>(entityID, s.Timestamp, false, new Dictionary<int, int[]> { { hwid, s.Cutout } }, s.UnitID)).ToList();
        }

        /// <summary>
        /// Shows the sorted spikes of a channel (up to <paramref name="to"/>, µs).
        /// </summary>
        protected virtual void ShowSortedSpikes(int hwid, List<Spike> spikes, long to)
        {
        }
    }
}
