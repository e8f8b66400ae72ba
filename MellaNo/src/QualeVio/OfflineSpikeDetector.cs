/*
 * Runs spike detection on recorded data in two modes and sends the results to a spike-timestamp
 * out-port and a spike-waveform out-port. In analyzer mode, entered by DoResumeDataProcessing,
 * DoContinuousWork first buffers packets for a measuring window. It uses them to estimate
 * per-channel statistics and absolute thresholds, then passes packets through a three-packet
 * sliding window in DetectSpikesAndSendData. In explorer mode, entered by HandleExplorerStarted,
 * each explorer packet is detected on its own and sent as explorer data. Both paths share
 * rawDataPackets, the per-channel state in detectionDataStore and the estimation flags, and queue
 * display work through UIAction.BeginInvoke. HandleInPortStreamSettingsChanged keeps channel maps,
 * layouts, sample rate and gains of the in-port, out-ports and view models in step with the
 * incoming stream.
 */
using CommonInstruments;
using CommonInstruments.CommonSpikeDetector;
using BranelorSDK.Core;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Ports.PortTypes;
using BranelorSDK.Core.Streams;
using GalteLio;
using CaldaNor;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using AlvaLio.SpikeOfflineDisplay.CutoutDisplay;
using AlvaLio.SpikeOfflineDisplay.TimestampDisplay;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using WelraTra.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using static AlvaLio.SpikeOfflineDisplay.CutoutDisplay.SpikeCutoutDisplayViewModel;




namespace MellaNo.QualeVio
{
    /// <summary>
    /// The SpikeDetector.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineSpikeDetector",
        Description = "Offline spike detection instrument",
        DisplayName = "Spike Detector",
        DeviceCategory = "None", PaletteCategory = "Neuro",
        Guid = "4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037",
        OperationMode = "Analyzer",
        VersionMajor = 1, VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0",
        ReleaseTag = "Public", StatusTag = "Standard", Cardinality = "Multiple",
        BundleName = "MellaNo", Author = "Example Instruments Ltd",
        Copyright = "(c) 2014 - 2018 Example Instruments Ltd. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/OfflineSpikeDetectorIcon.png")]
    public class OfflineSpikeDetector : SpikeDetectorBase
    {
        #region private fields

        /// <summary>
        /// Undefined until the first resume or explorer start; the mode decides which out-port
        /// events SetTimestampEventFromSpikes sends and where RemeasureStatisticalValues starts the
        /// estimation.
        /// </summary>
        private enum SpikeDetectorMode {Undefined, Explorer, Analyzer }
        /// <summary>
        /// Set to Analyzer by DoResumeDataProcessing and to Explorer by HandleExplorerStarted;
        /// nothing in this class sets it back to Undefined.
        /// </summary>
        private SpikeDetectorMode offlineSpikeDetectorMode;
        /// <summary>
        /// Holds packets that arrive while the statistics window is still open. DoContinuousWork
        /// feeds them to the estimator and then drains them, oldest first, into detection.
        /// HandleExplorerStarted and a SettingsChanged without layout empty it.
        /// </summary>
        private readonly List<RawDataPacket<int>> rawDataPacketBuffer = new List<RawDataPacket<int>>();
        /// <summary>
        /// Raised by DoResumeDataProcessing so that the next data packet resets the per-channel
        /// detection state; lowered once that packet has done so.
        /// </summary>
        private bool initStructures;
        /// <summary>
        /// Start of the explorer view, stored by HandleEvtExplorerXAxisPosition; outside analyzer
        /// mode RemeasureStatisticalValues uses it as the estimation start.
        /// </summary>
        private long explorerXAxisOffset = 0;
        /// <summary>
        /// Width of the explorer view, in packet timestamp units. It gives the initial analyzer
        /// axis and the width of the sliding axis in UpdateSpikeDisplayAnalyzer, and stays 0 until
        /// a position event arrives.
        /// </summary>
        private long explorerXAxisRange = 0;

        #endregion //private fields

        #region instrumentation methods

        /// <summary>
        /// Returns the detector settings independent of the selected array:
        /// the first entry of the offline detector settings is always used.
        /// </summary>
        /// <param name="arrayIndex"></param>
        /// <returns></returns>
        public override SpikeDetectorParameter GetDetectorSettings(int arrayIndex)
        {
            // arrayIndex is not read; LINQ First throws if DetectorSettings holds no entry.
            return (SpikeDetectorSettings.DetectorSettings).First().Value;
        }



        /// <summary>
        /// 
        /// </summary>
        public OfflineSpikeDetector() : base()
        {
            // Marks the instance as offline for the base class before any other setup runs.
            base.isOfflineInstrument = true;
            Settings = new SpikeDetectorSettings();
            // Streams are set up before the view model is created, and the view model is given a
            // reference to this instance.
            InitializeStreams();
            spikeDetectorViewModel = new OfflineSpikeDetectorViewModel(this);

            // Detection state, the packet window and both channel-to-output id maps start empty;
            // channels missing from the maps send nothing in SetTimestampEventFromSpikes.
            detectionDataStore = new DetectionDataStore();
            rawDataPackets = new List<RawDataPacket<int>>();
            mapChannelIdToTimestampId = new Dictionary<int, int>();
            mapChannelIdToSegmentId = new Dictionary<int, int>();
            // While Undefined, timestamps are still sent as new timestamps, but no waveform event
            // is sent.
            offlineSpikeDetectorMode = SpikeDetectorMode.Undefined;
        }







        /// <summary>
        /// 
        /// </summary>
        /// <param name="xmlSettingsNodeString"></param>
        /// <returns></returns>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // XElement.Parse throws on malformed XML. Only the first child node of the root is
            // handed to the settings parser, so the root element acts as a wrapper around the
            // settings.
            var result = SpikeDetectorSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out var spikeDetectorSettings);
            // The parsed settings replace the current ones before the result is looked at; the
            // result is only returned to the caller.
            SpikeDetectorSettings = spikeDetectorSettings;
            UserDefinedInstrumentName = SpikeDetectorSettings.UserDefinedName;

            // Display settings and the user name reach the view model only when one exists.
            if (spikeDetectorViewModel != null)
            {
                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetSpikeDetectorDisplaySettings(spikeDetectorSettings.SpikeDetectorDisplaySettings);
                spikeDetectorViewModel.UserDefinedInstrumentName = SpikeDetectorSettings.UserDefinedName;
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override FrameworkElement LoadUI()
        {
            // A new view is built on every call.
            var view = new OfflineSpikeDetectorUI();
            // This is to avoid the GUI being still connected to the old ViewModel, just after the analysis is deserialized and OnPropertyChanged events are coming in
            view.DataContext = null;
            view.DataContext = spikeDetectorViewModel;

            // The timestamp display, the cutout display and the multiwell panel are bound to
            // sub-view-models of the same view model, not to the view's own context.
            view.SpikeOfflineDisplay.SpikeTsDisplay.DataContext = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel;
            view.SpikeOfflineDisplay.SpikeCutoutDisplay.DataContext = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel;
            view.MultiwellLayoutPanel.DataContext = spikeDetectorViewModel.MultiwellLayoutViewModel;

            // false goes in as the isFromDeserialize flag that the settings handlers otherwise
            // pass through.
            SetLayout(false);
            return view;
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the name shown by the view model in step with the instrument name held by the
            // base class.
            spikeDetectorViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="oldTheme"></param>
        /// <param name="newTheme"></param>
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            // Theme changes are handled entirely by the view model.
            spikeDetectorViewModel.ThemeChanged(oldTheme, newTheme);
        }
        #endregion //instrumentation methods

        #region abstract methods of DataProcessingInstrument

        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Start runs the same setup as a resume, so a fresh sweep and a resumed one begin
            // identically.
            DoResumeDataProcessing(0);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fromRecordingFinished"></param>
        /// <returns></returns>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {

            // The cast yields null if the view model is not the offline type, and both display
            // flags are then left as they are.
            var spikeDetectorViewModelHere = spikeDetectorViewModel as OfflineSpikeDetectorViewModel;
            if (spikeDetectorViewModelHere != null)
                spikeDetectorViewModelHere.SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.AllowXAxisManipulations = true;

            // Stop, unlike suspend, also clears the running flag.
            if (spikeDetectorViewModelHere != null)
                spikeDetectorViewModelHere.IsDataAcquisitionRunning = false;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Storing current state of detecting spikes
        /// </summary>
        /// <returns>Ok result </returns>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            // Suspend turns x-axis zoom and pan back on, which resume turned off. It leaves the
            // running flag set and keeps all buffered packets and detection state.
            var spikeDetectorViewModelHere = spikeDetectorViewModel as OfflineSpikeDetectorViewModel;
            if (spikeDetectorViewModelHere != null)
                spikeDetectorViewModelHere.SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.AllowXAxisManipulations = true;
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="currentTimeStampInNanoSeconds"></param>
        protected override ResultTuple DoResumeDataProcessing(Int64 currentTimeStampInNanoSeconds)
        {
            // The mode is set before the stream check, so even without a connected stream later
            // output follows the analyzer rules.
            offlineSpikeDetectorMode = SpikeDetectorMode.Analyzer;

            // With no stream settings on the in-port there is nothing to set up, and Ok is
            // returned.
            if (GetInPortStreamSettings() == null)
                return ResultTuple.CreateOkTuple();

            var spikeDetectorViewModelHere = spikeDetectorViewModel as OfflineSpikeDetectorViewModel;
            if (spikeDetectorViewModelHere != null)
            {
                // The x axis is locked while a sweep runs; stop, suspend and explorer finish
                // unlock it.
                spikeDetectorViewModelHere.SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.AllowXAxisManipulations = false;
                spikeDetectorViewModelHere.IsDataAcquisitionRunning = true;
            }
            // Clears only when the instrument window is open, see ClearAllDisplays.
            ClearAllDisplays();

            // The UI property is read only for what its getter does; the value is discarded, as
            // with the unused view in UpdateSpikeDisplayAnalyzer.
            _ = UI;
            // Queues the initial axis of 0 to explorerXAxisRange / 1e6, so a sweep starts at the
            // width last set by the explorer.
            UIAction.BeginInvoke(setXAxisDisplayView);
           
            initStructures = true;

            // Existing estimates are kept. A new estimation over all arrays is requested only when
            // none exist.
            if (detectionDataStore.statValEstimates.Count == 0)
            {
                //these are set for every new data sweep:
                EstimateStatisticalValues = true;
                forAllArrays = true;
            }

            return ResultTuple.CreateOkTuple();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataEventArgs"></param>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // Packets of a cancelled acquisition are dropped without any output.
            if (IsDataAcquisitionCanceled)
                return;

            var ctInPort = GetInPortStreamSettings();
            if (ctInPort != null)
            {
                // A stop packet ends the sweep. Each out-port gets its own stop packet with its
                // own stream id, and the progress handler marks the input stream as finished.
                // Packets still held in rawDataPackets or rawDataPacketBuffer are not detected on
                // this path.
                if (dataEventArgs is StopPacketEventsArgs stopPacket)
                {
                    var streamID = GetInPortStreamSettings().StreamID;
                    Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtStopPacket(new StopPacketEventsArgs(spikeDetectorTimestampStreamSettings.StreamID));
                    Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtStopPacket(new StopPacketEventsArgs(spikeDetectorSegmentStreamSettings.StreamID));


                    progressHandler.SetStreamFinished(streamID);
                    return;
                }

                // Every event that is not a stop packet is used as a data packet.
                var dataPackageEventArgs = dataEventArgs as DataPacketEventArgs;
                // On the first packet after a resume, the sliding window is emptied. Each channel
                // in that packet gets a next detection timestamp of 0 and no last value, so no
                // state carries over from an earlier sweep.
                if (initStructures)
                {
                    detectionDataStore.nextDetectionTimeStamp.Clear();
                    detectionDataStore.lastMeasuredValue.Clear();
                    rawDataPackets.Clear();


                    foreach (var channelIndex in dataPackageEventArgs.DataPacket.Data.Keys)
                    {
                        detectionDataStore.nextDetectionTimeStamp[channelIndex] = 0;
                        detectionDataStore.lastMeasuredValue[channelIndex] = null;
                    }

                    // When an estimation is due, old estimates are dropped and the window begins
                    // at this packet's From.
                    if (EstimateStatisticalValues)
                    {
                        detectionDataStore.statValEstimates.Clear();
                        tsBeginStatEstimation = dataPackageEventArgs.DataPacket.From;
                    }
                    initStructures = false;
                }

                // In analyzer mode RemeasureStatisticalValues sets the start to null, and the next
                // packet then restarts the window at its own From. For example, a request made
                // before the packet at From 8,000,000 measures from 8,000,000 onward.
                if (TsBeginStatEstimation == null)
                {
                    detectionDataStore.statValEstimates.Clear();
                    tsBeginStatEstimation = dataPackageEventArgs.DataPacket.From;
                }

                // A packet that starts inside the window is only buffered and not detected yet.
                // For example, with start 0 and MeasureTime 1000, packets at From 0, 400 and 800
                // are buffered, and the packet at 1200 passes on.
                if (EstimateStatisticalValues)
                {
                    if (dataPackageEventArgs.DataPacket.From < TsBeginStatEstimation + SpikeDetectorSettings.MeasureTime)
                    {
                        rawDataPacketBuffer.Add(dataPackageEventArgs.DataPacket);
                        return;
                    }
                }

                // Reached with the first packet past the window. Each buffered packet feeds the
                // estimator, the first one's From is shown as the estimation start, and then
                // absolute thresholds are computed. The packet that closed the window is not part
                // of the statistics.
                if (EstimateStatisticalValues)
                {
                    foreach (var item in rawDataPacketBuffer.WithIndex())
                    {
                        AddDataToStatisticalValEstimates(item.Value);
                        if (item.Index == 0)
                        {
                            // update display
                            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).UpdateBeginEstimation(item.Value.From);
                        }
                    }

                    // Lowered before the thresholds are computed, so later packets skip the
                    // buffering check.
                    EstimateStatisticalValues = false;

                    //calc absolute thresholds:
                    CalcAbsoluteThresholdsFromStatistics(true, true, spikeDetectorViewModel.GainValues);
                }

                // Buffered packets go through detection oldest first and before the current one,
                // which keeps time order in the sliding window.
                while (rawDataPacketBuffer.Count > 0)
                {
                    DetectSpikesAndSendData(rawDataPacketBuffer[0]);
                    rawDataPacketBuffer.RemoveAt(0);
                }
                
                DetectSpikesAndSendData(dataPackageEventArgs.DataPacket);
            }
        }


        /// <summary>
        /// Adds the packet to rawDataPackets, detects spikes in the buffered packets and sends them into the outport.
        /// </summary>
        /// <param name="dataPacket"></param>
        void DetectSpikesAndSendData(RawDataPacket<int> dataPacket)
        {
            // Keeps at most three packets. With packets A, B, C, D: A only waits; B detects A; C
            // detects B and then shifts the list to B, C; D detects C and shifts the list to C, D.
            // So each packet after the first is detected when the next one arrives, while the one
            // before it is still held.
            rawDataPackets.Add(dataPacket);

            if (rawDataPackets.Count == 1)
                return;

            if (rawDataPackets.Count == 2)
                DetectSpikesInOffLinePacket(0);

            if (rawDataPackets.Count != 3)
                return;

            // Detect spikes in middle packet and, if it is the last one, in the back packet
            DetectSpikesInOffLinePacket(1);
            // The last flag is read from the first channel of the newest packet only. When it is
            // set, that packet is detected at once, since no packet will follow it.
            if (rawDataPackets[2].Data.First().Value.Last)
            {
                DetectSpikesInOffLinePacket(2);
            }

            // Shifting left makes the middle packet the front entry, leaving two entries for the
            // next call.
            rawDataPackets[0] = rawDataPackets[1];
            rawDataPackets[1] = rawDataPackets[2];
            rawDataPackets.RemoveAt(2);
        }



        /// <summary>
        /// Does spike detection.
        /// </summary>
        /// <param name="index"></param>
        void DetectSpikesInOffLinePacket(int index)
        {
            // DetectSpikes works on rawDataPackets by position, so index must point at a packet
            // currently held in that list.
            var gv = spikeDetectorViewModel.GainValues;
            DetectSpikes(index, out var spikes, out var cutoutData, gv);

            // The order per packet is: display update, first-data notice on both out-ports with
            // the packet's To, then spike timestamps and cutouts, then a progress event on each
            // out-port with the same To.
            UpdateSpikeDisplayAnalyzer(rawDataPackets[index], spikes);

            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtFirstData(new ProgressEventArgs(rawDataPackets[index].To, spikeDetectorTimestampStreamSettings.StreamID));
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtFirstData(new ProgressEventArgs(rawDataPackets[index].To, spikeDetectorSegmentStreamSettings.StreamID));

            SetTimestampEventFromSpikes(rawDataPackets[index].From, rawDataPackets[index].To, spikes, cutoutData);

            // Progress is reported with the packet end, so downstream progress moves on one packet
            // at a time.
            var progressArgsTs = new ProgressEventArgs(rawDataPackets[index].To, spikeDetectorTimestampStreamSettings.StreamID);
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtProgress(progressArgsTs);

            var progressArgsWf = new ProgressEventArgs(rawDataPackets[index].To, spikeDetectorSegmentStreamSettings.StreamID);
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtProgress(progressArgsWf);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="spikes"></param>
        /// <param name="cutoutData"></param>
        void SetTimestampEventFromSpikes(long @from, long to, Dictionary<int, List<long>> spikes, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutoutData)
        {
            // Send spike timestamps
            foreach (var electrodeWithSpikes in spikes.Keys)
            {
                // Electrodes with no spikes, or without an id in mapChannelIdToTimestampId, send
                // nothing.
                var n = spikes[electrodeWithSpikes].Count;

                if (n <= 0)
                    continue;

                if (!mapChannelIdToTimestampId.TryGetValue(electrodeWithSpikes, out var eID))
                    continue;

                // Each spike time becomes a TimeStamp whose second value is 0. All of an
                // electrode's spikes in the packet go out in one DataTimeStamp that spans from to
                // to.
                var timeStamps = spikes[electrodeWithSpikes].Select(x => new TimeStamp(x, 0)).ToArray();
                var dataTimestamp = new DataTimeStamp(eID, from, to, false, timeStamps);

                var ev = new SpikeTimestampsEventArgs(spikeDetectorTimestampStreamSettings.StreamID, dataTimestamp);

                // Explorer mode sends explorer packets; every other mode, Undefined included,
                // sends new timestamps.
                switch (offlineSpikeDetectorMode)
                {
                    case SpikeDetectorMode.Explorer:
                        Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtExplorerDatapacket(ev);
                        break;
                    default:
                        Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtNewSpikeTimestamps(ev);
                        break;
                }
            }

            // Cutouts are grouped for each channel that has a segment id. Each cutout becomes its
            // own DataSegment holding only that channel's samples at the cutout timestamp. A
            // channel with an empty cutout list still gets an empty entry.
            var cutoutsPerChannel = new Dictionary<int, List<DataSegment<int>>>();
            foreach (var channelId in cutoutData.Keys)
            {
                if (mapChannelIdToSegmentId.TryGetValue(channelId, out var segID))
                {
                    var cutoutsForAChannel = new List<DataSegment<int>>();
                    foreach (var cutout in cutoutData[channelId])
                    {
                        var dataPerChannel = new Dictionary<int, int[]> { { channelId, cutout.Data.ToArray() } };
                        cutoutsForAChannel.Add(new DataSegment<int>(segID, cutout.Timestamp, false, dataPerChannel));
                    }

                    cutoutsPerChannel.Add(channelId, cutoutsForAChannel);
                }
            }

            // One sweeps event covers the whole packet span, and it is built even when no channel
            // has cutouts.
            var evSweeps = new DataSweepsEventArgs(spikeDetectorSegmentStreamSettings.StreamID, from, to, cutoutsPerChannel);


            // Unlike the timestamp switch, only Explorer and Analyzer send waveforms, so no
            // waveform event leaves in Undefined mode.
            switch (offlineSpikeDetectorMode)
            {
                case SpikeDetectorMode.Explorer:
                    Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtExplorerDatapacket(evSweeps);
                    break;

                case SpikeDetectorMode.Analyzer:
                    Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtNewDataSweeps(evSweeps);
                    break;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataEventArgs"></param>

        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // Explorer packets are handled one at a time without a look-ahead window; other event
            // types are ignored.
            if (dataEventArgs is DataPacketEventArgs args)
            {
                // Detection state is reset for each channel on every explorer packet, so nothing
                // carries over between packets.
                foreach (var m in args.DataPacket.Data.Keys)
                {
                    detectionDataStore.nextDetectionTimeStamp[m] = 0;
                    detectionDataStore.lastMeasuredValue[m] = null;
                }

                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange(args.DataPacket.From / 1.0e6, args.DataPacket.To / 1.0e6);

                // When an estimation is pending, the statistics come from this single packet, and
                // the thresholds are computed right away.
                if (EstimateStatisticalValues)
                {
                    AddDataToStatisticalValEstimates(args.DataPacket);

                    ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).UpdateBeginEstimation(args.DataPacket.From);

                    CalcAbsoluteThresholdsFromStatistics(true, true, spikeDetectorViewModel.GainValues);

                    EstimateStatisticalValues = false;


                }

                // Detection, display and output below all use entry 0 of rawDataPackets.
                rawDataPackets.Add(args.DataPacket);

                DetectSpikes(0, out var spikes, out var cutoutData, spikeDetectorViewModel.GainValues);

                // The display is updated before the results go to the out-ports.
                UpdateSpikeDisplayExplorer(rawDataPackets[0], spikes, cutoutData);
                SetTimestampEventFromSpikes(rawDataPackets[0].From, rawDataPackets[0].To, spikes, cutoutData);
            }
        }

       

        



        /// <summary>
        /// 
        /// </summary>
        /// <param name="startTime"></param>
        protected override void HandleExplorerStarted(long startTime)
        {
            // The explorer start is forwarded to both out-ports before the local state is reset.
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtExplorerStarted(startTime);
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtExplorerStarted(startTime);


            // Switching to explorer mode makes SetTimestampEventFromSpikes send explorer packets
            // and RecalculateAndDrawSpikes active.
            offlineSpikeDetectorMode = SpikeDetectorMode.Explorer;
            ClearAllDisplays();

            // Both packet lists and the detection state are cleared, so nothing from an analyzer
            // sweep reaches explorer detection.
            rawDataPackets.Clear();
            rawDataPacketBuffer.Clear();


            detectionDataStore.nextDetectionTimeStamp.Clear();
            detectionDataStore.lastMeasuredValue.Clear();

            // Same rule as on resume: estimation over all arrays only when no estimates exist.
            if (detectionDataStore.statValEstimates.Count == 0)
            {
                EstimateStatisticalValues = true;
                forAllArrays = true;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            // Unlocks the x axis before both out-ports are told that exploring has finished.
            var spikeDetectorViewModelHere = spikeDetectorViewModel as OfflineSpikeDetectorViewModel;
            if (spikeDetectorViewModelHere != null)
                spikeDetectorViewModelHere.SpikeTsDisplayViewModel.SpikeTsZoomDisplayViewModel.AllowXAxisManipulations = true;

            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtExplorerFinished();
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtExplorerFinished();
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="spikeCutouts"></param>
        /// <returns></returns>
        private Dictionary<int, List<DataSegment<int>>> CreateCutoutsInDataSegmentsList(Dictionary<int, List<SpikeCutout>> spikeCutouts)
        {
            // The result holds only channels that have a segment id and at least one cutout; a
            // null input gives an empty map.
            var cutoutData = new Dictionary<int, List<DataSegment<int>>>();

            if (spikeCutouts != null)
            {
                foreach (var rowIDWithCutouts in spikeCutouts.Keys)
                {
                    if (mapChannelIdToSegmentId.ContainsKey(rowIDWithCutouts) &&
                        spikeCutouts[rowIDWithCutouts].Count > 0)
                    {
                        var segmentChannelId = mapChannelIdToSegmentId[rowIDWithCutouts];
                        cutoutData[rowIDWithCutouts] = new List<DataSegment<int>>();

                        foreach (var cutout in spikeCutouts[rowIDWithCutouts])
                        {
                            // Each segment carries a one-entry map from the original channel id to
                            // the cutout samples, while the segment itself is labelled with the
                            // segment channel id.
                            var datumInCutout = new Dictionary<int, int[]>
                            {
                                [rowIDWithCutouts] = cutout.Data.ToArray()
                            };
                            var newCutout = new DataSegment<int>(segmentChannelId, cutout.Timestamp, false, datumInCutout);
                            cutoutData[rowIDWithCutouts].Add(newCutout);
                        }
                    }
                }
            }


            return cutoutData;
        }


        /// <summary>
        /// Updates spikeDisplayViewModel which communicates to SpikeTsDisplay Control for displaying spikes in the GUI.
        /// </summary>
        /// <param name="rawDataPacket"></param>
        /// <param name="spikes"></param>
        /// <param name="cutoutData"></param>
        private void UpdateSpikeDisplayExplorer(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikes, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> cutoutData = null)
        {
            // Nothing is prepared for the display while the instrument window is closed.
            if (!Settings.IsInstrumentWindowOpen)
                return;

            var view = UI as OfflineSpikeDetectorUI;
            // Cutouts are converted on the calling thread; the queued action only hands them over.
            var cOut = CreateCutoutsInDataSegmentsList(cutoutData);

            void action()
            {
                // The view model is reached through the view's DataContext, unlike the analyzer
                // path, which uses spikeDetectorViewModel directly.
                var spikeTsDisplayViewModel = ((OfflineSpikeDetectorViewModel)view.DataContext).SpikeTsDisplayViewModel;

                spikeTsDisplayViewModel.AddElectrodeData(rawDataPacket, spikes);


                // An empty cutout map is not passed to the cutout display.
                if (cOut.Count > 0)
                {
                    ((OfflineSpikeDetectorViewModel)view.DataContext).SpikeCutoutDisplayViewModel.AddCutoutData(cOut);
                }

            }

            UIAction.BeginInvoke(action);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="rawDataPacket"></param>
        /// <param name="spikes"></param>
        private void UpdateSpikeDisplayAnalyzer(RawDataPacket<int> rawDataPacket, Dictionary<int, List<long>> spikes)
        {
            // The action is built first but only queued while the instrument window is open.
            void action()
            {
                var spikeDisplayViewModel = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel;

                // explorerXAxisRange is read when the action runs, not when it is queued. Once the
                // packet end passes the range, the axis slides to the last range before the end.
                // For example, range 10,000,000 and To 12,000,000 give 2 to 12 after dividing by
                // 1e6; otherwise the axis stays put.
                var offsetTime = rawDataPacket.To;
                var maximumRange = explorerXAxisRange;

                if (offsetTime > maximumRange)
                {
                    ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange((rawDataPacket.To - explorerXAxisRange) / 1.0e6, rawDataPacket.To / 1.0e6);
                }
                // Spikes are appended, so spikes of earlier packets stay visible.
                spikeDisplayViewModel.AppendSpikeData(spikes);
            }
            if (Settings.IsInstrumentWindowOpen)
            {
                // ReSharper disable once UnusedVariable
                var view = UI;
                UIAction.BeginInvoke(action);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="spikeTimeStamps"></param>
        /// <param name="spikeCutouts"></param>
        private void UpdateSpikeCutoutDisplay(Dictionary<int, List<long>> spikeTimeStamps, Dictionary<int, List<SpikeDetectorBase.SpikeCutout>> spikeCutouts)
        {
            // Nothing is prepared while the instrument window is closed.
            if (!Settings.IsInstrumentWindowOpen)
                return;

            var cutoutData = CreateCutoutsInDataSegmentsList(spikeCutouts);

            void action()
            {
                // Replaces rather than appends: both displays are cleared and refilled inside the
                // queued action, so a recalculation shows only its own result.
                var tsDisplayViewModel = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel;

                // clear and mass append data
                tsDisplayViewModel.ClearSpikeData();
                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.AppendSpikeData(spikeTimeStamps);
                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.ClearAllData();

                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.AddCutoutData(cutoutData);
            }

            UIAction.BeginInvoke(action);
        }


        /// <summary>
        /// Clearing is queued only while the instrument window is open.
        /// </summary>
        private void ClearAllDisplays()
        {
            if (Settings.IsInstrumentWindowOpen)
                UIAction.BeginInvoke(clearDisplays);
        }


        #endregion // abstract methods of DataProcessingInstrument

        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
        /// <param name="changedAction"></param>
        /// <param name="notifyOutPort"></param>
        /// <param name="isFromDeserialize"></param>
        /// <param name="deviceID"></param>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Whatever the action, notifyOutPort is set to true after the switch.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.Open:
                    {
                        // Without a physical unit handler, sample rate and threshold limits keep
                        // their values.
                        var phui = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
                        if (phui != null)
                        {
                            var electrodeSampleRate = phui.GetSampleRate();
                            UpdateSettingsValuesForSampleRate(electrodeSampleRate);

                            // When the stream reports 0 for both voltage limits, the manual
                            // threshold range falls back to -2500000 to 2500000; otherwise it
                            // follows the stream limits.
                            if (phui.VoltageRangeMinimumInMicroVolt == 0m && phui.VoltageRangeMaximumInMicroVolt == 0m)
                            {
                                spikeDetectorViewModel.ManualThresholdMinimum = -2500000m;
                                spikeDetectorViewModel.ManualThresholdMaximum = 2500000m;
                            }
                            else
                            {
                                spikeDetectorViewModel.ManualThresholdMinimum = phui.VoltageRangeMinimumInMicroVolt;
                                spikeDetectorViewModel.ManualThresholdMaximum = phui.VoltageRangeMaximumInMicroVolt;
                            }
                        }

                        SetInPortChannelStateMap(args);
                        CopySettingsToOutPort(args);
                        spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;
                        SetLayout(isFromDeserialize);
                        UpdateElectrodeCooordinatesForVisualization(args);

                        // The stream is registered with the progress handler only on Open; Close
                        // removes it.
                        progressHandler.AddStream((SampledDataStreamSettings)args.StreamSettings);
                        spikeDetectorViewModel.RefreshGui();
                        break;
                    }

                case EnStreamSettingsChangedAction.Measurement:
                    {
                        // When the number of arrays in the layout differs from the number of
                        // detector settings, thresholds are recomputed from the current
                        // statistics.
                        if (args.StreamSettings.MeaLayout != null &&
                            SpikeDetectorSettings.Count != args.StreamSettings.MeaLayout.GetNumberOfArrays())
                        {
                            CalcAbsoluteThresholdsFromStatistics(true, true, spikeDetectorViewModel.GainValues);
                        }

                        // The in-port may hold several stream settings; the first one with the
                        // same stream Guid receives the channel map.
                        var connectedStreamSettings =
                            Ports.GetDataInPort(EnStreamType.BRANELOR_DATA).InPortStreamSettings.FindAll(
                                x => x.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

                        #region CopyChannelStateMap

                        // A null map is passed on as null. Otherwise the in-port gets the result
                        // of Copy, with the incoming selection applied by
                        // GenerateMapWithSelection.
                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            connectedStreamSettings[0].ChannelStateMap = null;
                        }
                        else
                        {
                            connectedStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                            connectedStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                        }
                        #endregion

                        SetInPortMeaLayout(args);
                        MakeInfoFromChannelStateMap();
                        SetInPortSampledStreamSettings(args);
                        CopySettingsToOutPort(args);


                        // SWITCH TO DESERIALIZED ARR IDX (simple re-selection for analyzer) or reset (e.g. explorer netto approach)
                        spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        SetLayout(isFromDeserialize);
                        break;
                    }

                case EnStreamSettingsChangedAction.SettingsChanged:
                    {
                        // Without a layout, both displays and both packet lists are cleared, so no
                        // packet of the old layout is detected later.
                        if (args.StreamSettings.MeaLayout == null)
                        {
                            ClearAllDisplays();
                            rawDataPackets.Clear();
                            rawDataPacketBuffer.Clear();
                        }

                        SetInPortChannelStateMap(args);
                        SetInPortMeaLayout(args);
                        SetInPortSampledStreamSettings(args);

                        MakeInfoFromChannelStateMap();
                        CopySettingsToOutPort(args);

                        // SWITCH TO DESERIALIZED ARR IDX (simple re-selection for analyzer) or reset (e.g. explorer netto approach)
                        spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        SetLayout(isFromDeserialize);
                        // Here the sample rate values are refreshed after SetLayout, whereas Open
                        // refreshes them before.
                        var phui = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
                        if (phui != null)
                        {
                            var electrodeSampleRate = phui.GetSampleRate();
                            UpdateSettingsValuesForSampleRate(electrodeSampleRate);
                        }

                        UpdateElectrodeCooordinatesForVisualization(args);

                        // Keeps the progress handler informed whether this stream reports
                        // progress.
                        progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                        break;
                    }

                case EnStreamSettingsChangedAction.Close:
                    {
                        // Close detaches both out-ports from layout and channel map and stops
                        // progress tracking for the stream. It replaces detection parameters with
                        // dummies and requests a fresh estimation for the next stream.
                        var outPortTspkEvents = Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS);
                        outPortTspkEvents.OutPortStreamSettings.ChannelStateMap = null;
                        outPortTspkEvents.OutPortStreamSettings.MeaLayout = null;

                        var outPortWfSpikesEvent =
                            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS);
                        outPortWfSpikesEvent.OutPortStreamSettings.ChannelStateMap = null;
                        outPortWfSpikesEvent.OutPortStreamSettings.MeaLayout = null;


                        progressHandler.RemoveStream(args.StreamSettings.StreamID);
                        SpikeDetectorSettings.MakeDummyDetectionParameters();
                        SpikeDetectorSettings.ChannelStateMap = null;
                        spikeDetectorViewModel.RefreshGui();
                        EstimateStatisticalValues = true;
                        break;
                    }

                case EnStreamSettingsChangedAction.ChannelSelectionChanged:
                    {
                        // Each out-port gets its own result of Copy, or null. Afterwards the
                        // layout is rebuilt, and in explorer mode spikes are recalculated.
                        SetInPortChannelStateMap(args);
                        var outPortTspkEvents = Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS);
                        var outPortWfSpikesEvent =
                            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS);

                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            outPortTspkEvents.OutPortStreamSettings.ChannelStateMap = null;
                            outPortWfSpikesEvent.OutPortStreamSettings.ChannelStateMap = null;

                        }
                        else
                        {
                            outPortTspkEvents.OutPortStreamSettings.ChannelStateMap =
                                args.StreamSettings.ChannelStateMap.Copy();
                            outPortWfSpikesEvent.OutPortStreamSettings.ChannelStateMap =
                                args.StreamSettings.ChannelStateMap.Copy();
                        }
                        SetLayout(isFromDeserialize);
                        RecalculateAndDrawSpikes();
                        break;
                    }


                case EnStreamSettingsChangedAction.PhysicalUnitInfoHandlerChanged:
                    {
                        // ignore
                        break;
                    }


                case EnStreamSettingsChangedAction.SampleRateChanged:
                    {
                        // Stream settings reach in-port and out-ports before the values that
                        // depend on the sample rate and the gains are recomputed.
                        SetInPortSampledStreamSettings(args);
                        CopySettingsToOutPort(args);
                        var electrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings)
                            .PhysicalUnitInfoHandler.GetSampleRate();
                        UpdateSettingsValuesForSampleRate(electrodeSampleRate);
                        UpdateElectrodeCooordinatesForVisualization(args);
                        MakeInfoFromChannelStateMap();
                        break;
                    }
                case EnStreamSettingsChangedAction.SelectedArrayChanged:
                    {
                        // The new array index is written to the matching in-port settings and to
                        // both out-ports before the view model switches array.
                        var connectedStreamSettings =
                            Ports.GetDataInPort(EnStreamType.BRANELOR_DATA).InPortStreamSettings.FindAll(
                                x => x.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                        connectedStreamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                        Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).OutPortStreamSettings.SelectedArrayIndex  = args.StreamSettings.SelectedArrayIndex;
                        Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).OutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;

                        SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);

                        spikeDetectorViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        SetLayout(isFromDeserialize);
                        spikeDetectorViewModel.RefreshGui();
                        // Gui refresh and a statistics remeasure follow the array switch, with
                        // false as the argument.
                        spikeDetectorViewModel.RemeasureStatistics(false);
                        break;
                    }
                case EnStreamSettingsChangedAction.AverageFilterSettingsChanged:
                    {
                        // ignore
                        break;
                    }
                case EnStreamSettingsChangedAction.AverageFilterTriggerChanged:
                    {
                        // ignore
                        break;
                    }
                case EnStreamSettingsChangedAction.FilterSettingsChanged:
                    {
                        // ignore
                        break;
                    }
                case EnStreamSettingsChangedAction.SpikeDetectorSettingsChanged:
                    {
                        // ignore
                        break;
                    }
                case EnStreamSettingsChangedAction.ConfirmationRequested:
                    {
                        // ignore
                        break;
                    }
                case EnStreamSettingsChangedAction.StatusChanged:
                    {
                        // ignore
                        break;
                    }
                default:
                    {
                        // ignore
                        break;
                    }
            }
            // Set on every path, including the ignored actions.
            notifyOutPort = true;
        }


        /// <summary>
        /// Passes sample rate and ADC step factor of the stream to the timestamp display and updates the gain values.
        /// </summary>
        /// <param name="args"></param>
        private void UpdateElectrodeCooordinatesForVisualization(StreamSettingsChangedEventArgs args)
        {
            // The ADC step factor is the stream conversion factor divided by 1,000,000 as a
            // decimal; for example, 0.5 gives 0.0000005.
            var phui = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            if (phui != null)
            {
                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                // The overload then rebuilds the per-channel gains.
                UpdateElectrodeCooordinatesForVisualization();

            }
        }

        private void UpdateElectrodeCooordinatesForVisualization()
        {
            // Only the first stream settings of the first in-port is used. When it or its channel
            // map is null, the method returns and the earlier gains stay in place.
            var inPorts = Ports.GetDataInPorts();
            var inportStreamSettings = (SampledDataStreamSettings)inPorts[0].InPortStreamSettings[0];
            if (inportStreamSettings == null)
                return;

            #region GainFactors Stuff
            var channelStateMap = inportStreamSettings.ChannelStateMap;
            if (channelStateMap == null)
                return;

            var analogInfo = inportStreamSettings.InfoStream as InfoStreamAnalog;
            var cutoutDisplayViewModel = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel;
            // Each of the three view models gets a new ElectrodeGains, so channels deselected
            // since the last call lose their calibration.
            cutoutDisplayViewModel.GainValues = new ElectrodeGains();
            var tsDisplayViewModel = ((OfflineSpikeDetectorViewModel) spikeDetectorViewModel).SpikeTsDisplayViewModel;
            tsDisplayViewModel.GainValues = new ElectrodeGains();
            spikeDetectorViewModel.GainValues = new ElectrodeGains();

            foreach (var item in channelStateMap.ChannelIDs)
            {
                // Only selected channels get calibration entries: conversion factor divided by
                // 1e6, plus the channel offset, with the same values for all three view models.
                if (item.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    var infoChannel = analogInfo.Entities[item.Key];

                    cutoutDisplayViewModel.GainValues.CalibrationData[item.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                    tsDisplayViewModel.GainValues.CalibrationData[item.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                    spikeDetectorViewModel.GainValues.CalibrationData[item.Key] = new ChannelCalibrationData(infoChannel.ConversionFactor / 1e6, infoChannel.Offset);
                }
            }

            #endregion


        }

        /// <summary>
        /// Currently only for the input connectors: 
        /// set thresholds to automatic re-measuring after timer event and re-calculation
        /// </summary>
        /// <param name="doForAllArrays"></param>
        public override void RemeasureStatisticalValues(bool doForAllArrays)
        {
            // In analyzer mode null makes DoContinuousWork restart the window at the next packet;
            // in every other mode the window starts at the explorer view offset.
            switch (offlineSpikeDetectorMode)
            {
                case SpikeDetectorMode.Analyzer:
                    {
                        tsBeginStatEstimation = null;
                        break;
                    }
                default:
                    {
                        tsBeginStatEstimation = explorerXAxisOffset;
                        break;
                    }
            }
            
            EstimateStatisticalValues = true;
            forAllArrays = doForAllArrays;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="displayLayout"></param>
        protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout)
        {
            var spikeTsDisplayViewModel = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel;
            var spikeCutoutDisplayViewModel = ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel;

            // Sample rate and ADC step factor reach both displays only when the first in-port has
            // stream settings with a unit handler; gains then follow from its channel map.
            var dataInPorts = Ports.GetDataInPorts();
            if (dataInPorts[0].InPortStreamSettings.Count > 0)
            {
                var ss = ((SampledDataStreamSettings)dataInPorts[0].InPortStreamSettings[0]);
                if (ss.PhysicalUnitInfoHandler != null)
                {
                    spikeTsDisplayViewModel.ElectrodeSampleRate = ss.PhysicalUnitInfoHandler.GetSampleRate();
                    spikeCutoutDisplayViewModel.ElectrodeSampleRate = ss.PhysicalUnitInfoHandler.GetSampleRate();
                    spikeTsDisplayViewModel.ElectrodeAdcStepFactor = ss.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                    spikeCutoutDisplayViewModel.ElectrodeAdcStepFactor = ss.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
                    UpdateElectrodeCooordinatesForVisualization();
                }
            }



            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SetLayout(displayLayout);
            
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.SetLayout(displayLayout, ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SelectedArray, 1000);
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SetThresholds();
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).ThresholdDetectionStatusChanged();
            // The timestamp display is emptied after the layout change; the cutout display is not
            // cleared here.
            spikeTsDisplayViewModel.ClearAllData();
        }

        //FOR GUI-Bindings:
        /// <summary>
        /// 
        /// </summary>
        public override void RecalculateAndDrawSpikes()
        {
            // Only explorer mode recalculates, from entry 0 of rawDataPackets with fresh
            // per-channel state; it returns when no packet is held. Other modes do nothing.
            switch (offlineSpikeDetectorMode)
            {
                case SpikeDetectorMode.Explorer:
                    {
                        if (rawDataPackets.Count == 0)
                            return;

                        detectionDataStore.nextDetectionTimeStamp.Clear();
                        detectionDataStore.lastMeasuredValue.Clear();
                        foreach (var m in rawDataPackets[0].Data.Keys)
                        {
                            detectionDataStore.nextDetectionTimeStamp[m] = 0;
                            detectionDataStore.lastMeasuredValue[m] = null;
                        }

                        DetectSpikes(0, out var spikes, out var cutoutData, spikeDetectorViewModel.GainValues);
                        UpdateSpikeCutoutDisplay(spikes, cutoutData);    //since data is overwritten in this function, we don't need to replace the waveforms
                        break;
                    }
                default:
                    break;
            }
            
        }

        /// <summary>
        /// 
        /// </summary>
        public override void UpdateSpikeDetectorSettings()
        {
            // The change is announced from the timestamp out-port as a SettingsChanged event
            // before the channel info is rebuilt.
            var outPortTspkEvents = Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS);
            var args = new StreamSettingsChangedEventArgs(outPortTspkEvents.OutPortStreamSettings, outPortTspkEvents, EnStreamSettingsChangedAction.SettingsChanged);
            args.SourcePort.SendEvtStreamSettingsChanged(args);

            MakeInfoFromChannelStateMap();
            // The cutout axis spans 0 to 1e-3 times the sum of pre- and post-trigger; for example,
            // 1000 and 2000 give 0 to 3.
            var t = 1e-3m * (spikeDetectorViewModel.PreTrigger + spikeDetectorViewModel.PostTrigger);
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.SetXAxisRange(0, (double)t);
        }
        /// <summary>
        /// Stores offset and range for the analyzer axis and for estimation starts, then forwards
        /// the same event to both out-ports.
        /// </summary>
        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            explorerXAxisOffset = evtExplorerXAxisPosition.Offset;
            explorerXAxisRange = evtExplorerXAxisPosition.Range;

            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_WAVEFORMS).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
            Ports.GetDataOutPort(EnStreamType.BRANELOR_SPIKE_TIMESTAMPS).SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }

        /// <summary>
        /// Queued by ClearAllDisplays; empties the timestamp and cutout displays.
        /// </summary>
        void clearDisplays()
        {
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.ClearAllData();
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeCutoutDisplayViewModel.ClearAllData();
        }
        /// <summary>
        /// Queued on resume; shows 0 to explorerXAxisRange / 1e6, reading the range when it runs.
        /// </summary>
        void setXAxisDisplayView()
        {
            ((OfflineSpikeDetectorViewModel)spikeDetectorViewModel).SpikeTsDisplayViewModel.SetXAxisRange(0, (double)(explorerXAxisRange) / 1.0e6);
        }
    }
}
