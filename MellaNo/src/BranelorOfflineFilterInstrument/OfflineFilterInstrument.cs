/*
 * Filters raw analog data packets from the in port with the base class's DSP filter and sends the
 * results out on the analog out port. It runs in one of two modes. In analyzer mode, set when
 * processing starts, DoContinuousWork filters each packet and sends first-data, new-data and
 * progress events, and it relays stop packets. In explorer mode, set when an explorer packet
 * arrives, each packet is filtered, drawn with its raw trace if the window is open, and forwarded
 * as an explorer packet. The last raw packet is kept in rawDataPacket, so
 * RecalculateAndDrawFilteredData can filter and draw it again after a channel-map change.
 * HandleInPortStreamSettingsChanged keeps the in port, out port, layout, sample rate and
 * calibration values in step with upstream stream changes, and display updates are queued through
 * UIAction.BeginInvoke.
 */
using CommonInstruments.CommonFilterInstrument;
using WelraTra.Helper;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace MellaNo.BranelorOfflineFilterInstrument
{
    [BranelorExtensionMetadata(
    UniqueName = "OfflineFilterInstrument",
    Description = "Offline filtering of raw data",
    DisplayName = "Filter",
    DeviceCategory = "None",
    PaletteCategory = "General",
    Guid = "3DBEC31A-9694-442A-9FD8-5752DADFFED3",
    OperationMode = "Analyzer",
    VersionMajor = 1,
    VersionMinor = 6,
    VersionPatchLevel = 0,
    VersionBuild = "0",
    ReleaseTag = "Public",
    StatusTag = "Standard",
    Cardinality = "Multiple",
    BundleName = "MellaNo",
    Author = "Contoso Labs",
    Copyright = "(c) 2014 - 2018 Contoso Labs. All rights reserved.",
    Url = "http://www.contoso.example",
    IconImagePath = "Resources/OfflineFilterIcon.png")]
    public class OfflineFilterInstrument : FilterInstrumentBase
    {
        /// <summary>
        /// Picks which branches run in DoContinuousWork and RecalculateAndDrawFilteredData. The
        /// constructor and DoStartDataProcessing set it to Analyzer, and HandleExplorerDataPacket
        /// sets it to Explorer.
        /// </summary>
        private FilterMode offlineFilterMode;
        /// <summary>
        /// Last unfiltered packet received in either mode, kept so RecalculateAndDrawFilteredData
        /// can filter it again; it is null until the first data packet arrives.
        /// </summary>
        private Branelor.DataStream.RawDataPacket<int> rawDataPacket;

        /// <summary>
        ///   Gets the one and only filter parameter of this offline filter instrument.
        /// </summary> 
        public override LorreNia.BranelorFilterInstrument.FilterParameter GetFilterParameter(int arrayIndex)
        {
            // arrayIndex is ignored and the value of the first entry is returned; First throws
            // InvalidOperationException if FilterParameters is empty.
            return FilterSettings.FilterParameters.First().Value;
        }

        public OfflineFilterInstrument()
        {
            // Flag held by the base class; it is set before InitializeStreams runs.
            isOfflineInstrument = true;
            InitializeStreams();
            this.Settings = new FilterSettings();
            // The view model is built after Settings is assigned and receives this instance.
            this.filterInstrumentViewModel = new OfflineFilterInstrumentViewModel(this);

            // Until an explorer packet arrives, the Explorer branches elsewhere in this class do
            // nothing.
            offlineFilterMode = FilterMode.Analyzer;
        }

        public override CaldaNor.ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The settings node must have a child element; its first child node is what
            // FilterSettings.FromXmlString parses. XElement.Parse throws on malformed XML.
            var units = XElement.Parse(xmlSettingsNodeString);
            var result = FilterSettings.FromXmlString(units.FirstNode.ToString(), out var settings);
            // The parsed settings replace the current ones before the result is handed back to the
            // caller.
            FilterSettings = settings;
            UserDefinedInstrumentName = FilterSettings.UserDefinedName;
            // The view model is null-checked here because this method may run when no view model
            // exists.
            if (filterInstrumentViewModel != null)
            {
                filterInstrumentViewModel.UserDefinedInstrumentName = FilterSettings.UserDefinedName;
            }

            return result;
        }

        protected override FrameworkElement LoadUI()
        {
            OfflineFilterInstrumentUI instrumentUi = new OfflineFilterInstrumentUI();

            instrumentUi.DataContext = filterInstrumentViewModel;
            // The offline display control binds to its own sub view model rather than the main
            // one.
            instrumentUi.FilterOfflineDisplay.DataContext = ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel;
            instrumentUi.MultiwellLayoutPanel.DataContext = filterInstrumentViewModel.MultiwellLayoutViewModel;

            // SetLayout is called only after all three data contexts are set.
            SetLayout(false);

            ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel.ResetFocusedChannel();

            return instrumentUi;
        }

        protected override CaldaNor.ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Every start forces analyzer mode, so a run started after exploring no longer draws
            // packets or sends explorer events.
            offlineFilterMode = FilterMode.Analyzer;

            switch (offlineFilterMode)
            {
                case FilterMode.Analyzer:
                    // Without in-port stream settings there is nothing to process, so the method
                    // returns OK without marking the run as active and without preparing the
                    // filter.
                    if (GetInPortStreamSettings() != null)
                    {
                        ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).IsDataAcquisitionRunning = true;
                    }
                    else
                    {
                        return CaldaNor.ResultTuple.CreateOkTuple();
                    }
                    break;
            }

            // Reuses resume to clear the display and configure the DSP filter; the timestamp
            // argument is not read there.
            DoResumeDataProcessing(0);

            return CaldaNor.ResultTuple.CreateOkTuple();
        }

        protected override CaldaNor.ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            // The running flag is cleared only when in-port stream settings exist, which mirrors
            // the check on start.
            if (GetInPortStreamSettings() != null)
            {
                ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).IsDataAcquisitionRunning = false;
            }

            return CaldaNor.ResultTuple.CreateOkTuple();
        }

        protected override CaldaNor.ResultTuple DoSuspendDataProcessing()
        {
            // Suspending has no work to do here, so OK is returned at once.
            return CaldaNor.ResultTuple.CreateOkTuple();
        }

        protected override CaldaNor.ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            if (GetInPortStreamSettings() != null)
            {
                // The display is cleared before SetDspFilter runs, so traces drawn with old filter
                // settings do not stay on screen.
                UpdateGui();
                SetDspFilter();
            }
            return CaldaNor.ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (GetInPortStreamSettings() != null)
            {
                // Once acquisition is cancelled, incoming events are dropped, and stop packets are
                // not relayed either.
                if (IsDataAcquisitionCanceled)
                {
                    return;
                }

                if (dataEventArgs is StopPacketEventsArgs stopPacketEvent)
                {
                    // The input stream's ID is used for progress tracking. The relayed stop packet
                    // instead carries the ID of this instrument's output stream.
                    StreamID stopPacketStreamId = GetInPortStreamSettings().StreamID;
                    Ports.GetDataOutPort(EnStreamType.Analog).SendEvtStopPacket(new StopPacketEventsArgs(filterStreamSettings.StreamID));
                    progressHandler.SetStreamFinished(stopPacketStreamId);
                }
                else
                {
                    // Every event that is not a stop packet is treated as a data packet; any other
                    // event type gives null here.
                    DataPacketEventArgs dataPacketEventArgs = dataEventArgs as DataPacketEventArgs;
                    // Stored so a later recalculation can filter this packet again.
                    rawDataPacket = dataPacketEventArgs.DataPacket;
                    DataPacketEventArgs filteredPacketEventArgs = GetFilteredData(dataPacketEventArgs.DataPacket);

                    // Raw and filtered traces are drawn only in explorer mode; an analyzer run
                    // forwards data without drawing it.
                    switch (offlineFilterMode)
                    {
                        case FilterMode.Explorer:
                            UpdateRawAndFilteredData(dataPacketEventArgs.DataPacket, filteredPacketEventArgs.DataPacket);
                            break;
                    }
                    // First-data and progress events both carry the filtered packet's end time and
                    // stream ID, and they are sent in the order first-data, new-data, progress.
                    Ports.GetDataOutPort(EnStreamType.Analog).SendEvtFirstData(new ProgressEventArgs(filteredPacketEventArgs.DataPacket.To, filteredPacketEventArgs.StreamID));
                    Ports.GetDataOutPort(EnStreamType.Analog).SendEvtNewData(filteredPacketEventArgs);

                    ProgressEventArgs progressEventArgs = new ProgressEventArgs(filteredPacketEventArgs.DataPacket.To, filteredPacketEventArgs.StreamID);
                    Ports.GetDataOutPort(EnStreamType.Analog).SendEvtProgress(progressEventArgs);
                }
            }
        }

        public override void RecalculateAndDrawFilteredData()
        {
            // Only explorer mode has a stored packet to redraw; in analyzer mode this method does
            // nothing.
            switch (offlineFilterMode)
            {
                case FilterMode.Explorer:
                    // The filter is reconfigured first, so the stored packet is filtered with the
                    // current settings.
                    SetDspFilter();
                    DataPacketEventArgs filteredArgs = GetFilteredData(rawDataPacket);
                    // The caller has rebuilt the display layout, so the raw trace and time range are drawn again too.
                    UpdateRawAndFilteredData(rawDataPacket, filteredArgs.DataPacket);
                    break;
            }
        }

        /// <summary>
        /// Draws nothing unless the instrument window is open. The display work is queued through
        /// BeginInvoke rather than run inline, so it may happen after this method returns.
        /// </summary>
        private void UpdateRawAndFilteredData(Branelor.DataStream.RawDataPacket<int> dataPacket, Branelor.DataStream.RawDataPacket<int> filteredDataPacket)
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                UIAction.BeginInvoke(() =>
                {
                    ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.SetXAxisRange(dataPacket.From / 1e6, dataPacket.To / 1e6);
                    ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.AddElectrodeData(dataPacket, filteredDataPacket);
                });
            }
        }

        /// <summary>
        /// Replaces only the filtered trace: it clears the old one, then adds the new packet, and
        /// leaves the raw trace as it is.
        /// </summary>
        private void UpdateFilteredData(Branelor.DataStream.RawDataPacket<int> filteredDataPacket)
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                UIAction.BeginInvoke(() =>
                {
                    ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.ClearFilterData();
                    ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.AddFilterData(filteredDataPacket);
                });
            }
        }

        private void UpdateGui()
        {
            if (Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                // Clears every trace in the display, but only when the window is open; the call is
                // queued through BeginInvoke.
                UIAction.BeginInvoke(() => { ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.ClearAllData(); });
            }
        }

        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // The mode switches to Explorer before the event type is checked, so any explorer
            // event leaves the instrument in explorer mode.
            offlineFilterMode = FilterMode.Explorer;

            if (dataEventArgs is DataPacketEventArgs dataPacketEventArgs)
            {
                switch (offlineFilterMode)
                {
                    case FilterMode.Explorer:
                        // The filter is reconfigured for each packet, so a settings change applies
                        // to the next packet.
                        SetDspFilter();
                        // Stored so that RecalculateAndDrawFilteredData can redraw the most recent
                        // explorer packet.
                        rawDataPacket = dataPacketEventArgs.DataPacket;
                        DataPacketEventArgs filteredArgs = GetFilteredData(dataPacketEventArgs.DataPacket);
                        if (Settings.IsInstrumentWindowOpen)
                        {
                            OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                            UIAction.BeginInvoke(() =>
                            {
                                ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.SetXAxisRange(dataPacketEventArgs.DataPacket.From / 1e6, dataPacketEventArgs.DataPacket.To / 1e6);
                                ((OfflineFilterInstrumentViewModel)view.DataContext).FilterOfflineDisplayViewModel.AddElectrodeData(dataPacketEventArgs.DataPacket, filteredArgs.DataPacket);
                            });
                        }

                        // The filtered packet is forwarded downstream whether or not the window is
                        // open.
                        Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerDatapacket(filteredArgs);
                        break;
                }
            }
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            // Explorer start and finish events are passed through unchanged to the analog out
            // port.
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerStarted(startTime);
        }

        protected override void HandleExplorerFinished()
        {
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerFinished();
        }

        /// <summary>
        /// Brings local and out-port stream state in line with an upstream change. Every case ends
        /// with notifyOutPort set to true at the end of the method, including the cases that do
        /// nothing.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.StreamAdded:
                    filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    SampledDataStreamSettings settings = args.StreamSettings as SampledDataStreamSettings;
                    // The sample rate is taken only when both the layout and the unit handler are
                    // present; otherwise the view model keeps its previous rate.
                    if ((settings.MeaLayout != null) && (settings.PhysicalUnitInfoHandler != null))
                    {
                        ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    }
                    // The order is channel map, then out-port copy, then layout, then calibration,
                    // and last the stream is registered with the progress handler.
                    SetInPortChannelStateMap(args);
                    CopySettingsToOutPort(args);
                    SetLayout(false);

                    SetCalibrationData(args);
                    progressHandler.AddStream(settings);
                    break;

                case EnStreamSettingsChangedAction.StreamRemovalRequested:
                    notifyOutPort = true;
                    break;

                // The selected array changed, so the channel map, layout and sampled settings are
                // all reapplied before they are copied to the out port.
                case EnStreamSettingsChangedAction.ArrayIndexSelectionChanged:
                    filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    SetInPortChannelStateMap(args);
                    SetInPortMeaLayout(args);
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);

                    // Falls back to 20000 when the unit handler is missing or reports a rate of 0;
                    // for example, a null handler gives 20000.
                    if ((((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler == null) || (((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate() == 0))
                    {
                        ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SignalSampleFrequency = 20000;
                    }
                    else
                    {
                        ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    }

                    SetLayout(isFromDeserialize);
                    SetCalibrationData(args);
                    // Keeps the progress handler's per-stream flag in step with the stream
                    // settings.
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;

                case EnStreamSettingsChangedAction.StreamRemoved:
                    // Removing the stream clears the out port's channel map and layout and stops
                    // tracking its progress.
                    DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Analog);
                    dataOutPort.OutPortStreamSettings.ChannelStateMap = null;
                    dataOutPort.OutPortStreamSettings.MeaLayout = null;
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;

                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                    // The in-port settings are matched by stream Guid; indexing [0] throws if no
                    // entry matches.
                    StreamSettings settings2 = Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(delegate(StreamSettings n) { return n.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid); })[0];
                    // The in port and the out port each receive their own Copy of the map, and a
                    // null map is passed on as null.
                    settings2.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();

                    DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Analog);
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        outPort.OutPortStreamSettings.ChannelStateMap = null;
                    }
                    else
                    {
                        outPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                    }

                    MakeInfoFromChannelStateMap();
                    SetLayout(isFromDeserialize);
                    // Redraws with the new channel selection; this does something only in explorer
                    // mode.
                    RecalculateAndDrawFilteredData(); 
                    break;

                case EnStreamSettingsChangedAction.PhysicalUnitInfoHandlerChanged:
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SignalSampleFrequency = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                    MakeInfoFromChannelStateMap();
                    SetCalibrationData(args);
                    break;

                case EnStreamSettingsChangedAction.StreamChanged:
                    filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    List<StreamSettings> inPortSettings = Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(delegate(StreamSettings n) { return n.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid); });
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        inPortSettings[0].ChannelStateMap = null;
                    }
                    else
                    {
                        // The incoming map is copied and then given the incoming selection through
                        // GenerateMapWithSelection.
                        inPortSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        inPortSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    SetInPortMeaLayout(args);
                    MakeInfoFromChannelStateMap();
                    SetInPortSampledStreamSettings(args);
                    CopySettingsToOutPort(args);
                    SetLayout(isFromDeserialize);
                    break;

                // The actions from here down to MeaLayoutInfoChanged need no local work; they
                // still notify the out port.
                case EnStreamSettingsChangedAction.ChannelStateChanged:
                    break;

                case EnStreamSettingsChangedAction.StreamStopStatusChanged:
                    break;

                case EnStreamSettingsChangedAction.StreamStartStatusChanged:
                    break;

                case EnStreamSettingsChangedAction.QueriedByNewInPort:
                    break;

                case EnStreamSettingsChangedAction.UserDefinedNameChanged:
                    break;

                case EnStreamSettingsChangedAction.DoesNotSendProgressChanged:
                    break;

                case EnStreamSettingsChangedAction.MeaLayoutInfoChanged:
                    break;

                case EnStreamSettingsChangedAction.MeaLayoutSet:
                    ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SelectedArray = args.StreamSettings.SelectedArrayIndex;
                    // The new array index is written to the view model, to the matching in-port
                    // settings and to the out-port settings before the electrode array is
                    // selected.
                    Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(delegate(StreamSettings n) { return n.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid); })[0].SelectedArrayIndex= args.StreamSettings.SelectedArrayIndex;
                    Ports.GetDataOutPort(EnStreamType.Analog).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);

                    SetLayout(isFromDeserialize);
                    filterInstrumentViewModel.RefreshGui();
                    break;
            }
            notifyOutPort = true;
        }

        /// <summary>
        /// Forwards the explorer's x-axis position unchanged to the analog out port.
        /// </summary>
        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            Ports.GetDataOutPort(EnStreamType.Analog).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        protected override void UpdateDisplayLayoutTo(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout)
        {
            var displayViewModel = ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel;
            // and set values for rates and scale factors in display
            var inPorts = base.Ports.GetDataInPorts();
            // The loop body always reads entry 0 and breaks after one pass. Only the first in-port
            // stream is therefore used, and with no entries the display values are left as they
            // were.
            var numInPortSettings = inPorts[0].InPortStreamSettings.Count;
            for (int i = 0; i < numInPortSettings; i++)
            {
                var analogStreamSettings = (SampledDataStreamSettings)inPorts[0].InPortStreamSettings[0];
                if (null != analogStreamSettings.PhysicalUnitInfoHandler)
                {
                    displayViewModel.ElectrodeSampleRate = analogStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    displayViewModel.FilteredElectrodeSampleRate = GetFilteredSampleRate(analogStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());
                    // The conversion factor is scaled down by 1e6 for the display; for example,
                    // 0.1 becomes 1e-7.
                    displayViewModel.ElectrodeAdcStepFactor = analogStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                    SetCalibrationData();
                }
                break;
            }
            ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).SetLayout(displayLayout);

            // The zoom display is cleared after the new layout is set, so it does not show traces
            // from the old layout.
            displayViewModel.FilterOfflineZoomDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Rebuilds the per-channel gains from scratch for the first in-port stream. Only channels
        /// in the ChannelSelectedVisible state get calibration entries. The stream's InfoStream is
        /// expected to be an InfoStreamAnalog.
        /// </summary>
        private void SetCalibrationData()
        {
            StreamSettings setting = Ports.GetDataInPorts()[0].InPortStreamSettings[0];
            Branelor.DataStream.InfoStreamAnalog info = setting.InfoStream as Branelor.DataStream.InfoStreamAnalog;
            AlvaLio.FilterAnalyzerDisplay.FilterOfflineDisplayViewModel filterTraceDisplayViewModel = ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel;
            filterTraceDisplayViewModel.GainValues = new GalteLio.ElectrodeGains();
            foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> stateMapTuple in setting.ChannelStateMap.ChannelIDs)
            {
                if (stateMapTuple.Value == ChannelStateMap.EnChannelState.ChannelSelectedVisible)
                {
                    Branelor.DataStream.InfoChannel channelInfo = info.Entities[stateMapTuple.Key];
                    // The channel ID is the key both for the info entities and for the calibration
                    // data, and the conversion factor uses the same 1e6 scaling as
                    // ElectrodeAdcStepFactor.
                    filterTraceDisplayViewModel.GainValues.CalibrationData[stateMapTuple.Key] = new GalteLio.ChannelCalibrationData(channelInfo.ConversionFactor / 1e6, channelInfo.Offset);
                }
            }
        }

        /// <summary>
        /// Updates only the display's sample rates and step factor from the changed stream and
        /// leaves the per-channel gains unchanged; nothing happens when the unit handler is null.
        /// </summary>
        private void SetCalibrationData(StreamSettingsChangedEventArgs args)
        {
            var pui = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            if (pui != null)
            {
                ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel.FilteredElectrodeSampleRate = GetFilteredSampleRate(((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate());
                ((OfflineFilterInstrumentViewModel)filterInstrumentViewModel).FilterOfflineDisplayViewModel.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
            }
        }

        /// <summary>
        /// Explicit values: Explorer is 0 and Analyzer is 1.
        /// </summary>
        private enum FilterMode
        {
            Explorer = 0,
            Analyzer = 1,
        }
    }
}
