/*
 * Cuts sampled data into sweeps around trigger events and averages them, working in one of two
 * modes. The constructor and DoStartDataProcessing set Analyzer mode, where SendData passes
 * results to the base outputs. HandleExplorerStarted sets Explorer mode: it resets the averagers
 * and cached inputs, and HandleExplorerDataPacket then pairs the latest data packet with the
 * latest event timestamps and cuts one segment per event. In Explorer mode, results go to internal
 * ports and are plotted. The two stop-packet handlers use progressHandler to send stop packets on
 * the sweep and average outputs after the data and trigger inputs have stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonInstruments;
using CommonInstruments.CommonSweeps;
using AlvaLio.SweepsDisplay;
using WelraTra.Helper;
using GalteLio.InstrumentManagement;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Instruments.Accessories;
using BranelorSDK.Core.Instruments.Contracts;
using BranelorSDK.Core.Instruments.TriggerHandling;
using BranelorSDK.Core.Streams;
using Branelor.DataStream;
using CaldaNor;

namespace MellaNo.ZaltaNex
{
    [BranelorExtensionMetadata(UniqueName = "OfflineSweeps",
                          Description = "Generate sweeps from raw data input",
                          DisplayName = "Sweeps",
                          DeviceCategory = "None",
                          PaletteCategory = "General",
                          Guid = "AA4D6BB9-E13D-4DFE-9081-D5E8B9A7A647",
                          OperationMode = "Analyzer",
                          VersionMajor = 1,
                          VersionMinor = 0,
                          VersionPatchLevel = 0,
                          VersionBuild = "0",
                          ReleaseTag = "Public",
                          StatusTag = "Standard",
                          Cardinality = "Multiple",
                          BundleName = "MellaNo",
                          Author = "Example Instruments Ltd.",
                          Copyright = "(c) 2023 Example Instruments Ltd. All rights reserved.",
                          Url = "http://www.instruments.example",
                          IconImagePath = "Resources/SweepsIcon.png")]
    public class OfflineSweeps : SweepsBase
    {
        /// <summary>
        /// Chooses where SendData routes results and whether PlotData draws anything.
        /// </summary>
        private enum SweepsMode
        {
            Explorer,
            Analyzer
        }

        /// <summary>
        /// Shared by both SendData overloads and PlotData; Explorer mode lasts from
        /// HandleExplorerStarted until the next DoStartDataProcessing.
        /// </summary>
        private SweepsMode offlineSweepsMode;
        /// <summary>
        /// Latest data packet seen in Explorer mode; segmenting needs both cached inputs, and both
        /// are cleared when an Explorer run starts.
        /// </summary>
        private DataPacketEventArgs dataPacketEventArgs;
        private DictionaryEventTimestampsEventArgs dictionaryEventTimestampsEventArgs;

        /// <summary>
        /// The sweeps display shows only the overlay selector, while the average display shows
        /// export and the mean plus/minus standard deviation options.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {

            var sweepsUserControl = new OfflineSweepsUI
            {
                DataContext = sweepsViewModel
            };
            sweepsUserControl.SweepsDisplay.DataContext = sweepsViewModel.SweepsDisplayViewModel;
            sweepsUserControl.AverageDisplay.DataContext = sweepsViewModel.AverageDisplayViewModel;

            sweepsUserControl.SweepsDisplay.OverlayComboBox.Visibility = Visibility.Visible;
            sweepsUserControl.SweepsDisplay.CheckBoxShowAverage.Visibility = Visibility.Collapsed;
            sweepsUserControl.SweepsDisplay.ButtonExport.Visibility = Visibility.Collapsed;
            sweepsUserControl.SweepsDisplay.CheckBoxOverviewShowMeanPlusMinusStdDev.Visibility = Visibility.Collapsed;
            sweepsUserControl.SweepsDisplay.CheckBoxZoomShowMeanPlusMinusStdDev.Visibility = Visibility.Collapsed;

            sweepsUserControl.AverageDisplay.OverlayComboBox.Visibility = Visibility.Collapsed;
            sweepsUserControl.AverageDisplay.CheckBoxShowAverage.Visibility = Visibility.Collapsed;
            sweepsUserControl.AverageDisplay.ButtonExport.Visibility = Visibility.Visible;
            sweepsUserControl.AverageDisplay.CheckBoxOverviewShowMeanPlusMinusStdDev.Visibility = Visibility.Visible;
            sweepsUserControl.AverageDisplay.CheckBoxZoomShowMeanPlusMinusStdDev.Visibility = Visibility.Visible;

            return sweepsUserControl;
        }
        public OfflineSweeps() : base()
        {
            isOfflineInstrument = true;
            offlineSweepsMode = SweepsMode.Analyzer;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Resets the mode so an earlier Explorer run does not keep sending output to the
            // internal ports.
            offlineSweepsMode = SweepsMode.Analyzer;
            return base.DoStartDataProcessing(args);
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (dataEventArgs is StopPacketEventsArgs)
            {
                // If there is no trigger input, or the trigger stream has already stopped, this
                // data stop is the last one, so both outputs are stopped. The check runs before
                // this stream is marked finished.
                if (GetTriggerInPortStreamSettings() == null || progressHandler.IsStreamFinished(GetTriggerInPortStreamSettings().StreamID))
                {
                    Ports.GetDataOutPort(sweepStreamSettings.StreamID.StreamType, sweepStreamSettings.StreamID.SpecificType)
                        .SendEvtStopPacket(new StopPacketEventsArgs(sweepStreamSettings.StreamID));
                    Ports.GetDataOutPort(averageStreamSettings.StreamID.StreamType, averageStreamSettings.StreamID.SpecificType)
                        .SendEvtStopPacket(new StopPacketEventsArgs(averageStreamSettings.StreamID));
                }
                progressHandler.SetStreamFinished(dataEventArgs.StreamID);
            }
        }
        /// <summary>
        /// Mirror of DoContinuousWork for the trigger input: the data input's state decides whether
        /// the outputs are stopped.
        /// </summary>
        protected override void DoTriggeredWork(int triggerIndex, DataEventArgs data)
        {
            if (data is StopPacketEventsArgs)
            {
                if (GetInPortStreamSettings() == null || progressHandler.IsStreamFinished(GetInPortStreamSettings().StreamID))
                {
                    Ports.GetDataOutPort(sweepStreamSettings.StreamID.StreamType, sweepStreamSettings.StreamID.SpecificType)
                        .SendEvtStopPacket(new StopPacketEventsArgs(sweepStreamSettings.StreamID));
                    Ports.GetDataOutPort(averageStreamSettings.StreamID.StreamType, averageStreamSettings.StreamID.SpecificType)
                        .SendEvtStopPacket(new StopPacketEventsArgs(averageStreamSettings.StreamID));
                }
                progressHandler.SetStreamFinished(data.StreamID);
                // Returns early, so the stop packet never reaches base.DoTriggeredWork.
                return;
            }
            base.DoTriggeredWork(triggerIndex, data);
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            offlineSweepsMode = SweepsMode.Explorer;

            // Clears pairs from a previous run so a stale packet is not matched with new events.
            dataPacketEventArgs = null;
            dictionaryEventTimestampsEventArgs = null;

            // Linear and Moving averaging get one fresh Averager per key of
            // mapChannelIdToSegmentId, built with the configured window count; any other type
            // leaves no averagers.
            switch (SweepsSettings.AverageSettings.AverageType)
            {
                case CommonInstruments.CommonSweeps.AverageType.Linear:
                case CommonInstruments.CommonSweeps.AverageType.Moving:
                    averagerDictionary = new Dictionary<int, Averager>();
                    foreach (var triggerIndex in mapChannelIdToSegmentId.Keys)
                        averagerDictionary.Add(triggerIndex, new Averager(SweepsSettings.AverageSettings.AverageType, SweepsSettings.AverageSettings.NumberOfAverageWindows));
                    break;
                default:
                    averagerDictionary = null;
                    break;
            }

            ResetGui();
        }

        protected override void HandleExplorerFinished()
        {
            // Signals the end of the Explorer run through the internal port.
            Ports.GetDataOutPort(EnStreamType.INSTRUMENT_INTERNAL, EnStreamSpecificType.INTERNAL_INTERNAL).SendEvtExplorerFinished();
        }

        protected override void HandleExplorerDataPacket(DataEventArgs args)
        {
            // Each arrival replaces the cached value of its kind. Neither is cleared after
            // processing, so a later packet of either kind is matched again with the stored other
            // one.
            if (args is DataPacketEventArgs dpe)
                dataPacketEventArgs = dpe;
            else if (args is DictionaryEventTimestampsEventArgs dete)
                dictionaryEventTimestampsEventArgs = dete;

            if (dataPacketEventArgs != null && dictionaryEventTimestampsEventArgs != null)
            {
                var channels = dataPacketEventArgs.DataPacket.Data.Keys.ToList();
                var infoChannels = ((InfoStreamAnalog)GetInPortStreamSettings().InfoStream).Entities;
                // Only the first group ID is used to pick the trigger, even if the packet spans
                // several groups.
                var groupIDs = channels.Select(x => infoChannels.GetItem(x).GroupID).Distinct().ToList();

                // search for the trigger
                var idx = GetTriggerIndex(groupIDs.First());
                var tracker = triggerSetups[idx];
                // Events are looked up by the start event entity of the trigger's first
                // configuration.
                var triggerEvents = dictionaryEventTimestampsEventArgs.Events[tracker.TriggerConfig1.EventEntityIDStart];

                var srSettings = (SampledDataStreamSettings)GetInPortStreamSettings();
                var sampleRate = srSettings.PhysicalUnitInfoHandler.GetSampleRate();
                // Sample spacing in the microsecond time base, truncated to an integer; for
                // example, 10000 Hz gives 100, and 30000 Hz gives 33.
                var sampleInterval = (int)(1e6M / sampleRate);

                // Without events for this trigger, nothing is segmented.
                if (triggerEvents == null)
                    return;

                // for every event find the packet and segment the data
                foreach (var evActive in triggerEvents)
                {
                    // create segment for every event
                    var triggerTime = evActive.TimeStamp;
                    // Pre- and post-trigger times in milliseconds become microseconds. For
                    // example, a trigger at 5,000,000 with 100 ms pre and 400 ms post gives a
                    // window from 4,900,000 to 5,400,000.
                    var tMin = triggerTime - (tracker.TriggerConfig1.PreTriggerTimeMilliSec * 1000L);
                    var tMax = triggerTime + (tracker.TriggerConfig1.PostTriggerTimeMilliSec * 1000L);

                    var tMinPacket = dataPacketEventArgs.DataPacket.From;
                    // The packet end is derived from the first channel's sample count; for
                    // example, From 4,000,000 with 20000 samples at 100 gives 6,000,000.
                    var tMaxPacket = dataPacketEventArgs.DataPacket.From + dataPacketEventArgs.DataPacket.Data.Values.First().Data.Length * sampleInterval;

                    // Events whose window is not fully inside the packet are skipped, not cut
                    // partially.
                    if (tMinPacket > tMin || tMax > tMaxPacket)  // the segment is OUT of the packet
                        continue;

                    var chunks = new Dictionary<int, DataChunk<int>>();
                    foreach (var chunk in dataPacketEventArgs.DataPacket.Data.Values)  // for each channel
                    {
                        // With the numbers above, iMin is (4,900,000 - 4,000,000) / 100 = 9000 and
                        // iMax is 14000, so 5000 samples are copied, with iMax excluded.
                        int iMin = (int)((tMin - tMinPacket) / sampleInterval);
                        int iMax = (int)((tMax - tMinPacket) / sampleInterval);
                        int[] dataSegment = new int[iMax - iMin];
                        for (long i = iMin; i < iMax; i++)
                            dataSegment[i - iMin] = chunk.Data[i];

                        // Each channel's chunk keeps its channel ID and is stamped with the
                        // trigger time rather than tMin.
                        chunks.Add(chunk.ID, new DataChunk<int>(chunk.ID, triggerTime, false, dataSegment));
                    }

                    // Chunks is empty only when the packet has no channels.
                    if (chunks.Any())
                    {
                        var dataSegment = new RawDataPacket<int>(tMin, tMax, chunks);
                        HandleDataPacket(idx, dataSegment);
                        // The counter increases and the notification fires even when
                        // HandleDataPacket filters the segment out.
                        sweepsViewModel.IncrementSweepCounter(idx);
                        OnEvtSweepNotification(new SweepNotificationEventArgs(sweepsViewModel.GetSweepCounter(idx), ID, idx));
                    }
                }

            }
        }

        /// <summary>
        /// Forwards the packet only if its channels belong to the trigger's group. Multi-linear
        /// layouts compare by serial number, and other layouts compare by array number; in both
        /// cases only the first distinct value is checked.
        /// </summary>
        protected override void HandleDataPacket(int triggerIndex, RawDataPacket<int> rawDataPacket)
        {
            var channels = rawDataPacket.Data.Keys.ToList();

            var meaLayout = GetInPortStreamSettings().MeaLayout;
            var multiLinearLayoutInfo = meaLayout.MultiWellInfo.MultiLinearLayoutInfo;
            if (multiLinearLayoutInfo != null)
            {
                var serialNumbers = channels.Select(multiLinearLayoutInfo.GetSerialNumberForHwID).Distinct().ToList();
                if (GetSerialNumber(GetGroupID(triggerIndex)) == serialNumbers.First())
                    base.HandleDataPacket(triggerIndex, channels, rawDataPacket);
                // Returns so multi-linear layouts never reach the array comparison below.
                return;
            }

            var chambers = channels.Select(x => meaLayout.GetArrayFromHardwareID(x)).Distinct().ToList();
            if (GetGroupID(triggerIndex) == chambers.First())
                base.HandleDataPacket(triggerIndex, channels, rawDataPacket);
        }

        protected override void SendData(long to, DataSegment<int> dataSegment)
        {
            // Analyzer mode uses the normal outputs; Explorer mode wraps the segment for the sweep
            // stream and sends it to the internal port.
            if (offlineSweepsMode == SweepsMode.Analyzer)
                base.SendData(to, dataSegment);
            else
            {
                var args = new DataSegmentEventArgs(sweepStreamSettings.StreamID, dataSegment);
                Ports.GetDataOutPort(EnStreamType.INSTRUMENT_INTERNAL).SendEvtExplorerDatapacket(args);
            }
        }

        protected override void SendData(long to, DataAverage<int> dataAverage)
        {
            if (offlineSweepsMode == SweepsMode.Analyzer)
                base.SendData(to, dataAverage);
            else
            {
                var args = new DataAverageEventArgs(averageStreamSettings.StreamID, dataAverage);
                // Averages go to the separate internal average port, tagged with the average
                // stream ID.
                Ports.GetDataOutPort(EnStreamType.INSTRUMENT_INTERNAL_AVERAGE).SendEvtExplorerDatapacket(args);
            }
        }

        protected override void PlotData(int hwid, DataSegment<int> dataSegment, DataAverage<int> dataAverage)
        {
            // Drawing happens only in Explorer mode while the instrument window is open.
            if (!Settings.IsInstrumentWindowOpen || offlineSweepsMode != SweepsMode.Explorer)
                return;

            // Queues the update on the UI thread without waiting for it.
            UIAction.BeginInvoke(() =>
            {
                SweepsDisplayViewModel sweepsDisplay = sweepsViewModel.SweepsDisplayViewModel;
                // The hardware ID argument is used directly as the trigger index for the sweeps
                // display.
                var triggerIndex = hwid;
                sweepsDisplay.AddSegmentData(triggerIndex, dataSegment);
                // A null average only skips the average display; the segment is still drawn.
                if (dataAverage != null)
                    sweepsViewModel.AverageDisplayViewModel.AddAverageData(hwid, dataAverage);
            });
        }
    }
}
