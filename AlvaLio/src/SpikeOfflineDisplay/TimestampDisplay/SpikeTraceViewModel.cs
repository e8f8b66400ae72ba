/*
 * Holds two chart series for a timestamp display: the continuous channel signal in ChartData and
 * the spike event points in SpikeEventData. Data arrives by appending batches, and clearing
 * empties the series in place, so the same objects stay bound to the chart. When a plot surface is
 * attached, each append or clear runs inside a suspended-update block, so the chart redraws once
 * per call; without a surface the same work runs directly. XScaleToFit derives the x range from
 * both series and falls back to ChartData alone when there are no spike events. The constructor is
 * protected, so only derived types create instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlvaLio.Common;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Data.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using YAXLib;

namespace AlvaLio.SpikeOfflineDisplay.TimestampDisplay
{
    public class SpikeTraceViewModel : TraceDisplayViewModelBase
    {

        /// <summary>
        /// Only replacing the whole series raises a ChartData change here; appends and clears
        /// modify the same object.
        /// </summary>
        private IDataSeries<double,double> chartData;
        public IDataSeries<double,double> ChartData
        {
            get
            {
                return chartData;
            }
            set
            {
                chartData = value;                
                OnChanged("ChartData");
            }
        }

        private IDataSeries<double,double> spikeEventData;
        public IDataSeries<double,double> SpikeEventData
        {
            get
            {
                return spikeEventData;
            }
            set
            {
                spikeEventData = value;
                OnChanged("SpikeEventData");
            }
        }

        /// <summary>
        /// Both series start empty, and the voltage range is created without bounds.
        /// </summary>
        protected SpikeTraceViewModel()
        {
            chartData = new XyDataSeries<double,double>();
            spikeEventData = new XyDataSeries<double,double>();

            xAxisRange = new DoubleRange(0, 1000);
            voltageRange = new DoubleRange();
        }

        /// <summary>
        /// ChartData must have points and SpikeEventData is read only when it has points; XMin of
        /// an empty series is not a usable number for the cast.
        /// </summary>
        private double XMin
        {
            get { return SpikeEventData.Count == 0 ? (double)ChartData.XMin : Math.Min((double)ChartData.XMin, (double)SpikeEventData.XMin); }
        }

        /// <summary>
        /// Follows the same rule as XMin: signal up to 50 and spikes up to 48 give 50, and empty
        /// SpikeEventData is ignored.
        /// </summary>
        private double XMax
        {
            get { return SpikeEventData.Count == 0 ? (double)ChartData.XMax : Math.Max((double)ChartData.XMax, (double)SpikeEventData.XMax); }
        }

        public void XScaleToFit()
        {
            // Only ChartData must hold points; XMin and XMax skip SpikeEventData while it is empty.
            if (ChartData.Count > 0)
            {
                SetXAxisRange((double)XMin, (double)XMax);
            }
        }

        public void SetXAxisRange(double from, double to)
        {
            // Changes the existing range object in place rather than assigning a new one to
            // XAxisRange.
            XAxisRange.SetMinMax(from, to);
        }

        public virtual void SetVoltageRange(double min, double max)
        {
            // A new range object is assigned here, unlike SetXAxisRange, which changes the
            // existing one.
            VoltageRange = new DoubleRange { Min = min, Max = max };
        }

        public void ClearSpikeData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                    SpikeEventData.Clear();
            }
            else
            {
                SpikeEventData.Clear();
            }
        }

        public void ClearAllData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    ChartData.Clear();
                    SpikeEventData.Clear();
                }
            }
            else
            {
                ChartData.Clear();
                SpikeEventData.Clear();
            }
        }

        /// <summary>
        /// yValues is passed as a one-element array of y sequences, and its values pair one to one
        /// with xValues.
        /// </summary>
        public void AddChannelData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // An empty batch is skipped, so Append is never called with no points.
                    if (xValues.Any())
                        ChartData.Append(xValues, new IEnumerable<double>[] { yValues });
                }
            }
            else
            {
                if (xValues.Any())
                    ChartData.Append(xValues, new IEnumerable<double>[] { yValues });
            }
        }

        /// <summary>
        /// Follows the same pattern as AddChannelData but fills the spike event series, which
        /// XScaleToFit takes into account once it holds points.
        /// </summary>
        public void AddSpikeEventData(IEnumerable<double> xValuesSpikeEvents, IEnumerable<double> yValuesSpikeEvents)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    if (xValuesSpikeEvents.Any())
                        SpikeEventData.Append(xValuesSpikeEvents, new IEnumerable<double>[] { yValuesSpikeEvents });
                }
            }
            else
            {
                if (xValuesSpikeEvents.Any())
                    SpikeEventData.Append(xValuesSpikeEvents, new IEnumerable<double>[] { yValuesSpikeEvents });
            }
        }
    }
}
