/*
 * Builds peri-stimulus time histograms offline from recorded spike and event streams.
 * HandleExplorerStarted clears the displays and buffers, and HandleExplorerDataPacket collects
 * spike timestamp arrays by ID and keeps the most recent event packet. HandleExplorerFinished then
 * cuts the buffered spikes into windows around each start event of one trigger setup and feeds the
 * raster, histogram and analyzer displays. When input stream settings change, the ROI dictionary
 * is rebuilt from the MEA layout, and existing ROIs are kept if the new hardware IDs are only a
 * constant shift of the old ones. CreateParameterDataForElectrode reads the analyzer's plotted
 * series back out as one list per parameter.
 */
using CommonInstruments.CommonPSTH;
using CommonInstruments.CommonSweepAnalyzer;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using AlvaLio.PsthDisplay;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Core.Ports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MellaNo.DalvoLix
{
    [BranelorExtensionMetadataAttribute(
        UniqueName = "OfflinePSTH",
        Description = "Draw a PSTH display",
        DisplayName = "PSTH",
        DeviceCategory = "None",
        PaletteCategory = "Neuro",
        Guid = "DC5F4C1B-E179-41DC-8430-FF7E0A572B96",
        OperationMode = "Analyzer",
        VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public", StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "MellaNo",
        Author = "Example Devices Ltd",
        Copyright = "(c) 2023 Example Devices Ltd. All rights reserved.",
        Url = "http://www.devices.example",
        IconImagePath = "Resources/BranelorPsthIcon.png")]

    internal class OfflinePsth : PsthInstrumentBase
    {
        /// <summary>
        /// Spike timestamp arrays keyed by timestamp entity ID, filled during a read and reset to
        /// null at its start; null at the end means no spike packet arrived.
        /// </summary>
        Dictionary<int, TimeStamp[]> dictionarySpikeTimestamps;
        /// <summary>
        /// Event packet received during the read; each new one replaces the previous, so
        /// HandleExplorerFinished only sees the latest.
        /// </summary>
        DictionaryEventTimestampsEventArgs dictionaryEvents;

        /// <summary>
        /// Marks the instance as offline and switches analyzer tracking off; DoStartDataProcessing
        /// switches tracking back on.
        /// </summary>
        public OfflinePsth()
        {
            isOfflineInstrument = true; // this must be done in the constructor!
            // Tracking is not allowd, because data analysis takes too long.
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.EnableTracking = false;
        }

        /// <summary>
        /// Ignores arrayIndex and returns the ROIs of the first RoiDictionary entry; First() throws
        /// if the dictionary is empty, so CreatePsthSettings must have filled it beforehand.
        /// </summary>
        protected override Dictionary<int, List<Roi>> GetRois(int arrayIndex)
        {
            // In offline mode we do not need rois per trigger group, because this function is just used when selecting the
            // layout and the ROIs are initialized here. When grouping has taken place, only the first trigger group gets into
            // this function, so it seems that there is nothing special, but in fact the grouping is based on the initial
            // definition of the first trigger group, independant of the actual number of trigger groups. However, this function
            // can not be used to ask for the number of ROIs per trigger group, because during the grouping the actual number
            // per trigger group is set in the syncroniser object and used.
            return PsthSettings.PsthAnalyzerSettings.RoiDictionary.First().Value.RoisPerChannel;
        }

        protected override FrameworkElement LoadUI()
        {
            // The root view binds to the whole instrument view model, while each sub-display below
            // is bound to its own part of it.
            var ui = new OfflinePsthUI { DataContext = psthInstrumentViewModel };
            ui.PsTsDisplay.DataContext = psthInstrumentViewModel.PsTsDisplayViewModel;
            ui.PsthDisplay.DataContext = psthInstrumentViewModel.PsthDisplayViewModel;
            ui.PsthAnalyzerDisplay.DataContext = psthInstrumentViewModel.PsthAnalyzerDisplayViewModel;
            return ui;
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Offset and Range are divided by 1,000,000, the inverse of the ms × 1000 scaling used
            // for trigger windows, so the axis is set in seconds; Offset 2,000,000 and Range
            // 500,000 give 2.0 to 2.5.
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1000000.0, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1000000.0);
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            // Init spike and event containers and clear displays when reading starts.
            dictionarySpikeTimestamps = null;
            // Both buffers must be cleared here so that HandleExplorerFinished only works on
            // packets from the current read.
            dictionaryEvents = null;
            psthInstrumentViewModel.PsTsDisplayViewModel.ClearData();
            psthInstrumentViewModel.PsthDisplayViewModel.ClearAllData();
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.ClearAllData();
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.PsthAnalyzerZoomDisplayViewModel.AllowXAxisManipulations = true;
            // Counters are reset and notifications are sent only when both the data and trigger
            // inputs are configured; one notification goes out for each independent trigger index.
            if (GetInPortStreamSettings() != null && GetTriggerInPortStreamSettings() != null)
            {
                psthInstrumentViewModel.IsEnabled = false;
                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.EnableTracking = false;
                psthInstrumentViewModel.ResetTriggerCounters();
                // We use the number of trigger groups here and not the original trigger times from the setup.
                for (int triggerTs = 0; triggerTs < GetNumberOfIndependentTriggers(false); triggerTs++)
                    OnEvtPsthNotification(new PsthNotificationEventArgs(0, ID, triggerTs));
            }
            // Set PSTH analyzer settings in the PSTH analyzer together with all electrodes in the first array.
            psthAnalyzer.SetSettings(PsthSettings.PsthAnalyzerSettings);
        }

        /// <summary>
        /// Runs only after every packet has been buffered, because each event window needs the
        /// spikes from all IDs; nothing is analyzed unless both spike and event data arrived.
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            // After all spikes were read in the HandleExplorerDataPacket below we now send the spike and event data one
            // trigger at a time.
            if (dictionarySpikeTimestamps != null)
            {
                if (dictionaryEvents != null)
                {
                    List<int> spikeTsMainIds = dictionarySpikeTimestamps.Keys.ToList();
                    // infoTimeStamps must be accessed in here, because reading info is not done parallel
                    // to reading other streams.
                    if (spikeTsMainIds.Any())
                    {
                        var infoTimeStamps = GetInPortStreamSettings().InfoStream.Entities;
                        // Group IDs are looked up in the info stream for each buffered spike ID;
                        // only the first distinct group selects the trigger setup, yet spikes of
                        // every buffered ID are windowed against that setup's events.
                        List<int> trigGroupIds = spikeTsMainIds.Select(i => infoTimeStamps.GetItem(i).GroupID).Distinct().ToList();
                        int iTrig = GetTriggerIndex(trigGroupIds.First());
                        TriggerSetup setup = triggerSetups[iTrig];
                        // If the setup's start event entity is absent, TryGetValue leaves the list
                        // null and no windows are built.
                        dictionaryEvents.Events.TryGetValue(setup.TriggerConfig1.EventEntityIDStart, out var eventTimestampsList);
                        if (eventTimestampsList != null)
                        {
                            foreach (DataEvent<int> eventTimestamps in eventTimestampsList)
                            {
                                long eventTimeStamp = eventTimestamps.TimeStamp;
                                // Window bounds are in timestamp units (ms × 1000); an event at
                                // 5,000,000 with 100 ms pre and 400 ms post gives from 4,900,000
                                // and to 5,400,000.
                                long from = eventTimeStamp - setup.TriggerConfig1.PreTriggerTimeMilliSec * 1000;
                                long to = eventTimeStamp + setup.TriggerConfig1.PostTriggerTimeMilliSec * 1000;
                                var filteredSpikeTss = new Dictionary<int, TimeStamp[]>();
                                var filteredSpikeTssForAnalysis = new Dictionary<int, TimeStamp[]>();
                                foreach (var kvp in dictionarySpikeTimestamps)
                                {
                                    // The window is half-open: a spike exactly at 'to' is excluded
                                    // and one at 'from' is included.
                                    TimeStamp[] filteredTss = kvp.Value.Where(x => x.Timestamp >= from && x.Timestamp < to).ToArray();
                                    // Keeps absolute timestamps for the raster display, which is
                                    // positioned by 'from'.
                                    filteredSpikeTss.Add(kvp.Key, filteredTss.Select(x => new TimeStamp(x.Timestamp, x.Tag)).ToArray());
                                    // Shifts timestamps relative to the event for the histogram
                                    // and analysis; a spike at 5,020,000 becomes 20,000.
                                    filteredSpikeTssForAnalysis.Add(kvp.Key, filteredTss.Select(x => new TimeStamp(x.Timestamp - eventTimeStamp, x.Tag)).ToArray());
                                }
                                // Displays get data only when some channel has a spike in the
                                // window, but the trigger counter and the analyzer still run for
                                // empty events, so they count as trials.
                                if (filteredSpikeTssForAnalysis.Values.Any(x => x.Any()))
                                {
                                    psthInstrumentViewModel.PsTsDisplayViewModel.AddSpikeData(from, filteredSpikeTss, mapChannelIdToTsId);
                                    psthInstrumentViewModel.PsthDisplayViewModel.AddSpikeTsPerEvent(eventTimeStamp, filteredSpikeTssForAnalysis, mapChannelIdToTsId);
                                }
                                psthInstrumentViewModel.IncrementTriggerCounter(iTrig);
                                // The analyzer is keyed by the single RoiDictionary key, which is
                                // the MEA ID set in CreatePsthSettings.
                                psthAnalyzer.AnalyzeSpikes(PsthSettings.PsthAnalyzerSettings.RoiDictionary.Keys.First(), eventTimeStamp, filteredSpikeTssForAnalysis, mapChannelIdToTsId,
                                    out var parameterResult);
                                psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.AddParameterData(parameterResult);
                            }
                        }
                    }
                }
            }
            // Re-enabled even when nothing was analyzed, undoing the disable done in
            // HandleExplorerStarted.
            psthInstrumentViewModel.IsEnabled = true;
            // after all data are read and analyzed, enable zoom again
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.PsthAnalyzerZoomDisplayViewModel.AllowXAxisManipulations = true;

        }

        protected override void HandleExplorerDataPacket(DataEventArgs args)
        {
            // Spike packets are added with Dictionary.Add, so a second packet with an ID already
            // buffered throws instead of being merged.
            SpikeTimestampsEventArgs spikeArgs = args as SpikeTimestampsEventArgs;
            if (spikeArgs != null)
            {
                if (dictionarySpikeTimestamps == null)
                    dictionarySpikeTimestamps = new Dictionary<int, TimeStamp[]>();
                dictionarySpikeTimestamps.Add(spikeArgs.Timestamp.ID, spikeArgs.Timestamp.TimeStamps);
                return;
            }
            // Any packet that is neither spikes nor events is ignored.
            DictionaryEventTimestampsEventArgs eventsArgs = args as DictionaryEventTimestampsEventArgs;
            if (eventsArgs != null)
                dictionaryEvents = eventsArgs;
        }

        /// <summary>
        /// Read ParameterData from display viewmodel (for each selected electrode) and collect these in one result list.
        /// This function is used by the MeaViewBrowser instrument, which provides just an electrode.
        /// </summary>
        public override (List<double>, List<(ValueTuple<EnPsthAnalyzerParameter, ParameterDescription>, List<double>)>) CreateParameterDataForElectrode(MeaElectrode electrode)
        {
            // Fills one time value per plotted point and one row of parameter values per point,
            // then turns these rows into one list per parameter.
            List<double> timeValues = new List<double>();
            List<List<double>> parameterValues = new List<List<double>>();
            List<(EnPsthAnalyzerParameter, ParameterDescription)> parameterDescription = new List<(EnPsthAnalyzerParameter, ParameterDescription)>();
            // Distinct drops enum names that share a numeric value, so each series index is read
            // once.
            Array values = Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().Distinct().ToArray();
            for (int idx = 0; idx < values.Length; idx++)
            {
                EnPsthAnalyzerParameter parameter = (EnPsthAnalyzerParameter)values.GetValue(idx);
                ParameterDescription paraDesc = parameter.GetDescription();
                parameterDescription.Add((parameter, paraDesc));
            }
            // The trace view model is found by hardware ID; if none exists, the method returns
            // (null, null).
            var viewModel = psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.PsthAnalyzerOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);
            if (viewModel != null)
            {
                // Series 1 supplies the time axis and the point count; every other series is read
                // at the same indices, so each must hold at least as many points.
                for (int idx = 0; idx < viewModel.RenderableSeriesViewModels[1].DataSeries.Count; idx++)
                {
                    timeValues.Add((double)viewModel.RenderableSeriesViewModels[1].DataSeries.XValues[idx]);
                    List<double> parameters = new List<double>();
                    for (int pidx = 0; pidx < values.Length; pidx++)
                    {
                        // A parameter's series is taken at the index equal to its enum value; a
                        // parameter with value 3 reads RenderableSeriesViewModels[3].
                        parameters.Add((double)viewModel.RenderableSeriesViewModels[(int)values.GetValue(pidx)].DataSeries.YValues[idx]);
                    }
                    parameterValues.Add(parameters);
                }
                var sourceData = new List<(ValueTuple<EnPsthAnalyzerParameter, ParameterDescription>, List<double>)>();
                // Transposes the rows into per-parameter columns; 2 points × 3 parameters give 3
                // lists of 2 values, each paired with its description.
                foreach (var item in parameterDescription.WithIndex())
                {
                    var valuesForDescription = new List<double>();
                    foreach (var parameterValue in parameterValues)
                    {
                        valuesForDescription.Add(parameterValue[item.Index]);
                    }
                    sourceData.Add((item.Value, valuesForDescription));
                }
                return (timeValues, sourceData);
            }
            return (null, null);
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // In continuous mode, only stop packets are handled, marking that stream finished for
            // progress tracking.
            if (dataEventArgs is StopPacketEventsArgs)
                progressHandler.SetStreamFinished(dataEventArgs.StreamID);
        }

        protected override void DoTriggeredWork(int triggerIndex, DataEventArgs data)
        {
            // Stop packets only end the stream's progress; all other triggered data goes to the
            // base handling.
            if (data is StopPacketEventsArgs)
                progressHandler.SetStreamFinished(data.StreamID);
            else
                base.DoTriggeredWork(triggerIndex, data);
        }

        #region Timestamps functions

        public override void HandleInPortStreamSettingsChanged(
            StreamSettingsChangedEventArgs args,
            EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only layout-related actions rebuild the PSTH settings; the other listed actions
            // change nothing here, and the base handler runs in every case.
            switch (changedAction)
            {
                //Create PSTH for all electrodes and not just for trigger electrodes
                case EnStreamSettingsChangedAction.AllStreamSettingsChanged:
                case EnStreamSettingsChangedAction.InPortStreamSettingsCreated:
                case EnStreamSettingsChangedAction.InPortStreamSettingsAppended:
                case EnStreamSettingsChangedAction.SelectedArrayIndexChanged:
                    CreatePsthSettings(args.StreamSettings.MeaLayout, args.StreamSettings.SelectedArrayIndex);
                    break;
                case EnStreamSettingsChangedAction.InPortStreamSettingsReset:
                    break;
                case EnStreamSettingsChangedAction.NotchFilterChanged:
                    break;
                case EnStreamSettingsChangedAction.HighPassFilterChanged:
                    break;
                case EnStreamSettingsChangedAction.LowPassFilterChanged:
                    break;
                case EnStreamSettingsChangedAction.PreTriggerTimesChanged:
                    break;
                case EnStreamSettingsChangedAction.PostTriggerTimesChanged:
                    break;
                case EnStreamSettingsChangedAction.MovingAverageDownsamplingChanged:
                    break;
            }
            base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
        }

        private void CreatePsthSettings(MeaLayout meaLayout, int arrayIndex)
        {
            // The type test also rejects a null layout, leaving the settings unchanged.
            if (meaLayout is MeaLayout)
            {
                List<int> hardwareIDs;
                string meaID;
                // A multilinear layout takes the well's IDs only when the array name is a valid
                // ME2100 headstage serial; otherwise an empty ID list is used.
                if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo is MultiLinearLayoutInfo)
                {
                    // GUI is set to "show all channels" with multilinear layout, so we take all electrode hardware IDs from the well
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex)))
                    {
                        meaID = meaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                        hardwareIDs = meaLayout.GetHardwareIDsForArray(arrayIndex);
                    }
                    else
                    {
                        meaID = "DummySerial"; // no real 2100 serial but any string
                        hardwareIDs = new List<int>();// Handle that there are no selected electrodes by sending an empty list --> no electrode is shown
                    }
                } // Multiwell layout
                else if (meaLayout.GetNumberOfArrays() > 1)
                {
                    meaID = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                    hardwareIDs = meaLayout.GetHardwareIDsForArray(arrayIndex);
                }
                else
                {
                    // Normal layout, look for selected electrodes through headstage.
                    meaID = meaLayout.MeaID;
                    // With a single array, every available electrode hardware ID gets ROIs.
                    hardwareIDs = meaLayout.GetAvailableElectrodeHardwareIDs();
                }

                // New RoiDictionary needed when amplifier type or number of MEA layout arrays changes
                if (PsthSettings.PsthAnalyzerSettings.RoiDictionary.Any())
                {
                    var currentKvp = PsthSettings.PsthAnalyzerSettings.RoiDictionary.First();
                    var currentRoiHardwareIds = currentKvp.Value.RoisPerChannel.Keys.ToList();
                    // Existing ROIs are reused only if the counts match and, after sorting, each
                    // new ID differs from its old counterpart by the same offset; old 1,2,5 and
                    // new 11,12,15 share offset 10 and keep their ROIs, while new 11,13,15 get
                    // fresh ones.
                    if (hardwareIDs.Count == currentRoiHardwareIds.Count)
                    {
                        // Sorting pairs the smallest new ID with the smallest old one, so the
                        // offset check compares positions in order.
                        hardwareIDs.Sort();
                        currentRoiHardwareIds.Sort();
                        bool applyCurrentRois = true;
                        // When both lists are empty, the offset is 0 and the loop is skipped, so
                        // an empty ROI map is carried over.
                        int hardwareIdDiff = hardwareIDs.Any() ? hardwareIDs.First() - currentRoiHardwareIds.First() : 0;
                        for (int idx = 0; idx < hardwareIDs.Count; idx++)
                        {
                            if (hardwareIDs[idx] - currentRoiHardwareIds[idx] != hardwareIdDiff)
                            {
                                applyCurrentRois = false;
                                break;
                            }
                        }
                        if (applyCurrentRois)
                        {
                            var roisPerHardwareId = new Dictionary<int, List<Roi>>();
                            foreach (var hardwareId in currentRoiHardwareIds)
                                roisPerHardwareId.Add(hardwareId + hardwareIdDiff, currentKvp.Value.RoisPerChannel[hardwareId]);
                            // Whichever branch runs, the dictionary ends with one entry keyed by
                            // the MEA ID, which GetRois and the analyzer reach through First().
                            PsthSettings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>() { { meaID, new RoiMap() { RoisPerChannel = roisPerHardwareId } } };
                        }
                        else
                            PsthSettings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>() { { meaID, new RoiMap() { RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, hardwareIDs) } } };
                    }
                    else
                        PsthSettings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>() { { meaID, new RoiMap() { RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, hardwareIDs) } } };
                }
                else
                    PsthSettings.PsthAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>() { { meaID, new RoiMap() { RoisPerChannel = Roi.MakeRois(PsthSettings.PsthAnalyzerSettings.NumberOfRois, hardwareIDs) } } };

                // Both flags are derived again from the layout on every rebuild, so a layout
                // change resets them.
                PsthSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo is MultiLinearLayoutInfo;
                PsthSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
            }
        }

        protected override void PlotTimestamps(int triggerIndex)
        {
            // Plots only when the first group ID among this trigger's spike IDs matches the
            // trigger's group; timestamp IDs are converted to hardware IDs, and an ID missing from
            // mapTsIdToChannelId throws.
            List<int> spikeTsIds = spikeTs[triggerIndex].Keys.ToList();
            if (spikeTsIds.Any())
            {
                var infoTimeStamps = GetInPortStreamSettings().InfoStream.Entities;
                List<int> trigGroupIds = spikeTsIds.Select(i => infoTimeStamps.GetItem(i).GroupID).Distinct().ToList();
                if (trigGroupIds.First() == GetGroupID(triggerIndex))
                {
                    List<int> hardwareIds = spikeTsIds.Select(id => mapTsIdToChannelId[id]).ToList();
                    base.PlotTimestamps(triggerIndex, hardwareIds, trigGroupIds.First());
                }
            }
        }

        // Overwritten to make sure data area is zoomble during upload of data
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Tracking is turned on before base processing starts; the constructor and
            // HandleExplorerStarted turn it off for offline reads.
            psthInstrumentViewModel.PsthAnalyzerDisplayViewModel.EnableTracking = true;
            return base.DoStartDataProcessing(args);
        }

        #endregion
    }


}
