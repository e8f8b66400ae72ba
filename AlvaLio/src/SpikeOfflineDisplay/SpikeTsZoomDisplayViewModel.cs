using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Branelor.DataStream;
using AlvaLio.Common;
using AlvaLio.WpfHelper;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;

namespace AlvaLio.SpikeOfflineDisplay
{
    /// <summary>
    /// Zoomed spike chart showing the channel trace, spike markers and per-channel thresholds. Time
    /// values are in seconds, converted from microsecond input.
    /// </summary>
    public class SpikeTsZoomDisplayViewModel : SpikeTraceThresholdsViewModel
    {
        /// <summary>
        /// The size of a spike marker.
        /// </summary>
        private int spikeMarkerWidth;

        /// <summary>
        /// The voltage axis label formatter.
        /// </summary>
        private VoltageAxisLabelFormatter zoomVoltageAxisLabelFormatter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeTsZoomDisplayViewModel"/> class.
        /// </summary>
        public SpikeTsZoomDisplayViewModel()
        {
            this.DisplayIdent = null;
            this.SpikeMarkerWidth = 2;
            // Defaults give a rising threshold of -50 and a falling threshold of 50; SetThresholds
            // overrides them per hardware channel.
            this.RisingSpikeThreshold = -50;
            this.FallingSpikeThreshold = 50;
            this.HideRisingThreshold = false;
            this.HideFallingThreshold = false;
            this.zoomVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(new VoltageResolutionInterval(100));
        }

        /// <summary>
        /// Gets or sets the zoom voltage axis label formatter.
        /// </summary>
        /// <value>The zoom voltage axis label formatter.</value>
        public ILabelProvider ZoomVoltageAxisLabelFormatter
        {
            get { return this.zoomVoltageAxisLabelFormatter; }
            set
            {
                // A provider that is not a VoltageAxisLabelFormatter is stored as null rather than
                // kept.
                this.zoomVoltageAxisLabelFormatter = value as VoltageAxisLabelFormatter;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the width in pixel of a spike marker.
        /// </summary>
        public int SpikeMarkerWidth
        {
            get { return this.spikeMarkerWidth; }
            set
            {
                this.spikeMarkerWidth = value;
                this.OnChanged();
            }
        }

        /// <summary>
        /// Sets the voltage range.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        public override void SetVoltageRange(double min, double max)
        {
            base.SetVoltageRange(min, max);
            // The label resolution comes from the truncated max only; for example max 250.7 gives
            // an interval of 250.
            var voltageResolution = new VoltageResolutionInterval((int)max);
            this.ZoomVoltageAxisLabelFormatter = new VoltageAxisLabelFormatter(voltageResolution);
            // Re-announcing the thresholds makes bound threshold lines redraw against the new
            // voltage range even though their values did not change.
            this.OnChanged("RisingSpikeThreshold");
            base.OnChanged("FallingSpikeThreshold");
        }

        /// <summary>
        /// Shows the thresholds stored for this display's hardware channel. A missing display
        /// ident, a negative hardware ID or no dictionary entry hides that line and resets it to 0.
        /// The flags only control visibility when a value exists.
        /// </summary>
        public void SetThresholds(bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValue, Dictionary<int, decimal> fallingThresholdValue)
        {
            if (this.DisplayIdent != null)
            {
                var hardwareID = this.DisplayIdent.HardwareID;

                if (hardwareID >= 0)
                {
                    if (risingThresholdValue.ContainsKey(hardwareID))
                    {
                        this.HideRisingThreshold = !risingThreshold;
                        // Decimal to double may lose precision beyond about 15 significant digits.
                        this.RisingSpikeThreshold = (double)risingThresholdValue[hardwareID];
                    }
                    else
                    {
                        this.HideRisingThreshold = true;
                        this.RisingSpikeThreshold = 0;
                    }
                    if (fallingThresholdValue.ContainsKey(hardwareID))
                    {
                        this.HideFallingThreshold = !fallingThreshold;
                        this.FallingSpikeThreshold = (double)fallingThresholdValue[hardwareID];
                    }
                    else
                    {
                        this.HideFallingThreshold = true;
                        this.FallingSpikeThreshold = 0;
                    }
                    return;
                }
            }

            this.HideRisingThreshold = true;
            this.HideFallingThreshold = true;
            this.RisingSpikeThreshold = 0;
            this.FallingSpikeThreshold = 0;
        }


        /// <summary>
        /// Appends new spike events to the display.
        /// </summary>
        /// <param name="spikes">The new spike events in unit µs.</param>
        public void AppendSpikeData(List<long> spikes)
        {
            double[] xValues = new double[spikes.Count];
            double[] yValues = new double[spikes.Count];

            for (int i = 0; i < spikes.Count; i++)
            {
                // Microseconds to seconds, for example 1500000 µs becomes 1.5 s. The fixed y of
                // 0.1 places each marker at one height.
                xValues[i] = spikes[i] / 1e6;
                yValues[i] = 0.1;
            }

            this.AddSpikeEventData(xValues, yValues);
        }

        /// <summary>
        /// Adds new electrode data to the display.
        /// </summary>
        /// <param name="electrodeData">The electrode data.</param>
        /// <param name="spikes">The spikes.</param>
        /// <param name="electrodeSampleRate">The electrode sample rate.</param>
        /// <param name="electrodeAdcStepFactor">The electrode ADC step factor.</param>
        public void AddElectrodeData(DataChunk<int> electrodeData, List<long> spikes, decimal electrodeSampleRate, decimal electrodeAdcStepFactor)
        {
            var xValues = new List<double>();
            var yValues = new List<double>();

            for (var i = 0; i < electrodeData.Data.Length; i++)
            {
                // Sample i sits at the chunk start plus i sample periods; at 10000 Hz with a chunk
                // start of 2000000 µs, sample 5 lands at 2.0005 s.
                xValues.Add((electrodeData.TimeStamp / 1.0e6) + i * (1.0 / (double)electrodeSampleRate));
                // Raw ADC counts times the step factor give voltage.
                yValues.Add(electrodeData.Data[i] * (double)electrodeAdcStepFactor);
            }

            this.AddChannelData(xValues, yValues);
            // Channel data is added before spikes, in two separate suspensions, so the chart can
            // render between them.
            this.AppendSpikeData(spikes);
        }
    }
}
