/*
 * Drives an offline overview plus a single zoomed trace. Incoming raw packets go to the overview,
 * and the focused channel's samples are converted to seconds and scaled values for the zoom trace.
 * Selecting a channel in the overview moves the selection flag and copies that trace's series into
 * the zoom. Voltage and x ranges are pushed to both views together, and the spinner brush shows
 * whether the overview's voltage range differs from plus and minus the current resolution. Sample
 * rate and gains must be set before packets arrive, since the conversion reads them.
 */
using AlvaLio.Common;
using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Linq;
using WelraTra.Helper;
using GalteLio;
using WpfTools.MVVM;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace AlvaLio.DataDisplayAnalyzer
{
    /// <summary>
    /// ViewModel for the DataDisplay user control
    /// </summary>
    public class OfflineDataDisplayViewModel:AnalyzerOverviewZoomDisplayViewModel
    {
        private decimal electrodeAdcStepFactor;
        private decimal electrodeSampleRate;

        public OfflineDataOverviewDisplayViewModel OfflineDataOverviewDisplayViewModel { get; set; }
        public DataTraceDisplayViewModel OfflineDataZoomDisplayViewModel { get; set; }

        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set
            {
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged("ElectrodeAdcStepFactor");
                }
            }
        }

        public ElectrodeGains GainValues { get; set; }

        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged("ElectrodeSampleRate");
                }
            }
        }

        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // White means the overview matches plus and minus the resolution or has no valid
                // trace. Yellow means its range was set otherwise, for example after
                // CmdApplyToOverview copied a zoom range of -50 to 50 while the resolution is 100.
                if (!this.OfflineDataOverviewDisplayViewModel.HasAnyValidViewModel() || 
                   (this.OfflineDataOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt &&
                    this.OfflineDataOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt))
                {
                    return new SolidColorBrush(Colors.White);
                }
                return new SolidColorBrush(Colors.Yellow);
            }
        }

        public ICommand CmdApplyToOverview { get; set; }

        public OfflineDataDisplayViewModel()
        {
            var settings = new OfflineDataDisplaySettings();
            settings.SetDefaultValuesIfNull();
            LocalInit(settings);
        }

        public OfflineDataDisplayViewModel(OfflineDataDisplaySettings displaySettings) : base(displaySettings)
        {
            LocalInit(displaySettings);
        }

        /// <summary>
        /// Factored out initialization code.
        /// </summary>
        /// <param name="displaySettings"></param>
        private void LocalInit(OfflineDataDisplaySettings displaySettings)
        {

            OfflineDataOverviewDisplayViewModel = new OfflineDataOverviewDisplayViewModel();
            // This subscription routes every channel selection made in the overview to
            // HandleChannelDisplaySelected.
            OfflineDataOverviewDisplayViewModel.EvtChannelDisplaySelected += HandleChannelDisplaySelected;
   
            OfflineDataZoomDisplayViewModel = new DataTraceDisplayViewModel();
            // The zoom starts at a symmetric range of plus and minus the current resolution; the
            // overview is not touched here.
            OfflineDataZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            // Copies the zoom's current voltage range onto the overview and refreshes the brush,
            // which turns yellow if that range is not plus and minus the resolution.
            CmdApplyToOverview = new ActionCommand(p =>
            {
                OfflineDataOverviewDisplayViewModel.SetVoltageRange(
                    (double)OfflineDataZoomDisplayViewModel.VoltageRange.Min,
                    (double)OfflineDataZoomDisplayViewModel.VoltageRange.Max);
                OnChanged("SpinnerBackgroundBrush");
            }, p => true);
        }

        private void HandleChannelDisplaySelected(DisplayIdent displayId)
        {
            var currentId = OfflineDataZoomDisplayViewModel.DisplayIdent;
            // There is no previous selection on first use or after ResetFocusedChannel, so the
            // deselect step is skipped then.
            if (currentId != null)
            {
                var old = OfflineDataOverviewDisplayViewModel.GetTraceViewModelForDisplay(OfflineDataZoomDisplayViewModel.DisplayIdent);
                if (old != null)
                    old.Selected = false;
            }
            var newSelection = OfflineDataOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayId);
            // The new trace must exist in the overview; its whole series is copied into the zoom,
            // replacing what the zoom showed.
            newSelection.Selected = true;
            var xValues = newSelection.Data.XValues;
            var yValues = newSelection.Data.YValues;
            OfflineDataZoomDisplayViewModel.AddChannelData(xValues, yValues);
            OfflineDataZoomDisplayViewModel.DisplayIdent = newSelection.DisplayIdent;
            OfflineDataZoomDisplayViewModel.DisplayName = newSelection.DisplayName;
        }

        public void AddElectrodeData(RawDataPacket<int> rawDataPacket)
        {
            this.OfflineDataOverviewDisplayViewModel.AddElectrodeData(rawDataPacket, ElectrodeSampleRate, ElectrodeAdcStepFactor, GainValues);
            // The overview always receives the packet; the zoom is updated only while a channel is
            // focused and the packet contains that channel.
            if (OfflineDataZoomDisplayViewModel.DisplayIdent==null)return;
            var xyData = ChannelDataPacketDisplayData(OfflineDataZoomDisplayViewModel.DisplayIdent, rawDataPacket);
            if (xyData != null)
                OfflineDataZoomDisplayViewModel.AddChannelData(xyData.Item1, xyData.Item2);

        }

        /// <summary>
        /// Factored out method to extract the xyData.
        /// </summary>
        /// <param name="displayIdent"></param>
        /// <param name="rawDataPacket"></param>
        /// <returns></returns>
        private Tuple<IEnumerable<double>, IEnumerable<double>> ChannelDataPacketDisplayData(DisplayIdent displayIdent, RawDataPacket<int> rawDataPacket)
        {
            // Returns null when the packet has no samples for this hardware channel, which leaves
            // the zoom unchanged.
            if (rawDataPacket.Data.Keys.Contains(displayIdent.HardwareID))
            {
                var channelData = rawDataPacket.Data[displayIdent.HardwareID];
                var timeStampInSeconds = new List<double>();
                var voltageDataList = new List<double>();
                for (var i = 0; i < channelData.Data.Length; ++i)
                {
                    // Packet timestamps are in microseconds and samples are spaced evenly by the
                    // sample rate: with TimeStamp 2,000,000 and rate 10000, sample 3 lands at 2 +
                    // 3/10000 = 2.0003 s.
                    timeStampInSeconds.Add((channelData.TimeStamp / 1e6) + (i * 1.0 / (double)ElectrodeSampleRate));
                    // Raw ADC counts become values through per-channel calibration, (raw − Offset)
                    // × ConversionFactor; for example (1050 − 50) × 0.1 = 100.
                    voltageDataList.Add((channelData.Data[i] - GainValues.CalibrationData[displayIdent.HardwareID].Offset) *
                        GainValues.CalibrationData[displayIdent.HardwareID].ConversionFactor);
                }
                return new Tuple<IEnumerable<double>, IEnumerable<double>>(timeStampInSeconds, voltageDataList);
            }
            return null;
        }



        /// <summary>
        /// Both views get the same voltage range here, unlike CmdApplyToOverview, which copies only
        /// from the zoom to the overview.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            this.OfflineDataOverviewDisplayViewModel.SetVoltageRange(min, max);
            this.OfflineDataZoomDisplayViewModel.SetVoltageRange(min, max);
            OnChanged("SpinnerBackgroundBrush");
        }

        public void SetFocusedChannelTo(DisplayIdent dspId)
        {
            HandleChannelDisplaySelected(dspId);
        }

        public void ResetFocusedChannel()
        {
            // Clearing the data and identity makes AddElectrodeData skip the zoom until a channel
            // is focused again.
            OfflineDataZoomDisplayViewModel.ClearData();
            OfflineDataZoomDisplayViewModel.DisplayIdent = null;
            OfflineDataZoomDisplayViewModel.DisplayName = string.Empty;
        }

        public void SetXAxisRange(double from, double to)
        {
            OfflineDataOverviewDisplayViewModel.SetXAxisRange(from,to);
            OfflineDataZoomDisplayViewModel.SetXAxisRange(from,to);
        }


        public void ResetRange() {
            OfflineDataZoomDisplayViewModel.XScaleToFit ();
            // The x axis fits only the zoom trace's data, while the voltage reset reaches both the
            // overview and the zoom through the override above.
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged ();
        }
    }
}
