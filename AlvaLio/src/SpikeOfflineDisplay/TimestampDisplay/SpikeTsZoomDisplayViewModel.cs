/*
 * View model for the zoom chart, which shows one channel at a time. Raw samples with microsecond
 * timestamps are converted to seconds and calibrated values, and spike times become markers at a
 * fixed height. Threshold lines follow the selected hardware ID, and the axis label formatter is
 * rebuilt whenever the voltage range changes.
 */
using System.Collections.Generic;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using Branelor.DataStream;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTsZoomDisplayViewModel : SpikeTraceThresholdsViewModel
    {
        private int spikeMarkerWidth;

        private VoltageAxisLabelFormatter zoomVoltageAxisLabelFormatter;
        private bool allowXAxisManipulations;

        /// <summary>
        /// Starts with no channel, 2-wide spike markers, visible thresholds at −50 and 50, and
        /// labels for a 100 resolution.
        /// </summary>
        public SpikeTsZoomDisplayViewModel()
        {
            DisplayIdent = null;
            SpikeMarkerWidth = 2;
            RisingSpikeThreshold = -50;
            FallingSpikeThreshold = 50;
            HideRisingThreshold = false;
            HideFallingThreshold = false;
            var voltageResolution = new VoltageResolutionInterval(100);
            zoomVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(voltageResolution);
        }


        public bool AllowXAxisManipulations
        {
            get => allowXAxisManipulations;
            set
            {
                allowXAxisManipulations = value;
                OnChanged("AllowXAxisManipulations");
            }
        }

        public ILabelProvider ZoomVoltageAxisLabelFormatter
        {
            get => zoomVoltageAxisLabelFormatter;
            set
            {
                // Because of the "as" cast, any provider that is not a VoltageAxisLabelFormatter
                // is stored as null.
                zoomVoltageAxisLabelFormatter = value as VoltageAxisLabelFormatter;
                OnChanged("ZoomVoltageAxisLabelFormatter");
            }
        }

        public int SpikeMarkerWidth
        {
            get => spikeMarkerWidth;
            set
            {
                spikeMarkerWidth = value;
                OnChanged("SpikeMarkerWidth");
            }
        }

        public override void SetVoltageRange(double min, double max)
        {
            base.SetVoltageRange(min, max);
            // The resolution comes from max truncated to int, e.g. a range of −75.5..75.5 yields
            // 75.
            var voltageResolution = new VoltageResolutionInterval((int)max);
            ZoomVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(voltageResolution);
            // Threshold notifications are raised again so bound threshold lines are re-read
            // against the new range.
            OnChanged("RisingSpikeThreshold");
            OnChanged("FallingSpikeThreshold");
        }

        public void SetThresholds(bool thresholdDetectionActive, bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            // With no channel, or a negative hardware ID, both threshold lines are hidden and set
            // to 0.
            if (DisplayIdent != null && DisplayIdent.HardwareID >= 0)
            {
                // A line is shown only when detection is active, its flag is set and the channel
                // has a value, e.g. ID 5 with rising {5: −40} and risingThreshold true shows −40.
                if (thresholdDetectionActive && risingThresholdValue.ContainsKey(DisplayIdent.HardwareID))
                {
                    HideRisingThreshold = !risingThreshold;
                    RisingSpikeThreshold = (double)risingThresholdValue[DisplayIdent.HardwareID];
                }
                else
                {
                    HideRisingThreshold = true;
                    RisingSpikeThreshold = 0;
                }

                if (thresholdDetectionActive && fallingThresholdValue.ContainsKey(DisplayIdent.HardwareID))
                {
                    HideFallingThreshold = !fallingThreshold;
                    FallingSpikeThreshold = (double)fallingThresholdValue[DisplayIdent.HardwareID];
                }
                else
                {
                    HideFallingThreshold = true;
                    FallingSpikeThreshold = 0;
                }
            }
            else
            {
                HideRisingThreshold = true;
                HideFallingThreshold = true;
                RisingSpikeThreshold = 0;
                FallingSpikeThreshold = 0;
            }
        }

        public void AppendSpikeData(List<long> spikes)
        {
            // Spike times in microseconds become seconds, e.g. 2,500,000 becomes 2.5, each plotted
            // at the fixed height 0.1.
            double[] xValues = new double[spikes.Count];
            double[] yValues = new double[spikes.Count];
            for (int index = 0; index < spikes.Count; index++)
            {
                xValues[index] = spikes[index] / 1e6;
                yValues[index] = 0.1;
            }
            AddSpikeEventData(xValues, yValues);
        }

        public void AddElectrodeData(DataChunk<int> electrodeData, List<long> spikes, decimal electrodeSampleRate, ChannelCalibrationData calibrationData)
        {

            List<double> xValuesOfChannel = new List<double>();
            List<double> yValuesOfChannel = new List<double>();
            for (int index = 0; index < electrodeData.Data.Length; index++)
            {
                // Time is the chunk start in seconds plus index over sample rate, e.g. TimeStamp
                // 1,000,000, rate 10,000 and index 3 give 1.0003 s.
                xValuesOfChannel.Add((electrodeData.TimeStamp / 1e6) + (index * 1.0d / (double)electrodeSampleRate));
                // Calibrated value is (raw − offset) × factor, e.g. raw 2100, offset 2048 and
                // factor 0.5 give 26.
                yValuesOfChannel.Add((electrodeData.Data[index] - calibrationData.Offset) * calibrationData.ConversionFactor);
            }
            AddChannelData(xValuesOfChannel, yValuesOfChannel);
            // Spikes are added after the samples of the same chunk.
            AppendSpikeData(spikes);
        }
    }
}
