/*
 * Holds one channel's raw and filtered sample series for a SciChart plot, along with visibility
 * flags and the x and voltage axis ranges. Each add call replaces a series rather than extending
 * it, so the plot shows only the latest data passed in. Once a plot surface is attached, each
 * clear-and-append runs inside SuspendUpdates, so the chart redraws once after both steps instead
 * of showing a briefly empty series.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;

namespace AlvaLio.FilterAnalyzerDisplay
{
    public class FilterTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        private IDataSeries<double, double> rawData;
        private IDataSeries<double, double> filteredData;
        private bool showSourceSignal;
        private bool showFilteredSignal;

        public IDataSeries<double, double> RawData
        {
            get
            {
                return rawData;
            }

            set
            {
                rawData = value;
                OnChanged("RawData");
            }
        }
        public IDataSeries<double, double> FilteredData
        {
            get
            {
                return filteredData;
            }

            set
            {
                filteredData = value;
                OnChanged("FilteredData");
            }
        }

        /// <summary>
        /// These flags only raise change notifications; nothing in this class hides or alters the
        /// series.
        /// </summary>
        public bool ShowSourceSignal
        {
            get { return showSourceSignal; }
            set
            {
                if (showSourceSignal != value)
                {
                    showSourceSignal = value;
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
                    OnChanged("ShowFilteredSignal");
                }
            }
        }

        /// <summary>
        /// Integer microvolt bounds are widened into a double range for the y axis.
        /// </summary>
        public void SetVoltageRange(int min, int max)
        {
            VoltageRange = new DoubleRange(min, max);
        }

        /// <summary>
        /// Unlike ClearAllData, this clears without suspending plot updates.
        /// </summary>
        public void ClearFilterData()
        {
            FilteredData.Clear();
        }

        public void ClearAllData()
        {
            // With no surface attached yet there is nothing to suspend, so the series are cleared
            // directly.
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    RawData.Clear();
                    FilteredData.Clear();
                }
            }
            else
            {
                RawData.Clear();
                FilteredData.Clear();
            }
        }

        public void AddChannelData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // Clear comes before Append, so earlier samples never remain alongside the new
                    // ones.
                    RawData.Clear();
                    RawData.Append(xValues, new IEnumerable<double>[] { yValues });
                }
            }
            else
            {
                RawData.Clear();
                RawData.Append(xValues, new IEnumerable<double>[] { yValues });
            }
        }
        public void AddFilterData(IEnumerable<double> xValuesFilter, IEnumerable<double> yValuesFilter)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    FilteredData.Clear();
                    FilteredData.Append(xValuesFilter, new IEnumerable<double>[] { yValuesFilter });
                }
            }
            else
            {
                FilteredData.Clear();
                FilteredData.Append(xValuesFilter, new IEnumerable<double>[] { yValuesFilter });
            }
        }
    
        public FilterTraceDisplayViewModel()
        {
            RawData = new XyDataSeries<double, double>();
            FilteredData = new XyDataSeries<double, double>();
            // A placeholder window until SetXAxisRange or XScaleToFit sets the real one.
            XAxisRange = new DoubleRange(0, 1);
            // Callers overwrite this through SetVoltageRange before display.
            VoltageRange = new DoubleRange(-100, 100);
            // Set later through PlotSurface when the overview chart surface initializes.
            plotSurface = null;
            ShowSourceSignal = true;
            ShowFilteredSignal = true;
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        /// <summary>
        /// Spans both series. For example, raw data covering 2.0 to 2.999 and filtered data
        /// covering 2.0 to 3.004 give an axis from 2.0 to 3.004.
        /// </summary>
        public void XScaleToFit()
        {
            SetXAxisRange(XMin, XMax);
        }

        private double XMin
        {
            get
            {
                return Math.Min((double)rawData.XMin, (double)filteredData.XMin);
            }
        }

        private double XMax
        {
            get
            {
                return Math.Max((double)rawData.XMax, (double)filteredData.XMax);
            }
        }
    }
}
