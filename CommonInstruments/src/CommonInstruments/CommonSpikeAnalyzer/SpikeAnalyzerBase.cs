using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using CaldaNor;
using GalteLio.Parameter;
using WelraTra.Helper;
using WpfTools;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Base of the spike analyzer instruments: spike timestamps come in, and per channel the spike
    /// results, the spikes per bin and the interspike interval histograms are shown. The computing
    /// is done by <see cref="SpikeAnalyzer"/>.
    /// </summary>
    public abstract class SpikeAnalyzerBase : TimeStampAnalyzerBase
    {
        /// <summary>
        /// The view model of the analyzer (its constructor with the analyzer is protected).
        /// </summary>
        private class AnalyzerViewModel : SpikeAnalyzerViewModelBase
        {
            public AnalyzerViewModel(SpikeAnalyzerBase spikeAnalyzer) : base(spikeAnalyzer)
            {
            }
        }

        protected readonly SpikeAnalyzer analyzer = new SpikeAnalyzer();
        protected readonly SpikeAnalyzerViewModelBase spikeAnalyzerViewModel;

        /// <summary>
        /// End (µs) of the latest packet with spikes; the bins are completed up to it.
        /// </summary>
        protected long upperValueOfTimeInterval = long.MinValue;

        /// <summary>
        /// The completed bins of the running analysis by hardware ID, for the export.
        /// </summary>
        protected readonly Dictionary<int, List<SpikeAnalyzerData>> binResults = new Dictionary<int, List<SpikeAnalyzerData>>();

        protected SpikeAnalyzerBase()
        {
            Settings = new SpikeAnalyzerSettings();
            spikeAnalyzerViewModel = new AnalyzerViewModel(this);
            spikeAnalyzerViewModel.EvtExportResults += SpikeAnalyzerViewModelOnEvtExportResults;
        }

        public SpikeAnalyzerSettings SpikeAnalyzerSettings
        {
            get => (SpikeAnalyzerSettings)Settings;
            set => Settings = value;
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = SpikeAnalyzerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out SpikeAnalyzerSettings settings);
            if (settings != null)
            {
                SpikeAnalyzerSettings = settings;
                UserDefinedInstrumentName = settings.UserDefinedName;
                spikeAnalyzerViewModel.UserDefinedInstrumentName = settings.UserDefinedName;
                spikeAnalyzerViewModel.SetBinTime(settings.BinTime);
            }
            return result;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            spikeAnalyzerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        protected override void ShowLayout(MeaLayout meaLayout, int arrayIndex)
        {
            UIAction.Invoke(() => spikeAnalyzerViewModel.SetLayout(true, arrayIndex, meaLayout));
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            analyzer.SetSettings(SpikeAnalyzerSettings);
            analyzer.Reset();
            analyzer.SetStartTimeForFirstBin(args.StartTimeStamp);
            upperValueOfTimeInterval = long.MinValue;
            ClearBinResults();
            UIAction.Invoke(() =>
            {
                spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ClearAllData();
                spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.ClearAllData();
                spikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.ClearAllData();
            });
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Analyzes the spikes of the running analysis; the stop packet completes the bins and draws
        /// the histograms.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            if (IsDataAcquisitionCanceled)
            {
                return;
            }
            if (dataEventArgs is StopPacketEventsArgs)
            {
                HandleMissingBins();
                PlotHistograms();
                return;
            }
            if (dataEventArgs is SpikeTimestampsEventArgs spikes && spikes.Timestamp.TimeStamps.Length > 0)
            {
                SpikeAnalyzerEvent result = null;
                SpikeAnalyzerEvent bins = null;
                analyzer.AnalyzeSpikes(spikes, ref result, ref bins);
                if (upperValueOfTimeInterval < spikes.Timestamp.To)
                {
                    upperValueOfTimeInterval = spikes.Timestamp.To;
                }
                if (timeStampIdToHwId.TryGetValue(result.ID, out int hardwareID))
                {
                    KeepBins(hardwareID, bins.AnalyzerData);
                    UIAction.BeginInvoke(() =>
                    {
                        spikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AddParameterData(hardwareID, result.AnalyzerData);
                        spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData(hardwareID, bins.AnalyzerData);
                    });
                }
            }
        }

        /// <summary>
        /// Gives the bins still open up to the end of the analyzed time (empty ones too).
        /// </summary>
        protected void HandleMissingBins()
        {
            if (upperValueOfTimeInterval == long.MinValue)
            {
                return;
            }
            foreach (var pair in analyzer.CompleteBins(upperValueOfTimeInterval))
            {
                if (pair.Value.Count > 0 && timeStampIdToHwId.TryGetValue(pair.Key, out int hardwareID))
                {
                    KeepBins(hardwareID, pair.Value);
                    UIAction.BeginInvoke(() => spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData(hardwareID, pair.Value));
                }
            }
        }

        protected void ClearBinResults()
        {
            lock (binResults)
            {
                binResults.Clear();
            }
        }

        /// <summary>
        /// Keeps completed bins of a channel for the export.
        /// </summary>
        protected void KeepBins(int hardwareID, List<SpikeAnalyzerData> bins)
        {
            lock (binResults)
            {
                if (!binResults.TryGetValue(hardwareID, out List<SpikeAnalyzerData> kept))
                {
                    kept = new List<SpikeAnalyzerData>();
                    binResults[hardwareID] = kept;
                }
                kept.AddRange(bins);
            }
        }

        /// <summary>
        /// Asks for a file name and writes the bins of every channel there.
        /// </summary>
        protected void SpikeAnalyzerViewModelOnEvtExportResults()
        {
            var fileDialog = new Microsoft.Win32.SaveFileDialog { Filter = "Text files (*.txt)|*.txt", FileName = "SpikeBins.txt" };
            if (fileDialog.ShowDialog() != true)
            {
                return;
            }
            Dictionary<int, List<SpikeAnalyzerData>> bins;
            lock (binResults)
            {
                bins = binResults.ToDictionary(p => p.Key, p => p.Value.ToList());
            }
            try
            {
                new SpikeBinResultsExporter().Export(fileDialog.FileName, bins);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("The spike bins could not be written: " + ex.Message);
            }
        }

        /// <summary>
        /// Draws the interspike interval histogram of every channel.
        /// </summary>
        protected void PlotHistograms()
        {
            Dictionary<int, long[]> histograms = analyzer.GetHistograms();
            var map = timeStampIdToHwId.ToDictionary(p => p.Key, p => (long)p.Value);
            long columnWidth = analyzer.HistogramColumnWidth;
            UIAction.BeginInvoke(() => spikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.PlotHistograms(map, columnWidth, histograms));
        }
    }
}
