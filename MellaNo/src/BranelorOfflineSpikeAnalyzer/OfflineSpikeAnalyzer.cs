/*
 * Analyzes spike timestamps delivered by an explorer pass in offline mode, using the analyzer and
 * view model inherited from SpikeAnalyzerBase. A pass begins with HandleExplorerStarted, which
 * resets the analyzer, the stored bins and both displays, then sets the first bin's start time.
 * Each timestamp packet then goes through HandleExplorerDataPacket, which analyzes it and routes
 * per-spike results and histogram bins to displays keyed by hardware id. HandleExplorerFinished
 * fills missing bins, plots histograms and re-enables the UI. Display tracking is switched off at
 * construction and at each explorer start, and switched on in DoStartDataProcessing.
 */
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.ExtensionDefinitions;
using System.Linq;
using GalteLio.Parameter;
using CaldaNor;
using BranelorSDK.Core.Instruments.Accessories;
using Branelor.DataStream;
using CommonInstruments.CommonSpikeAnalyzer;

namespace MellaNo.BranelorOfflineSpikeAnalyzer
{
    /// <summary>
    /// Represents the OfflineSpikeAnalyzer data processing instrument.
    /// </summary>
    [
        BranelorExtensionMetadata(Guid = "E609C2E0-7A82-4B92-87F7-B14B1BF9E770",
                             UniqueName = "OfflineSpikeAnalyzer",
                             Description = "Analyzes spikes",
                             DisplayName = "Spike Analyzer",
                             PaletteCategory = "Neuro",
                             DeviceCategory = "None",
                             OperationMode = "Analyzer",
                             VersionMajor = 1,
                             VersionMinor = 0,
                             VersionPatchLevel = 0,
                             VersionBuild = "0",
                             ReleaseTag = "Public",
                             StatusTag = "Standard",
                             Cardinality = "Multiple",
                             BundleName = "MellaNo",
                             Author = "Example Instruments GmbH",
                             Copyright = "(c) 2016 - 2023 Example Instruments GmbH. All rights reserved.",
                             Url = "http://www.instruments.example",
                             IconImagePath = "Resources/BranelorOfflineSpikeAnalyzerIcon.png")
    ]
    public class OfflineSpikeAnalyzer : SpikeAnalyzerBase
    {
        /// <summary>
        /// Marks the instrument as offline and starts both plot displays with tracking off;
        /// DoStartDataProcessing is what turns tracking on.
        /// </summary>
        public OfflineSpikeAnalyzer()
        {
            isOfflineInstrument = true;
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.EnableTracking = false;
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.EnableTracking = false;
        }

        /// <summary>
        /// Binds the view to the shared view model, then gives each of the three display
        /// subcontrols its own child view model so each plot reads its own data.
        /// </summary>
        protected override System.Windows.FrameworkElement LoadUI()
        {
            var offlineSpikeAnalyzerUI =
                new OfflineSpikeAnalyzerUI { DataContext = spikeAnalyzerViewModel };
            offlineSpikeAnalyzerUI.SpikeAnalyzerOfflineDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel;
            offlineSpikeAnalyzerUI.SpikeAnalyzerOfflineBinDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel;
            offlineSpikeAnalyzerUI.SpikeAnalyzerOfflineHistoDisplay.DataContext = this.spikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel;
            return offlineSpikeAnalyzerUI;
        }

        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // Packets of any other type are ignored.
            SpikeTimestampsEventArgs spikeTimestampsEventArgs = dataEventArgs as SpikeTimestampsEventArgs;
            if (spikeTimestampsEventArgs != null)
            {
                // Both events start as defaults and are filled by AnalyzeSpikes through ref. A
                // packet with no timestamps skips analysis, so nothing reaches the displays.
                SpikeAnalyzerEvent evtResult = default(SpikeAnalyzerEvent);
                SpikeAnalyzerEvent evtHisto = default(SpikeAnalyzerEvent);
            if (spikeTimestampsEventArgs.Timestamp.TimeStamps.Length != 0)
            {
                analyzer.AnalyzeSpikes(spikeTimestampsEventArgs, ref evtResult, ref evtHisto);
                EvtResultBin_ParameterValueChanged(evtResult, evtHisto);
            }
            // Keeps the largest To seen in non-empty packets. HandleExplorerStarted resets this to
            // long.MinValue, so the first non-empty packet always sets it.
            if (spikeTimestampsEventArgs.Timestamp.TimeStamps.Any() && upperValueOfTimeInterval < spikeTimestampsEventArgs.Timestamp.To)
            {
                upperValueOfTimeInterval = spikeTimestampsEventArgs.Timestamp.To;
            }
            }
        }

        /// <summary>
        /// Routes analyzer output to the displays. Per-spike results go to the offline display.
        /// Histogram bins are passed to KeepBins and also to the bin display. Data whose event ID
        /// has no entry in timeStampIdToHwId is dropped without error.
        /// </summary>
        private void EvtResultBin_ParameterValueChanged(SpikeAnalyzerEvent evtResult, SpikeAnalyzerEvent evtHisto)
        {
            int iTotalTimestamps = evtResult.AnalyzerData.Count;
            if (iTotalTimestamps > 0)
            {
                if (timeStampIdToHwId.TryGetValue(evtResult.ID, out int hWId))
                {
                    spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AddParameterData(hWId, evtResult.AnalyzerData);
                }
            }
            if (evtHisto.AnalyzerData.Count > 0)
            {
                if (timeStampIdToHwId.TryGetValue(evtHisto.ID, out int hWId))
                {
                    KeepBins(hWId, evtHisto.AnalyzerData);
                    spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData(hWId, evtHisto.AnalyzerData);
                }
            }
        }

        /// <summary>
        /// Prepares a fresh pass. The UI is disabled while data arrives, and the analyzer takes the
        /// current settings and is reset. Stored bins and plotted data are cleared so nothing from
        /// an earlier pass mixes in.
        /// </summary>
        protected override void HandleExplorerStarted(long startTime)
        {
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.EnableTracking = false;
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.EnableTracking = false;
            spikeAnalyzerViewModel.IsEnabled = false;
            analyzer.SetSettings(SpikeAnalyzerSettings);
            analyzer.Reset();
            upperValueOfTimeInterval = long.MinValue;
            ClearBinResults();
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ClearAllData();
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.ClearAllData();

            // The first bin's start is set last, after Reset, which anchors the bins to the
            // explorer's start time.
            analyzer.SetStartTimeForFirstBin(startTime);
        }

        /// <summary>
        /// Runs when the pass ends. Missing bins are handled before the histograms are plotted, and
        /// then the UI and x-axis manipulation become usable again.
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            HandleMissingBins();
            PlotHistograms();
            spikeAnalyzerViewModel.IsEnabled = true;

            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SpikeAnalyzerZoomDisplayViewModel.AllowXAxisManipulations = true;
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SpikeAnalyzerZoomDisplayViewModel.AllowXAxisManipulations = true;
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Both displays get the same window, with each bound divided by one million; for
            // example, Offset 2,000,000 and Range 500,000 give 2.0 to 2.5.
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6,
                                                                             (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);

            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6,
                                                                                 (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
        }

        /// <summary>
        /// Turns tracking on for both displays before the base class starts processing.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.EnableTracking = true;
            spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.EnableTracking = true;

            return base.DoStartDataProcessing(args);
        }
    }
}
