using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using AlvaLio.BurstAnalyzerDisplay;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using CaldaNor;
using GalteLio.Parameter;
using WelraTra.Helper;
using WpfTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Base of the burst analyzers: spike timestamps come in; one <see cref="BurstDetector"/> per
    /// timestamp entity finds the bursts of its channel and one <see cref="NetworkBurstDetector"/>
    /// per timestamp group (well) its network bursts. Spikes, bursts and network bursts go to the
    /// burst display, the parameters of finished bursts to the parameter displays, and the results
    /// (<see cref="BurstResults"/>) can be exported.
    /// </summary>
    public abstract class BurstAnalyzerBase : TimeStampAnalyzerBase
    {
        protected readonly BurstAnalyzerViewModelBase burstAnalyzerViewModel;
        protected readonly BurstResults burstResults = new BurstResults();

        /// <summary>
        /// The burst detectors by timestamp entity ID.
        /// </summary>
        protected readonly Dictionary<int, BurstDetector> burstDetectors = new Dictionary<int, BurstDetector>();

        /// <summary>
        /// The network burst detectors by timestamp group ID (array index).
        /// </summary>
        protected readonly Dictionary<int, NetworkBurstDetector> networkBurstDetectors = new Dictionary<int, NetworkBurstDetector>();

        /// <summary>
        /// Bounds (µs) of the latest spike packet and its length.
        /// </summary>
        protected long currentPacketFrom;
        protected long currentPacketTo;
        protected long packetDuration;

        private int selectedArrayIndex;
        private long analysisStart;

        protected BurstAnalyzerBase()
        {
            Settings = new BurstAnalyzerSettings();
            burstAnalyzerViewModel = new BurstAnalyzerViewModelBase(this);
        }

        public BurstAnalyzerSettings BurstAnalyzerSettings
        {
            get => (BurstAnalyzerSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// The burst detection parameters of an array.
        /// </summary>
        public abstract BurstDetectorSettings GetDetectorSettings(int arrayIndex);

        /// <summary>
        /// The network burst detection parameters of an array.
        /// </summary>
        public abstract NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex);

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = BurstAnalyzerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out BurstAnalyzerSettings settings);
            if (settings != null)
            {
                BurstAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                burstAnalyzerViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                UIAction.Invoke(() => burstAnalyzerViewModel.SetDisplaySettings(settings));
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            burstAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Shows the selected array (the first one where the layout has no such array).
        /// </summary>
        protected override void ShowLayout(MeaLayout meaLayout, int arrayIndex)
        {
            selectedArrayIndex = arrayIndex < meaLayout.GetNumberOfArrays() ? arrayIndex : 0;
            int shownArrayIndex = selectedArrayIndex;
            UIAction.Invoke(() => burstAnalyzerViewModel.SetLayout(true, shownArrayIndex, meaLayout));
        }

        /// <summary>
        /// Counts the spikes of a timestamp entity and shows them in the burst display.
        /// </summary>
        protected void DisplaySpikeData(int timeStampID, TimeStamp[] timestamps)
        {
            if (timestamps.Length == 0 || !timeStampIdToHwId.TryGetValue(timeStampID, out int hardwareID))
            {
                return;
            }
            burstResults.AddSpikes(hardwareID, timestamps.Length);
            UIAction.BeginInvoke(() => burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendSpikeData(hardwareID, timestamps));
        }

        /// <summary>
        /// Drops the detectors and the results of the last analysis.
        /// </summary>
        protected void ResetDetectors()
        {
            foreach (BurstDetector detector in burstDetectors.Values)
            {
                detector.EvtBurst -= OnBurst;
            }
            foreach (NetworkBurstDetector detector in networkBurstDetectors.Values)
            {
                detector.EvtNetworkBursts -= OnNetworkBursts;
            }
            burstDetectors.Clear();
            networkBurstDetectors.Clear();
            burstResults.Clear();
        }

        /// <summary>
        /// Makes a burst detector for every timestamp entity of the incoming stream and a network
        /// burst detector for every group, with the parameters of its array.
        /// </summary>
        protected void UpdateDetectorSettings()
        {
            if (!(GetInPortStreamSettings()?.InfoStream is InfoStreamTimeStamp timestamps))
            {
                return;
            }
            ResetDetectors();
            foreach (InfoTimeStamp entity in timestamps.Entities)
            {
                var detector = new BurstDetector(entity.ID, GetDetectorSettings(entity.GroupID));
                detector.EvtBurst += OnBurst;
                burstDetectors[entity.ID] = detector;
            }
            foreach (int groupID in timestamps.Entities.Select(e => e.GroupID).Distinct())
            {
                var detector = new NetworkBurstDetector(groupID, GetDetectorSettings(groupID), GetNetworkBurstDetectorSettings(groupID));
                detector.EvtNetworkBursts += OnNetworkBursts;
                networkBurstDetectors[groupID] = detector;
            }
        }

        /// <summary>
        /// Starts the analysis of the dispatched data with new detectors and empty displays.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            UpdateDetectorSettings();
            analysisStart = args.StartTimeStamp;
            currentPacketTo = args.StartTimeStamp;
            UIAction.Invoke(() =>
            {
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearAllData();
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.ClearAllData();
                burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.ClearAllData();
            });
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Detects the bursts of the dispatched spikes packet by packet; the stop packet ends the
        /// data: the last bursts are finished and the network bursts of the whole run found.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (IsDataAcquisitionCanceled)
            {
                return;
            }
            if (dataEventArgs is StopPacketEventsArgs)
            {
                foreach (BurstDetector burstDetector in burstDetectors.Values)
                {
                    burstDetector.Finish();
                }
                foreach (NetworkBurstDetector networkBurstDetector in networkBurstDetectors.Values)
                {
                    networkBurstDetector.SetCurrentTimestamp(currentPacketTo, currentPacketTo - analysisStart);
                    networkBurstDetector.AnalyzeCollectedBursts();
                    networkBurstDetector.Flush();
                }
                return;
            }
            if (!(dataEventArgs is SpikeTimestampsEventArgs spikes))
            {
                return;
            }
            int id = spikes.Timestamp.ID;
            TimeStamp[] timestamps = spikes.Timestamp.TimeStamps;
            DisplaySpikeData(id, timestamps);
            InfoTimeStamp entity = (GetInPortStreamSettings()?.InfoStream as InfoStreamTimeStamp)?.Entities.GetItem(id);
            if (entity != null && networkBurstDetectors.TryGetValue(entity.GroupID, out NetworkBurstDetector network))
            {
                network.AddTimeStamps(id, timestamps);
            }
            if (burstDetectors.TryGetValue(id, out BurstDetector detector))
            {
                detector.SetCurrentTimestamp(spikes.Timestamp.From);
                detector.AddTimestamps(timestamps);
                detector.SetCurrentTimestamp(spikes.Timestamp.To);
                detector.Flush();
            }
            currentPacketFrom = spikes.Timestamp.From;
            currentPacketTo = Math.Max(currentPacketTo, spikes.Timestamp.To);
            long maxTimestamp = currentPacketTo;
            UIAction.BeginInvoke(() =>
            {
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.MaxTimestamp = maxTimestamp;
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.MaxTimestamp = maxTimestamp;
            });
        }

        /// <summary>
        /// Asks which results to export and where, then writes them.
        /// </summary>
        protected void BurstAnalyzerViewModelOnEvtExportResults()
        {
            MeaLayout meaLayout = GetInPortStreamSettings()?.MeaLayout;
            var dialogViewModel = new BurstAsciiExportDialogViewModel();
            if (meaLayout != null)
            {
                dialogViewModel.SetLayout(meaLayout, selectedArrayIndex);
            }
            var dialog = new BurstAsciiExportDialog { DataContext = dialogViewModel, Owner = Application.Current?.MainWindow };
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var fileDialog = new Microsoft.Win32.SaveFileDialog { Filter = "Text files (*.txt)|*.txt", FileName = "BurstResults.txt" };
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }
            BurstAsciiExportConfig config = BurstAsciiExportConfig.CreateFromViewModel(dialogViewModel);
            Dictionary<int, string> names = meaLayout?.GetDisplayElectrodeArrayLayout(selectedArrayIndex).GetChannelDisplayNames(false) ?? new Dictionary<int, string>();
            var exporter = new BurstResultsExporter
            {
                BurstExportConfig = config.BurstExportConfig,
                NetworkBurstExportConfig = config.NetworkBurstExportConfig,
                AggregatedBurstExportConfig = config.AggregatedBurstExportConfig,
                AggregatedNetworkBurstExportConfig = config.AggregatedNetworkBurstExportConfig,
                AsciiFormat = config.AsciiFormat,
                Electrodes = meaLayout != null ? config.Electrodes : null,
                ChannelName = id => names.TryGetValue(id, out string name) ? name : id.ToString()
            };
            try
            {
                exporter.Export(fileDialog.FileName, burstResults);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("The burst results could not be written: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows a burst of a channel (a new one, or an ongoing one grown); a finished burst is
        /// kept in the results and its parameters shown.
        /// </summary>
        private void OnBurst(BurstDetector detector, Burst burst, bool isNew)
        {
            if (!timeStampIdToHwId.TryGetValue(detector.ID, out int hardwareID))
            {
                return;
            }
            BurstAnalyzerData data = burst.Finished ? burstResults.AddChannelBurst(hardwareID, burst) : null;
            UIAction.BeginInvoke(() =>
            {
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendBurstData(hardwareID, burst.Timestamp, burst.Duration, isNew);
                if (data != null)
                {
                    burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.AppendParameterData(data);
                }
            });
        }

        /// <summary>
        /// Keeps the network bursts of a well and shows them with the well's aggregated values.
        /// </summary>
        private void OnNetworkBursts(NetworkBurstDetector detector, List<Burst> bursts)
        {
            int arrayIndex = detector.GroupID;
            burstResults.AddNetworkSpikes(arrayIndex, detector.AnalyzedSpikeCount);
            List<BurstAnalyzerData> data = bursts.Select(b => burstResults.AddNetworkBurst(arrayIndex, b)).ToList();
            BurstAnalyzerAggregatedData aggregated = burstResults.GetNetworkAggregatedData(arrayIndex);
            int selected = selectedArrayIndex;
            UIAction.BeginInvoke(() =>
            {
                // The displays know the arrays of the layout only.
                if (arrayIndex < burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.BurstAnalyzerOverviewDisplayViewModel.ArrayViewModels.Count)
                {
                    foreach (Burst burst in bursts)
                    {
                        burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendNetworkBurstData(selected, arrayIndex, burst.Timestamp, burst.Duration);
                    }
                }
                var network = burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel;
                data.ForEach(network.AppendParameterData);
                if (arrayIndex < network.NetworkBurstAnalyzerParameterZoomDisplayViewModelItems.Count)
                {
                    network.SetAggregatedData(aggregated);
                }
            });
        }
    }
}
