/*
 * Holds one zoom trace's XY series and its axis ranges. When a chart surface is known, series
 * changes run inside SuspendUpdates so the chart redraws once per batch of changes. AddChannelData
 * replaces the series content instead of extending it, and XScaleToFit takes the x range from the
 * series bounds.
 */
using AlvaLio.Common;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Data.Model;
using System.Collections.Generic;

namespace AlvaLio.DataDisplayAnalyzer
{
    /// <summary>
    /// ViewModel for TraceDisplay, holds a data series that can contains samples of multiple channels.
    /// </summary>
    public class DataTraceDisplayViewModel:TraceDisplayViewModelBase
    {
        private IDataSeries<double, double> data;

        public IDataSeries<double, double> Data
        {
            get { return data; }
            set
            {
                data = value;
                OnChanged("Data");
            }
        }

        public void SetVoltageRange(int min, int max)
        {
            VoltageRange = new DoubleRange
            {
                Max = max,
                Min = min
            };
        }

        /// <summary>
        /// Resets the data series and removes all set data.
        /// </summary>
        public void ClearData()
        {
            if (plotSurface != null)
            {
                // Disposing the suspension token at the end of the using block lets the chart
                // redraw once for the cleared series.
                using (plotSurface.SuspendUpdates())
                {
                    Data.Clear();
                }
            }
            else
            {
                Data.Clear();
            }
        }

        public void AddChannelData(IEnumerable<double> xValues, IEnumerable<double> yValues)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // Clearing first means each call shows only the given samples; two calls with
                    // 100 points each leave 100 points, not 200.
                    Data.Clear();
                    Data.Append(xValues,new []{yValues});
                }
            }
            else
            {
                Data.Clear();
                Data.Append(xValues, new[] { yValues });
            }
        }

        public DataTraceDisplayViewModel()
        {
            data = new XyDataSeries<double, double>();
            // The x range defaults to 0 to 1000 until SetXAxisRange or XScaleToFit sets it.
            xAxisRange = new DoubleRange(0, 1000);
            // SetVoltageRange replaces it later.
            voltageRange = new DoubleRange(-100, 100);
            plotSurface = null;
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        public void XScaleToFit()
        {
            SetXAxisRange(XMin, XMax);
        }

        /// <summary>
        /// The series bounds are untyped comparables, so they are cast to double here.
        /// </summary>
        public double XMin => (double) Data.XMin;
        public double XMax => (double) Data.XMax;
    }


}
