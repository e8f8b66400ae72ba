/*
 * Provides an offline sweep analyzer that replays recorded data instead of live input. Explorer
 * callbacks drive the view model. A start clears the displays and disables the analyzer. Each data
 * or average packet is analyzed and plotted. A finish re-enables the analyzer and x-axis
 * manipulation. Stream-settings changes carrying a new layout rebuild the per-channel ROI map, and
 * clicks in the parameter display are sent out as time-set messages through a file-timing sync
 * port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonInstruments.CommonSweepAnalyzer;
using BranelorSDK.Core.ExtensionDefinitions;
using System.ComponentModel;
using BranelorSDK.Core.Streams;
using GalteLio.Parameter;
using BranelorSDK.Core.Instruments.Accessories;
using Branelor.MeaConfigurations;
using Branelor.DeviceTools;
using CaldaNor;
using Branelor.DataStream;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Instruments.Contracts;

namespace MellaNo.BravaNor
{
    [BranelorExtensionMetadata(UniqueName = "OfflineSweepAnalyzer",  
        Description = "Analyzes sweeps",
        DisplayName = "Sweep Analyzer",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "6BC79EEE-C383-4475-8AE9-F8BD26FDC780",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "MellaNo",
        Author = "Contoso Devices",
        Copyright = "(c) 2016 Contoso Devices. All rights reserved.",
        Url = "http://www.contoso.example",
        IconImagePath = "Resources/BravaNorIcon.png")]
    public class OfflineSweepAnalyzer : SweepAnalyzerBase
    {
        /// <summary>
        /// The arrayIndex argument is ignored: ROIs always come from the first entry of
        /// RoiDictionary, which OnMeaLayoutUpdated keeps as a single entry. First() throws if the
        /// dictionary is empty, so a layout must have populated it before this is called.
        /// </summary>
        protected override Dictionary<int, List<Roi>> GetRois(int arrayIndex)
        {
            return SweepAnalyzerSettings.RoiDictionary.First().Value.RoisPerChannel;
        }

        public OfflineSweepAnalyzer()
        {
            // Tracking starts disabled on both displays and is switched on only in
            // DoStartDataProcessing.
            isOfflineInstrument = true;

            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.EnableTracking = false;
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.EnableTracking = false;

            //offline mode: use sync settings for synchronization
            var syncChannelSettings = new SyncChannelSettings();
            // Registration must happen in the constructor so the click handler below always finds
            // a sync in-port.
            InitializeSyncPorts(syncChannelSettings);

            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SweepAnalyzerParameterZoomDisplayViewModel.evtParameterDisplayPointClicked += sweepAnalyzerViewModel_evtParameterDisplayPointClickedOffline;
        }

        protected override System.Windows.FrameworkElement LoadUI()
        {
            var newUserControl = new OfflineSweepAnalyzerUI();
            newUserControl.DataContext = sweepAnalyzerViewModel;
            newUserControl.SweepAnalyzerDisplay.DataContext = sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel;
            newUserControl.SweepAnalyzerParameterDisplay.DataContext = sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel;

            return newUserControl;
        }

        protected override void HandleExplorerDataPacket(DataEventArgs data)
        {
            // When the cast fails, the switch receives null, so both non-segment packets and
            // average packets fall through to the default branch.
            switch (data as DataSegmentEventArgs)
            {
                case DataSegmentEventArgs dataSegmentEventArgs:
                    DataSegment<int> segment = dataSegmentEventArgs.Segment;

                    AnalyzeAndPlotData(segment);
                    break;
                default:
                    // Packets that are neither segments nor averages are ignored.
                    if (!(data is DataAverageEventArgs dataAverageEventArgs))
                    {
                        return;
                    }

                    // Average data is first converted to a segment so that both packet kinds share
                    // the same analysis and plotting path.
                    DataSegment<int> averageSegment = MakeSegmentDataFromAverageData(dataAverageEventArgs);

                    AnalyzeAndPlotData(averageSegment);
                    break;
            }
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            sweepAnalyzerViewModel.IsEnabled = false;   //disable because we are not in the last segment

            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.EnableTracking = false;
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.EnableTracking = false;

            // Clearing both displays on every start keeps plots from a previous replay from mixing
            // with new data.
            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.ClearAllData();
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.ClearAllData();
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Offset and range are divided by 1E+06 before use; for example, Offset 2,000,000 and
            // Range 500,000 give an x-axis from 2.0 to 2.5.
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1E+06, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1E+06);
        }

        protected override void HandleExplorerFinished()
        {
            sweepAnalyzerViewModel.IsEnabled = true;    //enable, because we are in the last segment now

            //re-enable the parameter-display because in offline mode
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SweepAnalyzerParameterZoomDisplayViewModel.AllowXAxisManipulations = true;
        }

        #region InPortUpdate
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.NewMaster:
                case EnStreamSettingsChangedAction.NewConnectionNewMaster:
                case EnStreamSettingsChangedAction.NewMasterConcurrently:
                case EnStreamSettingsChangedAction.NewMeaLayout:
                    // The ROI map is rebuilt for the new layout before the base handler runs, so
                    // the base class works with ROIs that match the new electrodes.
                    OnMeaLayoutUpdated(args.StreamSettings.MeaLayout, args.StreamSettings.SelectedArrayIndex);
                    break;
            }

            base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
        }
        #endregion //InPortUpdate

        #region synchronization (EXPERIMENTAL!)
        private void InitializeSyncPorts(SyncChannelSettings syncChannelSettings)
        {
            // The port is added first and then looked up again, so the settings object holds the
            // instance actually registered with SyncPorts.
            SyncPorts.AddSyncInPort(this, syncChannelSettings, SyncPort.EnSyncChannelType.File, SyncPort.EnSyncPortType.Timing);
            syncChannelSettings.SetOwnPort(SyncPorts.GetSyncInPort(syncChannelSettings));
        }

        private void sweepAnalyzerViewModel_evtParameterDisplayPointClickedOffline(long timeRelative)
        {
            SyncPort syncData = SyncPorts.GetSyncInPort();
            // A click becomes a Set message carrying the clicked relative time, which is passed to
            // the sync in-port's message handler.
            SyncMessageEventArgs syncMessage = new SyncMessageEventArgs(syncData, EnSyncMessageAction.Set);
            syncMessage.TimeRelative = timeRelative;

            syncData.OnEvtInPortMessage(syncMessage);
        }
        #endregion //synchronization

        private void OnMeaLayoutUpdated(MeaLayout meaLayout, int arrayIndex)
        {
            // Decides whether existing ROIs can be carried over to the new layout. They are kept
            // only when the new hardware IDs are the old ones shifted by one constant offset.
            bool hasSameConfiguration = false;

            //just required to suppress a warning that serialNumber can be not initialized
            string serialNumber = "";

            List<int> hardwareIDsOfMEA = new List<int>();
            // A null layout leaves the current ROI settings untouched.
            if (meaLayout != null)
            {
                if (meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null)
                {
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(meaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex)))   //Hack for multilinear ME2100-system
                    {
                        serialNumber = meaLayout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
                        hardwareIDsOfMEA = meaLayout.GetHardwareIDsForArray(arrayIndex);
                    }
                    else
                    {
                        // In multilinear layouts whose array name fails the ME2100 serial check,
                        // the serial becomes "DummySerial" and the ID list is empty. Because of
                        // the Count > 0 check below, this always produces fresh ROIs.
                        serialNumber = "DummySerial";
                        hardwareIDsOfMEA = new List<int> { };
                    }
                }
                else
                {
                    if (meaLayout.GetNumberOfArrays() > 1)
                    {
                        serialNumber = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
                        hardwareIDsOfMEA = meaLayout.GetHardwareIDsForArray(arrayIndex);
                    }
                    else
                    {
                        serialNumber = meaLayout.MeaID;
                        hardwareIDsOfMEA = meaLayout.GetAvailableElectrodeHardwareIDs();
                    }
                }
            }
            else
            {
                return;
            }

            List<int> oldHardwareIDs = null;
            int delta = 0;

            bool hardwareIDsExist = SweepAnalyzerSettings.RoiDictionary.Any();
            if (hardwareIDsExist)
            {
                oldHardwareIDs = SweepAnalyzerSettings.RoiDictionary.First().Value.RoisPerChannel.Keys.ToList();

                // Counts must match and be non-zero; otherwise the sorted pairwise comparison
                // below is not attempted.
                if (hardwareIDsOfMEA.Count == oldHardwareIDs.Count && hardwareIDsOfMEA.Count > 0)
                {
                    hardwareIDsOfMEA.Sort();
                    oldHardwareIDs.Sort();

                    hasSameConfiguration = true;
                    // Both lists are sorted, so delta is the gap between the smallest IDs. For
                    // example, old {10,11,12} and new {20,21,22} give delta 10 at every index. Old
                    // {10,11,13} fails at the last pair, since 22-13 is 9 and not 10.
                    delta = hardwareIDsOfMEA.First() - oldHardwareIDs.First();

                    for (int i = 0; i < hardwareIDsOfMEA.Count; i++)
                    {
                        if (hardwareIDsOfMEA[i] - oldHardwareIDs[i] != delta)
                        {
                            hasSameConfiguration = false;
                            break;
                        }
                    }
                }
            }

            if (hardwareIDsExist && hasSameConfiguration)
            {
                var roiDictionary = new Dictionary<int, List<Roi>>();

                foreach (var hardwareID in oldHardwareIDs)
                {
                    // Each old channel's ROI list is moved to its shifted ID, so in the example
                    // above the ROIs of 10 go to 20.
                    roiDictionary.Add(hardwareID + delta, SweepAnalyzerSettings.RoiDictionary.First().Value.RoisPerChannel[hardwareID]);
                }

                // Either branch replaces the whole dictionary with one entry keyed by the current
                // serial, dropping any other arrays' maps.
                SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>(){ { serialNumber, new RoiMap(){ RoisPerChannel = roiDictionary } } };
            }
            else
            {
                SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, RoiMap>() { { serialNumber,
                        new RoiMap() { RoisPerChannel = Roi.MakeRois(SweepAnalyzerSettings.NumberOfRois, hardwareIDsOfMEA) } } };
            }

            SweepAnalyzerSettings.IsMultiLinearLayout = meaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;
            SweepAnalyzerSettings.IsMultiWellLayout = meaLayout.GetNumberOfArrays() > 1;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Tracking is enabled here because the constructor and HandleExplorerStarted turn it
            // off.
            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.EnableTracking = true;
            sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.EnableTracking = true;

            return base.DoStartDataProcessing(args);
        }

    }
}
