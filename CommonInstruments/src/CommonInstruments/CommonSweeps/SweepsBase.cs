using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio;
using WelraTra.Helper;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// Base of the sweeps instruments: raw electrode data and trigger events come in; around each
    /// trigger a sweep is cut from the data (from the pre-trigger time before to the post-trigger
    /// time after it, per trigger setup), and every channel's sweep goes out on the sweep out-port
    /// and into the channel's <see cref="Averager"/>, whose average goes out on the average
    /// out-port. The cutting is done by <see cref="SweepCutter"/>. One trigger setup per trigger
    /// group (array, or headstage of a multi-linear layout); a trigger of a setup cuts the channels
    /// of its group.
    /// </summary>
    public abstract class SweepsBase : SampledDataInstrumentBase
    {
        private readonly DataInPort triggerInPort;
        private SweepCutter sweepCutter;

        protected readonly SweepsViewModel sweepsViewModel;
        protected SampledDataStreamSettings sweepStreamSettings;
        protected SampledDataStreamSettings averageStreamSettings;

        /// <summary>
        /// One averager per channel (hardware ID); null when no averages are made.
        /// </summary>
        protected Dictionary<int, Averager> averagerDictionary;

        /// <summary>
        /// Hardware ID of each sent channel to the ID of its sweep (and average) entity.
        /// </summary>
        protected Dictionary<int, int> mapChannelIdToSegmentId = new Dictionary<int, int>();

        protected SweepsBase()
        {
            Settings = new SweepsSettings();
            DataInPort dataInPort = Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Analog);
            dataInPort.EvtDataReceived += HandleDataReceived;
            triggerInPort = Ports.AddTriggerInPort(this, EnPortMultiplicity.Single, EnStreamType.Events);

            sweepStreamSettings = new SampledDataStreamSettings(EnStreamType.MC_RawData, EnStreamSpecificType.MC_RawData_Sweep, "Sweeps", false)
            {
                InfoStream = new InfoStreamSegment()
            };
            averageStreamSettings = new SampledDataStreamSettings(EnStreamType.MC_RawDataAverager, EnStreamSpecificType.MC_RawData_Average, "Averages", false)
            {
                InfoStream = new InfoStreamSegment()
            };
            AddDataOutPort(sweepStreamSettings);
            AddDataOutPort(averageStreamSettings);

            sweepsViewModel = new SweepsViewModel(SweepsSettings);
        }

        /// <summary>
        /// Raised after each sweep of a trigger.
        /// </summary>
        public event Action<SweepNotificationEventArgs> EvtSweepNotification;

        public SweepsSettings SweepsSettings
        {
            get => (SweepsSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The trigger setups; the index is the trigger index and the group ID.
        /// </summary>
        protected List<TriggerSetup> triggerSetups => SweepsSettings.TriggerSetups;

        /// <summary>
        /// The settings of the trigger stream, or null.
        /// </summary>
        public StreamSettings GetTriggerInPortStreamSettings()
        {
            return triggerInPort.InPortStreamSettings.FirstOrDefault();
        }

        /// <summary>
        /// The trigger setup of a group (the first one for a group without its own).
        /// </summary>
        protected int GetTriggerIndex(int groupID)
        {
            return groupID >= 0 && groupID < triggerSetups.Count ? groupID : 0;
        }

        protected int GetGroupID(int triggerIndex)
        {
            return triggerIndex;
        }

        /// <summary>
        /// Serial number of the headstage of a group of a multi-linear layout; empty for others.
        /// </summary>
        protected string GetSerialNumber(int groupID)
        {
            List<string> serialNumbers = GetInPortStreamSettings()?.MeaLayout?.GetSerialNumbers() ?? new List<string>();
            return groupID >= 0 && groupID < serialNumbers.Count ? serialNumbers[groupID] : string.Empty;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = SweepsSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SweepsSettings settings);
            if (settings != null)
            {
                SweepsSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                sweepsViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                UIAction.Invoke(() =>
                {
                    sweepsViewModel.SweepsDisplayViewModel.SetDisplaySettings(settings.SweepsDisplaySettings);
                    sweepsViewModel.AverageDisplayViewModel.SetDisplaySettings(settings.AverageDisplaySettings);
                });
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            sweepsViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Keeps the settings of the data stream (layout, channels, sample rate) and passes them on
        /// to the out-ports; both streams are followed for their progress.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPort = false;
            if (args.StreamSettings == null)
            {
                return;
            }
            if (args.StreamSettings.StreamID.StreamType == EnStreamType.Events)
            {
                if (changedAction == EnStreamSettingsChangedAction.StreamAdded)
                {
                    progressHandler.AddStream(GetTriggerInPortStreamSettings());
                }
                else if (changedAction == EnStreamSettingsChangedAction.StreamRemoved)
                {
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    return;
                }
                SweepsSettings.SetEventEntities(args.StreamSettings.InfoStream as InfoStreamEvent);
                return;
            }

            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.StreamRemoved:
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    foreach (DataOutPort outPort in Ports.GetDataOutPorts())
                    {
                        outPort.OutPortStreamSettings.ChannelStateMap = null;
                        outPort.OutPortStreamSettings.MeaLayout = null;
                    }
                    notifyOutPort = true;
                    break;

                case EnStreamSettingsChangedAction.DoesNotSendProgressChanged:
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;

                case EnStreamSettingsChangedAction.StreamAdded:
                case EnStreamSettingsChangedAction.SelectedArrayChanged:
                case EnStreamSettingsChangedAction.ChannelSelectionChanged:
                case EnStreamSettingsChangedAction.SettingsChanged:
                case EnStreamSettingsChangedAction.StreamChanged:
                case EnStreamSettingsChangedAction.PhysicalUnitInfoHandlerChanged:
                case EnStreamSettingsChangedAction.SampleRateChanged:
                case EnStreamSettingsChangedAction.MeaLayoutInfoChanged:
                    TakeInPortStreamSettings(args, changedAction, isFromDeserialize);
                    notifyOutPort = true;
                    break;
            }
        }

        /// <summary>
        /// Starts cutting at the input's sample rate (else the rate of its channels' sample
        /// interval), with fresh averagers, empty displays, and both streams not finished.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            double sampleRate = (double)InPortSampleRate;
            long tick = (GetInPortStreamSettings()?.InfoStream as InfoStreamAnalog)?.Entities.Select(c => c.Tick).FirstOrDefault(t => t > 0) ?? 0;
            if (sampleRate <= 0 && tick > 0)
            {
                sampleRate = 1e6 / tick;
            }
            sweepCutter = sampleRate > 0 ? new SweepCutter(sampleRate) : null;
            progressHandler.AddStream(GetInPortStreamSettings());
            progressHandler.AddStream(GetTriggerInPortStreamSettings());
            CreateAveragers();
            ResetGui();
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// A trigger event starts a sweep for every trigger setup that waits for its event entity
        /// (the event's ID); the sweep is cut once its data has come.
        /// </summary>
        protected override void DoTriggeredWork(int triggerIndex, DataEventArgs dataEventArgs)
        {
            if (IsDataAcquisitionCanceled || sweepCutter == null || !(dataEventArgs is TriggerTimestampsEventArgs trigger))
            {
                return;
            }
            for (int i = 0; i < triggerSetups.Count; i++)
            {
                TriggerConfig config = triggerSetups[i].TriggerConfig1;
                if (config.EventEntityIDStart == trigger.Event.EventID)
                {
                    HandleSweeps(sweepCutter.AddTrigger(i, trigger.Event.TimeStamp, config.PreTriggerTimeMilliSec * 1000, config.PostTriggerTimeMilliSec * 1000));
                }
            }
        }

        /// <summary>
        /// Sends the channels of a sweep that belong to the trigger's group.
        /// </summary>
        protected virtual void HandleDataPacket(int triggerIndex, RawDataPacket<int> rawDataPacket)
        {
            HandleDataPacket(triggerIndex, rawDataPacket.Data.Keys.ToList(), rawDataPacket);
        }

        /// <summary>
        /// For each of the channels of the sweep: its sweep segment (stamped with the trigger time)
        /// goes into the channel's averager, out on the ports and to the displays.
        /// </summary>
        protected void HandleDataPacket(int triggerIndex, List<int> channels, RawDataPacket<int> rawDataPacket)
        {
            foreach (int hardwareID in channels)
            {
                if (!rawDataPacket.Data.TryGetValue(hardwareID, out DataChunk<int> chunk) || !mapChannelIdToSegmentId.TryGetValue(hardwareID, out int segmentID))
                {
                    continue;
                }
                var segment = new DataSegment<int>(segmentID, chunk.TimeStamp, false, new Dictionary<int, int[]> { { hardwareID, chunk.Data } });
                DataAverage<int> average = null;
                if (averagerDictionary != null && averagerDictionary.TryGetValue(hardwareID, out Averager averager))
                {
                    average = averager.Add(segmentID, chunk.TimeStamp, chunk.Data);
                }
                SendData(rawDataPacket.To, segment);
                if (average != null)
                {
                    SendData(rawDataPacket.To, average);
                }
                PlotData(hardwareID, segment, average);
            }
        }

        /// <summary>
        /// Sends a sweep (keyed by its channel) and the progress up to <paramref name="to"/>.
        /// </summary>
        protected virtual void SendData(long to, DataSegment<int> dataSegment)
        {
            DataOutPort port = Ports.GetDataOutPort(sweepStreamSettings.StreamID.StreamType, sweepStreamSettings.StreamID.SpecificType);
            int hardwareID = dataSegment.Segments.Keys.FirstOrDefault();
            var segments = new Dictionary<int, List<DataSegment<int>>> { { hardwareID, new List<DataSegment<int>> { dataSegment } } };
            port.SendEvtNewDataSweeps(new DataSweepsEventArgs(sweepStreamSettings.StreamID, dataSegment.TimeStamp, to, segments));
            port.SendEvtProgress(new ProgressEventArgs(to, sweepStreamSettings.StreamID));
        }

        /// <summary>
        /// Sends an average and the progress up to <paramref name="to"/>.
        /// </summary>
        protected virtual void SendData(long to, DataAverage<int> dataAverage)
        {
            DataOutPort port = Ports.GetDataOutPort(averageStreamSettings.StreamID.StreamType, averageStreamSettings.StreamID.SpecificType);
            port.SendEvtNewDataAverage(new DataAverageEventArgs(averageStreamSettings.StreamID, dataAverage));
            port.SendEvtProgress(new ProgressEventArgs(to, averageStreamSettings.StreamID));
        }

        /// <summary>
        /// Shows a channel's sweep and its average (null for none) while the window is open.
        /// </summary>
        protected virtual void PlotData(int hwid, DataSegment<int> dataSegment, DataAverage<int> dataAverage)
        {
            if (!Settings.IsInstrumentWindowOpen)
            {
                return;
            }
            UIAction.BeginInvoke(() =>
            {
                sweepsViewModel.SweepsDisplayViewModel.AddSegmentData(hwid, dataSegment);
                if (dataAverage != null)
                {
                    sweepsViewModel.AverageDisplayViewModel.AddAverageData(hwid, dataAverage);
                }
            });
        }

        protected void OnEvtSweepNotification(SweepNotificationEventArgs args)
        {
            EvtSweepNotification?.Invoke(args);
        }

        /// <summary>
        /// Empties both displays and sets the sweep counters to zero.
        /// </summary>
        protected void ResetGui()
        {
            sweepsViewModel.ResetSweepCounters();
            UIAction.Invoke(() =>
            {
                foreach (var display in new[] { sweepsViewModel.SweepsDisplayViewModel, sweepsViewModel.AverageDisplayViewModel })
                {
                    display.SweepsOverviewDisplayViewModel.ClearAllData();
                    display.SweepsZoomDisplayViewModel.ClearAllData();
                }
            });
        }

        /// <summary>
        /// A fresh averager for every sent channel (none for AverageType.None).
        /// </summary>
        protected void CreateAveragers()
        {
            AverageSettings averageSettings = SweepsSettings.AverageSettings;
            averagerDictionary = averageSettings.AverageType == AverageType.None ? null
                : mapChannelIdToSegmentId.Keys.ToDictionary(id => id, id => new Averager(averageSettings.AverageType, averageSettings.NumberOfAverageWindows));
        }

        /// <summary>
        /// Whether a channel belongs to the group of a trigger setup: the same headstage on a
        /// multi-linear layout, else the same array.
        /// </summary>
        protected bool IsChannelOfTrigger(int triggerIndex, int hardwareID)
        {
            MeaLayout meaLayout = GetInPortStreamSettings()?.MeaLayout;
            if (meaLayout == null)
            {
                return true;
            }
            MultiLinearLayoutInfo multiLinear = meaLayout.MultiWellInfo?.MultiLinearLayoutInfo;
            if (multiLinear != null)
            {
                return multiLinear.GetSerialNumberForHwID(hardwareID) == GetSerialNumber(GetGroupID(triggerIndex));
            }
            return meaLayout.GetArrayFromHardwareID(hardwareID) == GetGroupID(triggerIndex);
        }

        /// <summary>
        /// Gives every group its trigger setup first: the out-port's sweep entities take its window.
        /// </summary>
        protected override void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            AddTriggerSetupsForGroups(args.StreamSettings.MeaLayout);
            PhysicalUnitInfoHandler units = (args.StreamSettings as SampledDataStreamSettings)?.PhysicalUnitInfoHandler;
            sweepStreamSettings.PhysicalUnitInfoHandler = units;
            averageStreamSettings.PhysicalUnitInfoHandler = units;
            base.CopySettingsToOutPort(args);
        }

        /// <summary>
        /// One sweep entity (IDs from 0) per selected input channel, with the channel as source and
        /// the window of its group's trigger setup (µs); the same entities for the averages.
        /// </summary>
        protected override void MakeInfoFromChannelStateMap()
        {
            var sweepInfo = new InfoStreamSegment { Stream = sweepStreamSettings.StreamID.Guid };
            var averageInfo = new InfoStreamSegment { Stream = averageStreamSettings.StreamID.Guid };
            var map = new Dictionary<int, int>();
            StreamSettings inPortSettings = GetInPortStreamSettings();
            if (inPortSettings?.InfoStream is InfoStreamAnalog channels)
            {
                sweepInfo.SourceStream = averageInfo.SourceStream = channels.Stream;
                ChannelStateMap stateMap = inPortSettings.ChannelStateMap;
                int id = 0;
                foreach (InfoChannel channel in channels.Entities.Where(c => stateMap == null
                    || (stateMap.ChannelIDs.TryGetValue(c.ID, out var state) && state == ChannelStateMap.EnChannelState.Selected)))
                {
                    TriggerConfig config = triggerSetups[GetTriggerIndex(channel.GroupID)].TriggerConfig1;
                    foreach (InfoStreamSegment info in new[] { sweepInfo, averageInfo })
                    {
                        info.Entities.Add(new InfoSegment
                        {
                            ID = id,
                            GroupID = channel.GroupID,
                            Label = channel.Label,
                            SourceChannels = new Dictionary<int, InfoChannel> { { channel.ID, channel } },
                            // The sweep window in ms, as the sweep explorer reads it.
                            PreInterval = config.PreTriggerTimeMilliSec,
                            PostInterval = config.PostTriggerTimeMilliSec
                        });
                    }
                    map[channel.ID] = id++;
                }
            }
            mapChannelIdToSegmentId = map;
            sweepStreamSettings.InfoStream = sweepInfo;
            averageStreamSettings.InfoStream = averageInfo;
            SetInfoStreamLabel(sweepStreamSettings);
            SetInfoStreamLabel(averageStreamSettings);
        }

        /// <summary>
        /// Both displays show the selected array with the window of its trigger setup, at the
        /// input's sample rate and gains.
        /// </summary>
        protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
        {
            TriggerConfig config = triggerSetups[GetTriggerIndex(SelectedArrayIndex)].TriggerConfig1;
            decimal sampleRate = InPortSampleRate;
            ElectrodeGains gains = MakeGains();
            UIAction.Invoke(() =>
            {
                foreach (var display in new[] { sweepsViewModel.SweepsDisplayViewModel, sweepsViewModel.AverageDisplayViewModel })
                {
                    if (sampleRate > 0)
                    {
                        display.ElectrodeSampleRate = sampleRate;
                    }
                    display.GainValues = gains;
                    display.SetLayout(displayLayout);
                    display.SetPreTrigger(config.PreTriggerTimeMilliSec);
                    display.SetPostTrigger(config.PostTriggerTimeMilliSec);
                }
            });
        }

        /// <summary>
        /// The window has no electrode panel.
        /// </summary>
        protected override void InitializeMultiwellLayout(MeaLayout meaLayout)
        {
        }

        private void HandleDataReceived(DataInPort inPort, DataEventArgs args)
        {
            if (!IsDataProcessingRunning || IsDataProcessingSuspended || IsDataAcquisitionCanceled || sweepCutter == null)
            {
                return;
            }
            if (args is DataPacketEventArgs packet)
            {
                HandleSweeps(sweepCutter.AddData(packet.DataPacket));
            }
        }

        private void HandleSweeps(List<SweepCutter.Sweep> sweeps)
        {
            foreach (SweepCutter.Sweep sweep in sweeps)
            {
                var chunks = sweep.Data.Data.Where(c => IsChannelOfTrigger(sweep.TriggerIndex, c.Key)).ToDictionary(c => c.Key, c => c.Value);
                if (chunks.Count == 0)
                {
                    continue;
                }
                HandleDataPacket(sweep.TriggerIndex, new RawDataPacket<int>(sweep.Data.From, sweep.Data.To, chunks));
                sweepsViewModel.IncrementSweepCounter(sweep.TriggerIndex);
                OnEvtSweepNotification(new SweepNotificationEventArgs(sweepsViewModel.GetSweepCounter(sweep.TriggerIndex), ID, sweep.TriggerIndex));
            }
        }

        /// <summary>
        /// One trigger setup per group (array, or headstage of a multi-linear layout); a new group
        /// gets a copy of the first setup.
        /// </summary>
        private void AddTriggerSetupsForGroups(MeaLayout meaLayout)
        {
            if (meaLayout == null)
            {
                return;
            }
            int groups = meaLayout.MultiWellInfo?.MultiLinearLayoutInfo != null ? meaLayout.GetSerialNumbers().Count : meaLayout.GetNumberOfArrays();
            while (triggerSetups.Count < groups)
            {
                TriggerConfig first = triggerSetups[0].TriggerConfig1;
                var setup = new TriggerSetup();
                setup.TriggerConfig1.EventEntityIDStart = first.EventEntityIDStart;
                setup.TriggerConfig1.PreTriggerTimeMilliSec = first.PreTriggerTimeMilliSec;
                setup.TriggerConfig1.PostTriggerTimeMilliSec = first.PostTriggerTimeMilliSec;
                triggerSetups.Add(setup);
            }
        }

        /// <summary>
        /// Gains of the input channels: conversion factor (pV per step, shown in µV) and offset.
        /// </summary>
        private ElectrodeGains MakeGains()
        {
            var gains = new ElectrodeGains();
            if (GetInPortStreamSettings()?.InfoStream is InfoStreamAnalog channels)
            {
                foreach (InfoChannel channel in channels.Entities)
                {
                    gains.CalibrationData[channel.ID] = new ChannelCalibrationData(channel.ConversionFactor / 1e6, channel.Offset);
                }
            }
            return gains;
        }
    }
}
