/*
 * Replays recorded spike timestamps through burst detection and shows the results. Each spike
 * packet goes to the burst detector for its channel, which is flushed after every packet, and to
 * the network burst detector for the channel's group, which only collects timestamps. When a
 * replay starts, the displays are disabled and cleared and the detectors are reset and
 * reconfigured. When it ends, the channel detectors finish, the network detectors analyze
 * everything they collected, and the view is enabled again. Display tracking is off after
 * construction and after a replay starts, and is switched on only when data processing starts.
 */
using CommonInstruments.CommonBurstAnalyzer;
using AlvaLio.BurstAnalyzerDisplay;
using AlvaLio.BurstAnalyzerParameterDisplay;
using AlvaLio.NetworkBurstAnalyzerParameterDisplay;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments.Accessories;
using Branelor.DataStream;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Ports;
using CaldaNor;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MellaNo.SolmeNia
{
    [BranelorExtensionMetadata(
  UniqueName = "OfflineBurstAnalyzer",
  Description = "Analyzes bursts",
  DisplayName = "Burst Analyzer",
  DeviceCategory = "None",
  PaletteCategory = "Neuro",
  Guid = "DDCAB73F-8B9F-469E-9500-484BB222DE54",
  OperationMode = "Analyzer",
  VersionMajor = 1,
  VersionMinor = 0,
  VersionPatchLevel = 0,
  VersionBuild = "0",
  ReleaseTag = "Public",
  StatusTag = "Standard",
  Cardinality = "Multiple",
  BundleName = "MellaNo",
  Author = "Example Instruments",
  Copyright = "(c) 2016 Example Instruments. All rights reserved.",
  Url = "http://www.instruments.example",
  IconImagePath = "Resources/SolmeNiaIcon.png"
  )]
    public class OfflineBurstAnalyzer : BurstAnalyzerBase
    {
        #region Public Methods

        /// <summary>
        /// arrayIndex is ignored, so every caller gets the first settings entry; First() throws
        /// InvalidOperationException if the collection is empty.
        /// </summary>
        public override BurstDetectorSettings GetDetectorSettings(int arrayIndex)
        {
            return BurstAnalyzerSettings.DetectorSettings.First().Value;
        }

        /// <summary>
        /// Like GetDetectorSettings, arrayIndex is ignored and the first entry is returned, so one
        /// network setting applies to every group.
        /// </summary>
        public override NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex)
        {
            return BurstAnalyzerSettings.NetworkBurstDetectorSettings.First().Value;
        }


        #endregion

        public OfflineBurstAnalyzer()
        {
            // Makes HandleExplorerStarted pick the 1 * 1000000 packet duration.
            isOfflineInstrument = true;

 
            //for Offline instrument set IsTrackingEnabled = False !!!
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.EnableTracking = false;
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.EnableTracking = false;


        }

        #region Framework Implementation

        /// <summary>
        /// The root view is bound to the whole view model, while each child display is bound to its
        /// own sub view model.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var ownerView = new OfflineBurstAnalyzerUI
            {
                DataContext = burstAnalyzerViewModel
            };

            ownerView.BurstAnalyzerDisplay.DataContext = burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel;
            ownerView.BurstAnalyzerParameterDisplay.DataContext = burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel;
            ownerView.NetworkBurstAnalyzerParameterDisplay.DataContext = burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel;


            // Export requests raised by the view model reach
            // BurstAnalyzerViewModelOnEvtExportResults through this subscription.
            burstAnalyzerViewModel.EvtExportResults += BurstAnalyzerViewModelOnEvtExportResults;
 
            return ownerView;
        }




        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // Packets that are not spike timestamps are ignored and leave packetDuration and the
            // stored packet bounds unchanged.
            var eventArgs = dataEventArgs as SpikeTimestampsEventArgs;
            if (eventArgs == null)
                return;

            // For example, From 2,000,000 and To 3,000,000 give a packetDuration of 1,000,000,
            // replacing the default set at replay start.
            packetDuration = eventArgs.Timestamp.To - eventArgs.Timestamp.From;

            var infoStreamIndex = eventArgs.Timestamp.ID;
            // Copied to an array once because the same timestamps are passed to the display and to
            // both detectors.
            var streamTimestamps = eventArgs.Timestamp.TimeStamps.ToArray();

            if (streamTimestamps.Length > 0)
            {
              
                //for view measurement results
                DisplaySpikeData(infoStreamIndex, streamTimestamps);
                // The channel's group comes from the in-port info stream entity for this index; a
                // group with no network detector is skipped.
                var groupIndex =
                   ((InfoStreamTimeStamp)GetInPortStreamSettings().InfoStream).Entities.GetItem(infoStreamIndex).GroupID;
                if (networkBurstDetectors.ContainsKey(groupIndex))
                {
                    networkBurstDetectors[groupIndex].AddTimeStamps(infoStreamIndex, streamTimestamps);
                }

                if (burstDetectors.ContainsKey(infoStreamIndex))
                {
                    // The detector's current time is set to the packet start before the timestamps
                    // are added, and Flush then runs on every non-empty packet.
                    burstDetectors[infoStreamIndex].SetCurrentTimestamp(eventArgs.Timestamp.From);
                    burstDetectors[infoStreamIndex].AddTimestamps(streamTimestamps);
                    burstDetectors[infoStreamIndex].Flush();
                }
            }

            // Stored even for empty packets, so after the replay currentPacketTo holds the end of
            // the last spike packet.
            currentPacketFrom = eventArgs.Timestamp.From;
            currentPacketTo = eventArgs.Timestamp.To;
        }

        /// <summary>
        /// Views are disabled and cleared first, then ResetDetectors runs, then
        /// UpdateDetectorSettings applies the current settings.
        /// </summary>
        protected override void HandleExplorerStarted(long startTime)
        {
            
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.EnableTracking = false;
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.EnableTracking = false;
            burstAnalyzerViewModel.IsEnabled = false;
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearAllData();
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.ClearAllData();
            burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.ClearAllData();
 
            ResetDetectors();

 
            UpdateDetectorSettings();

 
            if (isOfflineInstrument)
            {
                // Starting value only; the first spike packet overwrites it with its own To minus
                // From.
                packetDuration = 1 * 1000000;
            }
            else
            {
                packetDuration = 100000;
            }
          
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Offset and Offset + Range are divided by 1e6, so Offset 5,000,000 and Range
            // 2,000,000 give 5 to 7; the next two lines give the same range to the other displays.
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
            burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);


        }

        protected override void HandleExplorerFinished()
        {
            // Network bursts are analysed once, after the replay, using the last spike packet's
            // end and duration. Single-channel detectors were flushed per packet; their last
            // bursts end with the replay.
            foreach (var burstDetector in burstDetectors.Values)
                burstDetector.Finish();
            // SetCurrentTimestamp must come before AnalyzeCollectedBursts, which is followed by
            // Flush.
            foreach (var networkBurstDetector in networkBurstDetectors.Values)
            {
                networkBurstDetector.SetCurrentTimestamp(currentPacketTo, packetDuration);
                networkBurstDetector.AnalyzeCollectedBursts();
                networkBurstDetector.Flush();
            }

            // Enabled only after every detector has finished, so the user cannot edit or zoom
            // while results are incomplete.
            burstAnalyzerViewModel.IsEnabled = true;
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.BurstAnalyzerZoomDisplayViewModel.AllowXAxisManipulations = true;
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.BurstAnalyzerParameterZoomDisplayViewModel.AllowXAxisManipulations = true;
            burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.AllowXAxisManipulations = true;
         
        }


        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
           
                // Tracking is on only while processing runs; the next HandleExplorerStarted
                // switches it off again.
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.EnableTracking = true;
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.EnableTracking = true;
              
           
            return base.DoStartDataProcessing(args);
        }


        #endregion
    }
}
