/*
 * Ties together two view models. One is an overview holding every channel's trace; the other is a
 * zoom view showing one focused channel. Incoming raw and filtered packets go to the overview.
 * When a channel is focused, GetIndexedData also converts that channel's part of each packet, and
 * the result replaces the zoom traces. Clicking a channel in the overview raises
 * EvtChannelDisplaySelected, which moves the selection flag and copies that trace into the zoom
 * view. Voltage ranges are pushed to both plots, and SpinnerBackgroundBrush marks when the
 * overview range no longer matches the current resolution.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using AlvaLio.Properties;
using WelraTra;

using WpfTools.MVVM;
using Branelor.DataStream;
using AlvaLio.Common;
using GalteLio;

namespace AlvaLio.FilterAnalyzerDisplay
{
    public class FilterOfflineDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        private decimal filteredElectrodeSampleRate;
        private decimal electrodeAdcStepFactor;
        private decimal electrodeSampleRate;
        private bool showSourceSignal;
        private bool showFilteredSignal;

        /// <summary>
        /// White when no valid overview view model exists, or when the overview range is exactly
        /// plus or minus ActualValueInMicroVolt; yellow otherwise. For example, with a resolution
        /// of 500, an overview range of -500..500 gives white, but -200..800 (copied from the zoom
        /// by CmdApplyToOverview) gives yellow.
        /// </summary>
        public Brush SpinnerBackgroundBrush
        {
            get
            {
                // Checked first so GetVoltageRange is called only when the overview has a view
                // model to ask.
                if (FilterOfflineOverviewDisplayViewModel.HasAnyValidViewModel())
                {
                    if (FilterOfflineOverviewDisplayViewModel.GetVoltageRange().Max == voltageResolution.ActualValueInMicroVolt
                        && FilterOfflineOverviewDisplayViewModel.GetVoltageRange().Min == -voltageResolution.ActualValueInMicroVolt)
                        return new SolidColorBrush(Colors.White);
                    return new SolidColorBrush(Colors.Yellow);
                }
                return new SolidColorBrush(Colors.White);
            }
        }
        public ICommand CmdApplyToOverview { get; set; }

        public FilterOfflineOverviewDisplayViewModel FilterOfflineOverviewDisplayViewModel { get; set; }

        public FilterTraceDisplayViewModel FilterOfflineZoomDisplayViewModel { get; set; }

        public decimal FilteredElectrodeSampleRate
        {
            get { return filteredElectrodeSampleRate; }
            set
            {
                if (filteredElectrodeSampleRate != value)
                {
                    filteredElectrodeSampleRate = value;
                    OnChanged("FilteredElectrodeSampleRate");
                }
            }
        }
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
        /// <summary>
        /// The overview is updated before the change notification; the zoom view model's own
        /// ShowSourceSignal is not touched here.
        /// </summary>
        public bool ShowSourceSignal
        {
            get { return showSourceSignal; }
            set
            {
                if (showSourceSignal != value)
                {
                    showSourceSignal = value;
                    FilterOfflineOverviewDisplayViewModel.SetSourceSignalVisibility(value);
                    OnChanged("ShowSourceSignal");
                }
            }
        }
        public bool ShowFilteredSignal
        {
            get { return showFilteredSignal; }
            set
            {
                if (showFilteredSignal != value)
                {
                    showFilteredSignal = value;
                    FilterOfflineOverviewDisplayViewModel.SetFilteredSignalVisibility(value);
                    OnChanged("ShowFilteredSignal");
                }
            }
        }
        /// <summary>
        /// SetDefaultSettings must run before the Show* setters, because those setters call into
        /// FilterOfflineOverviewDisplayViewModel, which it creates.
        /// </summary>
        public FilterOfflineDisplayViewModel()
        {
            var displaySettings = new FilterOfflineDisplaySettings();
            displaySettings.SetDefaultValuesIfNull();
            SetDefaultSettings(displaySettings);
            ShowSourceSignal = true;
            ShowFilteredSignal = true;
        }

        public FilterOfflineDisplayViewModel(FilterOfflineDisplaySettings displaySettings)
            : base(displaySettings)
        {
            SetDefaultSettings(displaySettings);
            ShowSourceSignal = true;
            ShowFilteredSignal = true;
        }

        private void SetDefaultSettings(FilterOfflineDisplaySettings displaySettings)
        {
            this.FilterOfflineOverviewDisplayViewModel = new FilterOfflineOverviewDisplayViewModel();
            FilterOfflineOverviewDisplayViewModel.EvtChannelDisplaySelected += OnChannelDisplaySelected;
            FilterOfflineZoomDisplayViewModel = new FilterTraceDisplayViewModel();
            // The SetVoltageRange override writes to both sub view models, so both must be
            // assigned above before this call.
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);

            CmdApplyToOverview = new ActionCommand(OnCmdApplyToOverview, OnCmdApplyToOverviewCanExecute);

        }

        private bool OnCmdApplyToOverviewCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Copies the zoom plot's current voltage range onto the overview. The brush is refreshed
        /// afterwards because the overview range may now differ from plus or minus the resolution.
        /// </summary>
        private void OnCmdApplyToOverview(object p)
        {
            FilterOfflineOverviewDisplayViewModel.SetVoltageRange((double)FilterOfflineZoomDisplayViewModel.VoltageRange.Min, (double)FilterOfflineZoomDisplayViewModel.VoltageRange.Max);
            OnChanged("SpinnerBackgroundBrush");
        }


        /// <summary>
        /// Clears the Selected flag on the previously focused trace, if the overview still has it.
        /// It then marks the new trace and copies its full raw and filtered series into the zoom
        /// view. Storing DisplayIdent is what lets later AddElectrodeData and AddFilterData calls
        /// keep refreshing the zoom for this channel.
        /// </summary>
        private void OnChannelDisplaySelected(DisplayIdent displayIdent)
        {
            if (FilterOfflineZoomDisplayViewModel.DisplayIdent != null)
            {
                var xTraceViewModel = FilterOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(FilterOfflineZoomDisplayViewModel.DisplayIdent);
                if (xTraceViewModel != null)
                    xTraceViewModel.Selected = false;
            }


            var traceViewModel = FilterOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(displayIdent);
            traceViewModel.Selected = true;
            IList<double> xValues = traceViewModel.RawData.XValues;
            IList<double> yValues = traceViewModel.RawData.YValues;
            FilterOfflineZoomDisplayViewModel.AddChannelData(xValues, yValues);
            IList<double> xValuesFilter = traceViewModel.FilteredData.XValues;
            IList<double> yValuesFilter = traceViewModel.FilteredData.YValues;
            FilterOfflineZoomDisplayViewModel.AddFilterData(xValuesFilter, yValuesFilter);

            FilterOfflineZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;
            FilterOfflineZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;


        }

        /// <summary>
        /// The overview receives both packets and converts both with the same
        /// ElectrodeAdcStepFactor. Because AddChannelData and AddFilterData clear before appending,
        /// the zoom then shows only this packet's samples for the focused channel.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, RawDataPacket<int> filterDataPacket)
        {
            FilterOfflineOverviewDisplayViewModel.AddElectrodeData(rawDataPacket, ElectrodeSampleRate, ElectrodeAdcStepFactor,
                filterDataPacket, FilteredElectrodeSampleRate, ElectrodeAdcStepFactor, GainValues);

            // A null DisplayIdent means no channel is focused, either before the first selection
            // or after ResetFocusedChannel.
            if (FilterOfflineZoomDisplayViewModel.DisplayIdent != null)
            {
                var xValuesTuple = GetIndexedData(FilterOfflineZoomDisplayViewModel.DisplayIdent, rawDataPacket,
                    ElectrodeSampleRate);
                if (xValuesTuple != null)
                    FilterOfflineZoomDisplayViewModel.AddChannelData(xValuesTuple.Item1, xValuesTuple.Item2);
                var xValuesFilterTuple = GetIndexedData(FilterOfflineZoomDisplayViewModel.DisplayIdent, filterDataPacket,
                    FilteredElectrodeSampleRate);
                if (xValuesFilterTuple != null)
                    FilterOfflineZoomDisplayViewModel.AddFilterData(xValuesFilterTuple.Item1, xValuesFilterTuple.Item2);
            }

        }


        /// <summary>
        /// Returns null when the packet lacks the channel. X is in seconds: timestamp in
        /// microseconds plus index over sample rate, e.g. timestamp 2000000, rate 1000, index 5
        /// gives 2.005. Y is calibrated as in the overview: ADC counts less the channel offset,
        /// times its conversion factor.
        /// </summary>
        private Tuple<IEnumerable<double>, IEnumerable<double>> GetIndexedData(DisplayIdent displayIdent, RawDataPacket<int> dataPacket, decimal sampleRate)
        {
            if (dataPacket.Data.Keys.Contains(displayIdent.HardwareID))
            {
                var dataChunk = dataPacket.Data[displayIdent.HardwareID];
                var x = new List<double>();
                var y = new List<double>();
                for (var i = 0; i < dataChunk.Data.Length; i++)
                {
                    // The 1000000.0 literal and the 1.0 factor keep both terms in double, so the
                    // index step is not cut off by integer division.
                    x.Add(dataChunk.TimeStamp / 1000000.0 + i * 1.0 / (double)sampleRate);
                    y.Add((dataChunk.Data[i] - GainValues.CalibrationData[displayIdent.HardwareID].Offset) * GainValues.CalibrationData[displayIdent.HardwareID].ConversionFactor);
                }

                return new Tuple<IEnumerable<double>, IEnumerable<double>>(x, y);
            }

            return null;
        }

        /// <summary>
        /// Only the filtered traces change; the raw traces in both views keep their current data.
        /// </summary>
        public void AddFilterData(RawDataPacket<int> filterDataPacket)
        {
            FilterOfflineOverviewDisplayViewModel.AddFilterData(filterDataPacket,
                FilteredElectrodeSampleRate, ElectrodeAdcStepFactor,
                GainValues);

            if (FilterOfflineZoomDisplayViewModel.DisplayIdent != null)
            {
                var xValuesFilterTuple = GetIndexedData(FilterOfflineZoomDisplayViewModel.DisplayIdent, filterDataPacket,
                    FilteredElectrodeSampleRate);
                if (xValuesFilterTuple != null)
                    FilterOfflineZoomDisplayViewModel.AddFilterData(xValuesFilterTuple.Item1, xValuesFilterTuple.Item2);
            }
        }

        /// <summary>
        /// Overridden so that resolution changes from the base class reach both plots. The brush is
        /// then re-evaluated against the new range.
        /// </summary>
        protected override void SetVoltageRange(int min, int max)
        {
            FilterOfflineOverviewDisplayViewModel.SetVoltageRange(min, max);
            FilterOfflineZoomDisplayViewModel.SetVoltageRange(min, max);
            OnChanged("SpinnerBackgroundBrush");
        }

        /// <summary>
        /// Clearing DisplayIdent stops incoming packets from refreshing the zoom. The overview
        /// trace keeps its Selected flag until the next selection clears it.
        /// </summary>
        public void ResetFocusedChannel()
        {
            FilterOfflineZoomDisplayViewModel.ClearAllData();
            FilterOfflineZoomDisplayViewModel.DisplayIdent = null;
            FilterOfflineZoomDisplayViewModel.DisplayName = string.Empty;
        }

        /// <summary>
        /// Raw traces remain; only filtered series are emptied in both views.
        /// </summary>
        public void ClearFilterData()
        {
            FilterOfflineOverviewDisplayViewModel.ClearFilterData();
            FilterOfflineZoomDisplayViewModel.ClearFilterData();
        }

        public void ClearAllData()
        {
            FilterOfflineOverviewDisplayViewModel.ClearAllData();
            FilterOfflineZoomDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Both plots get the same time window, in the seconds used by GetIndexedData.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            FilterOfflineOverviewDisplayViewModel.SetXAxisRange(from, to);
            FilterOfflineZoomDisplayViewModel.SetXAxisRange(from, to);
        }


        /// <summary>
        /// Fits the zoom's x axis to its data, then restores the symmetric range of plus or minus
        /// the resolution on both plots. ZoomVoltageChanged, inherited, is called last so it runs
        /// after the new range is in place.
        /// </summary>
        public void ResetRange()
        {
            FilterOfflineZoomDisplayViewModel.XScaleToFit();
            SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }
    }
}
