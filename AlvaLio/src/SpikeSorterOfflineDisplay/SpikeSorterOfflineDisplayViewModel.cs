/*
 * Coordinates an overview display and a zoom display of offline spike sorter data for electrode
 * channels. Each incoming segment goes to the overview. When a channel is focused, that channel's
 * samples are also scaled and appended to the zoom display. Selecting a channel in the overview
 * raises an event that moves the selection highlight and rebuilds the zoom display from that
 * channel's stored traces. The zoom view model's DisplayIdent is the shared state that marks the
 * focused channel, and null means no channel is focused.
 * InitializeSpikeSorterOfflineDisplayViewModel creates both child view models, so it must run
 * before any other member that uses them.
 */
using System;
using System.Collections.Generic;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.SpikeSorterOfflineDisplay
{
    public class SpikeSorterOfflineDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        #region Properties

        public SpikeSorterOfflineOverviewDisplayViewModel SpikeSorterOfflineOverviewDisplayViewModel { get; set; }

        public SpikeSorterTraceDisplayViewModel SpikeSorterOfflineZoomDisplayViewModel { get; set; }

        private SpikeSorterDisplaySettings displaySettings;

        // ADC step factor multiplied with AD counts to compute voltage value
        private decimal electrodeAdcStepFactor;

        public decimal ElectrodeAdcStepFactor
        {
            get => electrodeAdcStepFactor;
            set
            {
                // The comparison keeps a change notification from being raised when the same value
                // is assigned again.
                if (electrodeAdcStepFactor != value)
                {
                    electrodeAdcStepFactor = value;
                    OnChanged(nameof(ElectrodeAdcStepFactor));
                }
            }
        }

        private decimal electrodeSampleRate;

        // AD sample rate of signal from electrode in Hz
        public virtual decimal ElectrodeSampleRate
        {
            get => electrodeSampleRate;
            set
            {
                if (electrodeSampleRate != value)
                {
                    electrodeSampleRate = value;
                    OnChanged(nameof(ElectrodeSampleRate));
                }
            }
        }

        private int overlayNumber;

        /// <summary>
        /// Forwards the value to both child view models and raises no change notification of its
        /// own.
        /// </summary>
        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                if (overlayNumber != value)
                {
                    overlayNumber = value;
                    SpikeSorterOfflineOverviewDisplayViewModel.OverlayNumber = value;
                    SpikeSorterOfflineZoomDisplayViewModel.OverlayNumber = value;
                }
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The default settings are given only to the initializer, while the base class is built by
        /// its parameterless constructor.
        /// </summary>
        public SpikeSorterOfflineDisplayViewModel()
        {
            var spikeSorterDisplaySettings = new SpikeSorterDisplaySettings();
            spikeSorterDisplaySettings.SetDefaultValuesIfNull();
            InitializeSpikeSorterOfflineDisplayViewModel(spikeSorterDisplaySettings);
        }

        public SpikeSorterOfflineDisplayViewModel(SpikeSorterDisplaySettings displaySettings) : base(displaySettings)
        {
            InitializeSpikeSorterOfflineDisplayViewModel(displaySettings);
        }
        #endregion

        /// <summary>
        /// Each call replaces both child view models and subscribes the selection handler on the
        /// new overview. The zoom voltage range starts symmetric around zero at plus and minus the
        /// current resolution.
        /// </summary>
        public void InitializeSpikeSorterOfflineDisplayViewModel(SpikeSorterDisplaySettings displaySettings)
        {
            ((TimeAxisLabelFormatter)ZoomTimeAxisLabelFormatter).TimeFormat = TimeAxisLabelFormatter.TimeFormatType.Seconds;

            SpikeSorterOfflineOverviewDisplayViewModel = new SpikeSorterOfflineOverviewDisplayViewModel();
            SpikeSorterOfflineZoomDisplayViewModel = new SpikeSorterTraceDisplayViewModel();

            SpikeSorterOfflineOverviewDisplayViewModel.EvtChannelDisplaySelected += SpikeSorterOfflineDisplay_ChannelDisplaySelected;
            this.displaySettings = displaySettings;
            SpikeSorterOfflineZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
        }

        private void SpikeSorterOfflineDisplay_ChannelDisplaySelected(DisplayIdent selectedDisplayIdent)
        {
            // Clears the highlight on the previously focused channel, but only when the overview
            // still returns a trace view model for it.
            if (SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent != null)
            {
                var viewModelOld = SpikeSorterOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent);
                if (viewModelOld != null)
                {
                    viewModelOld.Selected = false;
                }
            }

            var traceViewModel = SpikeSorterOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(selectedDisplayIdent);
            traceViewModel.Selected = true;
            // The zoom display is emptied before the copy loop, and each stored trace is appended
            // as its own segment.
            SpikeSorterOfflineZoomDisplayViewModel.ClearAllData();

            foreach (var trace in traceViewModel.Traces)
            {
                var xValuesDs = trace.XValues;
                var yValuesDs = trace.YValues;
                SpikeSorterOfflineZoomDisplayViewModel.AddSegementData(xValuesDs, yValuesDs);
            }

            // Fitting runs after every trace has been added, so the X axis covers all the copied
            // data.
            SpikeSorterOfflineZoomDisplayViewModel.XScaleToFit();

            // Once DisplayIdent is set, later AddSegmentData calls keep appending this channel's
            // new samples to the zoom display.
            SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent = traceViewModel.DisplayIdent;

            SpikeSorterOfflineZoomDisplayViewModel.DisplayName = traceViewModel.DisplayName;
        }

        protected override void SetVoltageRange(int min, int max)
        {
            SpikeSorterOfflineOverviewDisplayViewModel.SetVoltageRange(min, max);
            SpikeSorterOfflineZoomDisplayViewModel.SetVoltageRange(min, max);
        }

#region Overview

        /// <summary>
        /// The decimal rate and step factor are converted to double for both displays. The zoom
        /// display receives data only when a channel is focused and this segment holds that
        /// channel's hardware ID.
        /// </summary>
        public void AddSegmentData(Branelor.DataStream.DataSegment<int> segment)
        {
            SpikeSorterOfflineOverviewDisplayViewModel.AddSegmentData(segment,
                (double)ElectrodeSampleRate, (double)ElectrodeAdcStepFactor);

            if (SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent != null)
            {
                var valueTuple = AddRawData(SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent, segment,
                    (double)ElectrodeSampleRate, (double)ElectrodeAdcStepFactor);
                if (valueTuple != null)
                {
                    var seriesXEnumerable = valueTuple.Item1;
                    var seriesYEnumerable = valueTuple.Item2;
                    SpikeSorterOfflineZoomDisplayViewModel.AddSegementData(seriesXEnumerable, seriesYEnumerable);
                }
            }
        }

        /// <summary>
        /// Converts one channel's raw counts into X and Y series. X is the sample index divided by
        /// the sample rate, so time restarts at 0 for every segment. Y is counts times step factor
        /// divided by 1000. For example, at 10000 Hz, index 250 gives 0.025, and a raw value of 200
        /// with a step factor of 0.5 gives 0.1. The method returns null when the segment has no
        /// entry for the channel.
        /// </summary>
        private Tuple<IEnumerable<double>, IEnumerable<double>> AddRawData(DisplayIdent displayIdent,
            Branelor.DataStream.DataSegment<int> segment,
            double adcSampleRate, double adcStepFactor)
        {
            if (segment.Segments.ContainsKey(displayIdent.HardwareID))
            {
                var rawData = segment.Segments[displayIdent.HardwareID];
                var seriesX = new List<double>();
                var seriesY = new List<double>();
                for (int rawIndex = 0; rawIndex < rawData.Length; rawIndex++)
                {
                    seriesX.Add(rawIndex * 1.0 / adcSampleRate);
                    seriesY.Add(rawData[rawIndex] * adcStepFactor / 1000.0);
                }

                return new Tuple<IEnumerable<double>, IEnumerable<double>>(seriesX, seriesY);
            }

            return null;
        }
#endregion

#region Zoom

        /// <summary>
        /// Setting DisplayIdent to null stops AddSegmentData from feeding the zoom display.
        /// </summary>
        public void ResetFocusedChannel()
        {
            SpikeSorterOfflineZoomDisplayViewModel.ClearAllData();
            SpikeSorterOfflineZoomDisplayViewModel.DisplayIdent = null;
            SpikeSorterOfflineZoomDisplayViewModel.DisplayName = string.Empty;
        }

#endregion

        /// <summary>
        /// DisplayIdent is left unchanged here, so a focused channel still receives new segments
        /// after the clear.
        /// </summary>
        public void ClearAllData()
        {
            SpikeSorterOfflineZoomDisplayViewModel.ClearAllData();
            SpikeSorterOfflineOverviewDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Applies the same X range to both displays, keeping their time axes aligned.
        /// </summary>
        public void SetXAxisRange(double from, double to)
        {
            SpikeSorterOfflineOverviewDisplayViewModel.SetXAxisRange(from, to);
            SpikeSorterOfflineZoomDisplayViewModel.SetXAxisRange(from, to);
        }

        /// <summary>
        /// Fits the zoom X axis to its data, restores the symmetric default voltage range and then
        /// calls ZoomVoltageChanged.
        /// </summary>
        public void ResetZoomRange()
        {
            SpikeSorterOfflineZoomDisplayViewModel.XScaleToFit();
            SpikeSorterOfflineZoomDisplayViewModel.SetVoltageRange(-voltageResolution.ActualValueInMicroVolt, voltageResolution.ActualValueInMicroVolt);
            ZoomVoltageChanged();
        }
    }
}
