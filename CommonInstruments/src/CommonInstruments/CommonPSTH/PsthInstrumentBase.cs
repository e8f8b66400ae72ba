using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio.Parameter;
using LorreNia.BranelorPSTH;
using WelraTra.Helper;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Base of the PSTH instruments: spike timestamps come in on the data in-port and trigger
    /// events on the trigger in-port. Around every event of a trigger setup's event entity, the
    /// spikes from the pre-trigger time before to the post-trigger time after it (a trigger
    /// window) are shown as raster (PsTs) and histogram (PSTH), and <see cref="PsthAnalyzer"/>
    /// analyzes them per region of interest. One trigger setup per array (trigger group); the
    /// trigger index is the group ID.
    /// </summary>
    public abstract class PsthInstrumentBase : DataProcessingInstrumentBase
    {
        protected bool isOfflineInstrument;
        protected readonly ProgressHandler progressHandler = new ProgressHandler();
        protected readonly PsthAnalyzer psthAnalyzer = new PsthAnalyzer();
        protected readonly PsthInstrumentViewModel psthInstrumentViewModel;

        /// <summary>
        /// Hardware ID of a channel to its timestamp entity ID, and back.
        /// </summary>
        protected Dictionary<int, int> mapChannelIdToTsId = new Dictionary<int, int>();
        protected Dictionary<int, int> mapTsIdToChannelId = new Dictionary<int, int>();

        /// <summary>
        /// The trigger setups by trigger index.
        /// </summary>
        protected List<TriggerSetup> triggerSetups = new List<TriggerSetup>();

        /// <summary>
        /// The spikes (absolute times, by timestamp entity) of the trigger window cut last, by
        /// trigger index.
        /// </summary>
        protected readonly Dictionary<int, Dictionary<int, TimeStamp[]>> spikeTs = new Dictionary<int, Dictionary<int, TimeStamp[]>>();

        private readonly Dictionary<int, long> eventOfTrigger = new Dictionary<int, long>();
        private readonly Dictionary<int, PsthTriggerWindows> triggerWindows = new Dictionary<int, PsthTriggerWindows>();
        private readonly DataInPort spikeInPort;
        private readonly DataInPort triggerInPort;
        private int selectedArrayIndex;

        protected PsthInstrumentBase()
        {
            Settings = new PsthInstrumentSettings();
            spikeInPort = Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Timestamp);
            spikeInPort.EvtDataReceived += HandleSpikesReceived;
            spikeInPort.EvtProgress += HandleSpikesProgress;
            triggerInPort = Ports.AddTriggerInPort(this, EnPortMultiplicity.Single, EnStreamType.Events);
            UpdateTriggerSetups(null);
            psthInstrumentViewModel = new PsthInstrumentViewModel(this);
        }

        public PsthInstrumentSettings PsthSettings
        {
            get => (PsthInstrumentSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// Raised with the count of a trigger's analyzed events.
        /// </summary>
        public event Action<PsthNotificationEventArgs> EvtPsthNotification;

        /// <summary>
        /// The timeline values of every PSTH parameter of an electrode.
        /// </summary>
        public abstract (List<double>, List<(ValueTuple<EnPsthAnalyzerParameter, ParameterDescription>, List<double>)>) CreateParameterDataForElectrode(MeaElectrode electrode);

        /// <summary>
        /// The regions of interest of the channels of an array.
        /// </summary>
        protected abstract Dictionary<int, List<Roi>> GetRois(int arrayIndex);

        public StreamSettings GetInPortStreamSettings()
        {
            return spikeInPort.InPortStreamSettings.FirstOrDefault();
        }

        public StreamSettings GetTriggerInPortStreamSettings()
        {
            return triggerInPort.InPortStreamSettings.FirstOrDefault();
        }

        /// <summary>
        /// The number of trigger setups: those saved in the settings, or those in use (one per
        /// trigger group).
        /// </summary>
        protected int GetNumberOfIndependentTriggers(bool fromSettings)
        {
            return fromSettings ? PsthSettings.TriggerSetupDictionary.Count : triggerSetups.Count;
        }

        /// <summary>
        /// The trigger of a group (the first one for a group without its own).
        /// </summary>
        protected int GetTriggerIndex(int groupID)
        {
            return groupID >= 0 && groupID < triggerSetups.Count ? groupID : 0;
        }

        protected int GetGroupID(int triggerIndex)
        {
            return triggerIndex;
        }

        protected void OnEvtPsthNotification(PsthNotificationEventArgs args)
        {
            EvtPsthNotification?.Invoke(args);
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = PsthInstrumentSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out PsthInstrumentSettings settings);
            if (result.IsOK() && settings != null)
            {
                PsthSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                psthInstrumentViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                UpdateTriggerSetups(GetInPortStreamSettings()?.MeaLayout);
                psthAnalyzer.SetSettings(settings.PsthAnalyzerSettings);
                UIAction.Invoke(() =>
                {
                    psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.SetDisplaySettings(settings.PsthAnalyzerSettings.PsthAnalyzerDisplaySettings);
                    psthInstrumentViewModel.ApplyTriggerTimesToDisplays();
                });
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            psthInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// The trigger stream gives the event entities to choose from; the spike stream the
        /// channels, the layout of the displays and the trigger groups.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPort = false;
            if (args.StreamSettings == null)
            {
                return;
            }
            bool isTriggerStream = args.StreamSettings.StreamID.StreamType == EnStreamType.Events;
            if (changedAction == EnStreamSettingsChangedAction.StreamRemoved)
            {
                progressHandler.RemoveStream(args.StreamSettings.StreamID);
                if (!isTriggerStream)
                {
                    mapChannelIdToTsId = new Dictionary<int, int>();
                    mapTsIdToChannelId = new Dictionary<int, int>();
                }
                return;
            }
            if (changedAction == EnStreamSettingsChangedAction.StreamAdded)
            {
                progressHandler.AddStream(args.StreamSettings);
            }
            if (isTriggerStream)
            {
                SetEventEntities(args.StreamSettings.InfoStream as InfoStreamEvent);
                return;
            }

            var channelToTs = new Dictionary<int, int>();
            if (args.StreamSettings.InfoStream is InfoStreamTimeStamp timestamps)
            {
                foreach (InfoTimeStamp entity in timestamps.Entities.Where(e => e.SourceChannels.Count > 0))
                {
                    channelToTs[entity.SourceChannels.Keys.First()] = entity.ID;
                }
            }
            mapChannelIdToTsId = channelToTs;
            mapTsIdToChannelId = channelToTs.ToDictionary(p => p.Value, p => p.Key);

            MeaLayout meaLayout = args.StreamSettings.MeaLayout;
            UpdateTriggerSetups(meaLayout);
            if (meaLayout != null)
            {
                selectedArrayIndex = args.StreamSettings.SelectedArrayIndex < meaLayout.GetNumberOfArrays() ? args.StreamSettings.SelectedArrayIndex : 0;
                int arrayIndex = selectedArrayIndex;
                Dictionary<int, List<Roi>> rois = GetRois(arrayIndex);
                UIAction.Invoke(() => SetDisplayLayout(meaLayout, arrayIndex, rois));
            }
        }

        /// <summary>
        /// Starts the analysis of the dispatched data with empty trigger windows and counters; an
        /// online instrument also empties its displays (an offline one keeps what the explorer
        /// showed).
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            triggerWindows.Clear();
            spikeTs.Clear();
            eventOfTrigger.Clear();
            psthAnalyzer.SetSettings(PsthSettings.PsthAnalyzerSettings);
            if (!isOfflineInstrument)
            {
                psthInstrumentViewModel.ResetTriggerCounters();
                UIAction.Invoke(() =>
                {
                    psthInstrumentViewModel.PsTsDisplayViewModel.ClearData();
                    psthInstrumentViewModel.PsthDisplayViewModel.ClearAllData();
                    psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.ClearAllData();
                });
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// The stop packet of the spike stream marks it finished (the spikes themselves are taken
        /// by HandleSpikesReceived, so that a derived instrument's own DoContinuousWork, like the
        /// offline PSTH's, does not keep them from the trigger windows).
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (dataEventArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(dataEventArgs.StreamID);
            }
        }

        /// <summary>
        /// Spikes go into the trigger windows of every trigger. The stop packet shows the rest.
        /// </summary>
        private void HandleSpikesReceived(DataInPort inPort, DataEventArgs dataEventArgs)
        {
            if (!IsDataProcessingRunning || IsDataProcessingSuspended || IsDataAcquisitionCanceled)
            {
                return;
            }
            if (dataEventArgs is StopPacketEventsArgs)
            {
                ProcessTriggerWindows(true);
                return;
            }
            if (dataEventArgs is SpikeTimestampsEventArgs spikes)
            {
                for (int i = 0; i < triggerSetups.Count; i++)
                {
                    GetTriggerWindows(i).AddSpikes(spikes.Timestamp.ID, spikes.Timestamp.TimeStamps);
                }
            }
        }

        /// <summary>
        /// The spike stream's progress comes after the spikes of all its entities up to that time:
        /// each window that ends there is shown.
        /// </summary>
        private void HandleSpikesProgress(DataInPort inPort, ProgressEventArgs progress)
        {
            if (!IsDataProcessingRunning || IsDataProcessingSuspended || IsDataAcquisitionCanceled)
            {
                return;
            }
            for (int i = 0; i < triggerSetups.Count; i++)
            {
                GetTriggerWindows(i).SetSpikesReachedTo(progress.TimeStamp);
            }
            ProcessTriggerWindows(false);
        }

        /// <summary>
        /// A trigger event opens a trigger window for every setup that waits for its event entity.
        /// </summary>
        protected override void DoTriggeredWork(int triggerIndex, DataEventArgs data)
        {
            if (IsDataAcquisitionCanceled)
            {
                return;
            }
            if (data is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(data.StreamID);
                return;
            }
            if (data is TriggerTimestampsEventArgs trigger)
            {
                for (int i = 0; i < triggerSetups.Count; i++)
                {
                    if (triggerSetups[i].TriggerConfig1.EventEntityIDStart == trigger.Event.EventID)
                    {
                        GetTriggerWindows(i).AddEvent(trigger.Event.TimeStamp);
                    }
                }
                ProcessTriggerWindows(false);
            }
        }

        /// <summary>
        /// Shows the trigger window in spikeTs of a trigger, for all its channels.
        /// </summary>
        protected virtual void PlotTimestamps(int triggerIndex)
        {
            List<int> hardwareIds = spikeTs[triggerIndex].Keys.Where(mapTsIdToChannelId.ContainsKey).Select(id => mapTsIdToChannelId[id]).ToList();
            PlotTimestamps(triggerIndex, hardwareIds, GetGroupID(triggerIndex));
        }

        /// <summary>
        /// Shows the spikes of the trigger window in spikeTs of a trigger for the given channels
        /// (raster with absolute times, histogram relative to the event), analyzes them with the
        /// ROIs of the group's array, counts the event and tells it.
        /// </summary>
        protected void PlotTimestamps(int triggerIndex, List<int> hardwareIds, int groupId)
        {
            if (!spikeTs.TryGetValue(triggerIndex, out Dictionary<int, TimeStamp[]> window) || !eventOfTrigger.TryGetValue(triggerIndex, out long eventTimestamp))
            {
                return;
            }
            TriggerConfig config = triggerSetups[GetTriggerIndex(groupId)].TriggerConfig1;
            var absolute = window.Where(p => mapTsIdToChannelId.TryGetValue(p.Key, out int hardwareId) && hardwareIds.Contains(hardwareId))
                .ToDictionary(p => p.Key, p => p.Value);
            var relative = absolute.ToDictionary(p => p.Key, p => p.Value.Select(t => new TimeStamp(t.Timestamp - eventTimestamp, t.Tag)).ToArray());
            MeaLayout meaLayout = GetInPortStreamSettings()?.MeaLayout;
            string meaID = meaLayout != null && groupId < meaLayout.GetNumberOfArrays() ? meaLayout.GetArrayNameFromArrayIndex(groupId) : null;
            psthAnalyzer.AnalyzeSpikes(meaID, eventTimestamp, relative, mapChannelIdToTsId, out Dictionary<int, PsthAnalyzerData> parameterResult);
            int count = psthInstrumentViewModel.IncrementTriggerCounter(triggerIndex);
            var map = new Dictionary<int, int>(mapChannelIdToTsId);
            UIAction.BeginInvoke(() =>
            {
                if (relative.Values.Any(x => x.Any()))
                {
                    psthInstrumentViewModel.PsTsDisplayViewModel.AddSpikeData(eventTimestamp - config.PreTriggerTimeMilliSec * 1000, absolute, map);
                    psthInstrumentViewModel.PsthDisplayViewModel.AddSpikeTsPerEvent(eventTimestamp, relative, map);
                }
                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.MaxTimestamp = eventTimestamp;
                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.AddParameterData(parameterResult);
            });
            OnEvtPsthNotification(new PsthNotificationEventArgs(count, ID, triggerIndex));
        }

        private PsthTriggerWindows GetTriggerWindows(int triggerIndex)
        {
            if (!triggerWindows.TryGetValue(triggerIndex, out PsthTriggerWindows windows))
            {
                TriggerConfig config = triggerSetups[triggerIndex].TriggerConfig1;
                windows = new PsthTriggerWindows(config.PreTriggerTimeMilliSec * 1000, config.PostTriggerTimeMilliSec * 1000);
                triggerWindows.Add(triggerIndex, windows);
            }
            return windows;
        }

        private void ProcessTriggerWindows(bool all)
        {
            foreach (var pair in triggerWindows.ToList())
            {
                foreach (var window in pair.Value.TakeCompleteWindows(all))
                {
                    spikeTs[pair.Key] = window.Value;
                    eventOfTrigger[pair.Key] = window.Key;
                    PlotTimestamps(pair.Key);
                }
            }
        }

        /// <summary>
        /// One trigger setup per array of the layout (by array name, made from the first setup
        /// where an array has none); one for a single array or no layout.
        /// </summary>
        private void UpdateTriggerSetups(MeaLayout meaLayout)
        {
            Dictionary<string, TriggerSetup> setups = PsthSettings.TriggerSetupDictionary;
            if (setups.Count == 0)
            {
                setups.Add("DummySerial", new TriggerSetup());
            }
            TriggerConfig first = setups.Values.First().TriggerConfig1;
            int arrays = meaLayout?.GetNumberOfArrays() ?? 1;
            if (arrays <= 1)
            {
                triggerSetups = new List<TriggerSetup> { setups.Values.First() };
                return;
            }
            triggerSetups = Enumerable.Range(0, arrays).Select(i =>
            {
                string name = meaLayout.GetArrayNameFromArrayIndex(i);
                if (!setups.TryGetValue(name, out TriggerSetup setup))
                {
                    setup = new TriggerSetup
                    {
                        TriggerConfig1 = new TriggerConfig { EventEntityIDStart = first.EventEntityIDStart, PreTriggerTimeMilliSec = first.PreTriggerTimeMilliSec, PostTriggerTimeMilliSec = first.PostTriggerTimeMilliSec }
                    };
                    setups[name] = setup;
                }
                return setup;
            }).ToList();
        }

        /// <summary>
        /// Offers the event entities of the trigger stream; a trigger waiting for an entity the
        /// stream does not have takes the first one.
        /// </summary>
        private void SetEventEntities(InfoStreamEvent events)
        {
            var entities = events?.Entities.Select(e => new KeyValuePair<int, string>(e.ID, string.IsNullOrEmpty(e.Label) ? e.ID.ToString() : e.Label)).ToList()
                ?? new List<KeyValuePair<int, string>>();
            UIAction.Invoke(() =>
            {
                psthInstrumentViewModel.EventEntities = entities;
                if (entities.Count > 0 && entities.All(e => e.Key != psthInstrumentViewModel.SelectedEventEntityID))
                {
                    psthInstrumentViewModel.SelectedEventEntityID = entities[0].Key;
                }
            });
        }

        private void SetDisplayLayout(MeaLayout meaLayout, int arrayIndex, Dictionary<int, List<Roi>> rois)
        {
            DisplayElectrodeArrayLayout displayLayout = meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
            TriggerConfig config = triggerSetups[GetTriggerIndex(arrayIndex)].TriggerConfig1;
            psthInstrumentViewModel.PsTsDisplayViewModel.SetLayout(displayLayout, arrayIndex, (int)-config.PreTriggerTimeMilliSec,
                (int)(config.PreTriggerTimeMilliSec + config.PostTriggerTimeMilliSec), new AlvaLio.VoltageResolutionInterval());
            psthInstrumentViewModel.PsthDisplayViewModel.SetLayout(arrayIndex, displayLayout, rois ?? new Dictionary<int, List<Roi>>());
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.SetLayout(true, arrayIndex, meaLayout);
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.SetDisplaySettings(PsthSettings.PsthAnalyzerSettings.PsthAnalyzerDisplaySettings);
            psthInstrumentViewModel.ApplyTriggerTimesToDisplays();
        }
    }
}
