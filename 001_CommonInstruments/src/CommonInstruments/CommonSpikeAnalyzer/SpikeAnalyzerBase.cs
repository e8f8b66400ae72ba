using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Branelor.DataStream;
using BranelorSDK.Core.ExtensionDefinitions;
using BranelorSDK.Core.Instruments;
using BranelorSDK.Core.Ports;
using BranelorSDK.Core.Streams;
using CaldaNor;
using GalteLio.Parameter;
using WelraTra.Helper;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    /// <summary>
    /// Base of the spike analyzer instruments: spike timestamps come in, and per channel the spike
    /// results, the spikes per bin and the interspike interval histograms are shown. The computing
    /// is done by <see cref="SpikeAnalyzer"/>.
    /// </summary>
    public abstract class SpikeAnalyzerBase : DataProcessingInstrumentBase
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
        protected bool isOfflineInstrument;

        /// <summary>
        /// Timestamp entity ID of the incoming stream to the hardware ID of its channel.
        /// </summary>
        protected Dictionary<int, int> timeStampIdToHwId = new Dictionary<int, int>();

        /// <summary>
        /// End (µs) of the latest packet with spikes; the bins are completed up to it.
        /// </summary>
        protected long upperValueOfTimeInterval = long.MinValue;

        protected SpikeAnalyzerBase()
        {
            Settings = new SpikeAnalyzerSettings();
            Ports.AddDataInPort(this, EnPortMultiplicity.Single, EnStreamType.Timestamp);
            spikeAnalyzerViewModel = new AnalyzerViewModel(this);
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

        /// <summary>
        /// Maps the timestamp entities of the incoming stream to their channels and shows the
        /// selected array of its layout.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
        {
            notifyOutPort = false;
            if (changedAction == EnStreamSettingsChangedAction.StreamRemoved || args.StreamSettings == null)
            {
                timeStampIdToHwId = new Dictionary<int, int>();
                return;
            }

            var map = new Dictionary<int, int>();
            if (args.StreamSettings.InfoStream is InfoStreamTimeStamp timestamps)
            {
                foreach (InfoTimeStamp entity in timestamps.Entities.Where(e => e.SourceChannels.Count > 0))
                {
                    map[entity.ID] = entity.SourceChannels.Keys.First();
                }
            }
            timeStampIdToHwId = map;
            if (args.StreamSettings.MeaLayout != null)
            {
                int arrayIndex = args.StreamSettings.SelectedArrayIndex;
                UIAction.Invoke(() => spikeAnalyzerViewModel.SetLayout(true, arrayIndex, args.StreamSettings.MeaLayout));
            }
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            analyzer.SetSettings(SpikeAnalyzerSettings);
            analyzer.Reset();
            analyzer.SetStartTimeForFirstBin(args.StartTimeStamp);
            upperValueOfTimeInterval = long.MinValue;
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
                    UIAction.BeginInvoke(() => spikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData(hardwareID, pair.Value));
                }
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
