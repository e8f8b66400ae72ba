/*
 * Drives the single enlarged trace view. It reuses the parent's min/max bucketing, but
 * SetChannelData can seed it with another series' points and that trace's partly filled bucket, so
 * later AddChannelData calls carry on from there. It also keeps its own MaxTimestamp and axis
 * formatters.
 */
#region Using directives

using Branelor.DataStream;
using Branelor.MeaConfigurations;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using GalteLio;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

#endregion

namespace AlvaLio.LongtermDisplayDisplay
{
    public class LongtermDisplayZoomDisplayViewModel : LongtermTraceDisplayViewModel
    {
        private string timeAxisDescription;
        private TimeAxisLabelFormatter xTimeAxisLabelFormatter;

        /// <summary>
        /// Sets the initial window right away. MaxTimestamp is still zero at this point, so the
        /// range is 0 to the window length.
        /// </summary>
        public LongtermDisplayZoomDisplayViewModel(LongTermTimeResolutionInterval timeResolutionInterval) : base(timeResolutionInterval)
        {
            this.SetTimeAxisRange();
        }

        #region Public properties
        
        public TimeAxisLabelFormatter XTimeAxisLabelFormatter
        {
            get => xTimeAxisLabelFormatter;
            set
            {
                if (xTimeAxisLabelFormatter != value)
                {
                    xTimeAxisLabelFormatter = value;
                    OnChanged("XTimeAxisLabelFormatter");
                }
            }
        }

        /// <summary>
        /// The getter wraps the stored unit text, so setting "mV" yields "Voltage (mV)".
        /// </summary>
        public string VoltageAxisDescription
        {
            get => $@"Voltage ({timeAxisDescription})";
            set { timeAxisDescription = value; OnChanged("VoltageAxisDescription"); }
        }

        public VoltageAxisLabelFormatter VoltageAxisLabelFormatter { get; set; }

        /// <summary>
        /// Follows the same rule as the overview's property: only increases are taken, except 0,
        /// which resets. Each accepted value recomputes this trace's window.
        /// </summary>
        internal long MaxTimestamp
        {
            get => maxTimestamp;
            set
            {
                if (value == 0 || maxTimestamp < value)
                {
                    maxTimestamp = value;
                    SetTimeAxisRange();
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the current points with a point-by-point copy of dataSeries and takes over
        /// counter and the min/max values, which make up the source trace's open bucket, so the
        /// next sample continues that bucket. With a plot surface, updates are suspended so the
        /// chart redraws once at the end rather than per point.
        /// </summary>
        internal void SetChannelData(XyDataSeries<double,double> dataSeries, long counter, double xMinValue, double xMaxValue, double yMinValue, double yMaxValue)
        {
            if (this.plotSurface != null)
            {
                using (var sus = this.plotSurface.SuspendUpdates())
                {
                    ElectrodeRawData.Clear();
                    for (int i = 0; i < dataSeries.Count; i++)
                    {
                        var x = dataSeries.XValues[i];
                        var y = dataSeries.YValues[i];
                        
                        this.ElectrodeRawData.XValues.Add(x);
                        this.ElectrodeRawData.YValues.Add(y);
                    }
                    count = counter;
                    this.xMinValue = xMinValue; this.xMaxValue = xMaxValue; this.yMinValue = yMinValue; this.yMaxValue = yMaxValue;
                }
            }
            else
            {
                ElectrodeRawData.Clear();
                for (int i = 0; i < dataSeries.Count; i++)
                {
                    var x = dataSeries.XValues[i];
                    var y = dataSeries.YValues[i];

                    this.ElectrodeRawData.XValues.Add(x);
                    this.ElectrodeRawData.YValues.Add(y);
                }
                count = counter;
                this.xMinValue = xMinValue; this.xMaxValue = xMaxValue; this.yMinValue = yMinValue; this.yMaxValue = yMaxValue;
            } 
        }

        /// <summary>
        /// Uses the same window rule as the overview. For example, MaxTimestamp 7,200,000,000 µs
        /// with a 3600 s window gives 3600 to 7200 s.
        /// </summary>
        public void SetTimeAxisRange()
        {
            var max = Math.Max(
                MaxTimestamp / 1000000.0, 
                TimeResolutionInterval.ActualValueInSecondsD);
            var min = max > TimeResolutionInterval.ActualValueInSecondsD
                ? max - TimeResolutionInterval.ActualValueInSecondsD
                : 0;

            SetTimeAxisRange(min, max, MaxTimestamp);
        }

        #endregion
    }
}
