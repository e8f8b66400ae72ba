/*
 * Presents burst analyzer results as scatter plots against time, with one series per
 * EnBurstAnalyzerParameter value. Each series has its own color and its own Y axis, and all of
 * them share one X axis. The constructor builds the series in enum order, and every later method
 * finds a parameter's series by casting the enum value to an int index into
 * RenderableSeriesViewModels, so the list order must stay as built. AddData appends one point per
 * burst to every series, ClearAllData empties them, and SetParameters shows or hides them. The
 * range setters replace axis ranges and raise change notifications for the bound chart. When a
 * plot surface is set, data changes run inside SuspendUpdates so the chart redraws once per batch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

using GalteLio.Parameter;

using AlvaLio.Common;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class BurstAnalyzerParameterTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        private IRange timeRange;
        private IRange countRange;
        private IRange frequencyRange;
        private IRange time2Range;

        public BurstAnalyzerParameterTraceDisplayViewModel()
            : this(2d)
        {
            
        }

        /// <summary>
        /// Maps each parameter to the Y axis its series is drawn on, with Duration and
        /// InterBurstInterval on separate time axes. The constructor looks up every enum value
        /// here, so a new enum value needs an entry or construction throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<EnBurstAnalyzerParameter, string> parameterAxisId = new Dictionary<EnBurstAnalyzerParameter, string>
                                                                                        {
                                                                                            { EnBurstAnalyzerParameter.Duration, TimeAxisId },
                                                                                            { EnBurstAnalyzerParameter.SpikeFrequency, FrequencyAxisId },
                                                                                            { EnBurstAnalyzerParameter.SpikeCount, CountAxisId },
                                                                                            { EnBurstAnalyzerParameter.InterBurstInterval, Time2AxisId }
                                                                                        };

        /// <summary>
        /// Stroke and fill color per parameter, looked up the same way, so a missing entry also
        /// makes the constructor throw.
        /// </summary>
        private readonly Dictionary<EnBurstAnalyzerParameter, Color> parameterColor = new Dictionary<EnBurstAnalyzerParameter, Color>
                                                                                      {
                                                                                          { EnBurstAnalyzerParameter.Duration, Colors.Cyan },
                                                                                          { EnBurstAnalyzerParameter.SpikeFrequency, Colors.Red },
                                                                                          { EnBurstAnalyzerParameter.SpikeCount, Colors.DarkOrange },
                                                                                          { EnBurstAnalyzerParameter.InterBurstInterval, Colors.GreenYellow }
                                                                                       };

        /// <summary>
        /// Field initializers run before this body, so both dictionaries are already filled when
        /// the loop reads them. The parameterless constructor passes a marker diameter of 2, giving
        /// circles 2 units wide and high.
        /// </summary>
        protected BurstAnalyzerParameterTraceDisplayViewModel(double markerDiameter)
        {
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();

            // Enum.GetValues returns the values sorted by numeric value and Distinct drops aliases
            // that share a value, so series are added in ascending enum order. Indexing by
            // (int)item elsewhere matches a series only while the values run 0, 1, 2, 3 without
            // gaps.
            foreach (var item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().Distinct())
            {
                var marker = new EllipsePointMarker {
                                                        Height = markerDiameter,
                                                        Width = markerDiameter,
                                                        Stroke = parameterColor[item],
                                                        Fill = parameterColor[item]
                                                    };

                // Each series starts empty and is tied to the shared XAxisId and the parameter's
                // own Y axis. ResamplingMode.None keeps every burst point rather than letting the
                // chart thin out dense data.
                var newSeries = new XyScatterRenderableSeriesViewModel {
                                                                            DataSeries = new XyDataSeries<double, double>(),
                                                                            StyleKey = "ScatterStyle",
                                                                            PointMarker = marker,
                                                                            Stroke = parameterColor[item],
                                                                            XAxisId = XAxisId,
                                                                            YAxisId = parameterAxisId[item],
                                                                            ResamplingMode = ResamplingMode.None
                                                                        };

                RenderableSeriesViewModels.Add(newSeries);
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

        public static string TimeAxisId => "TimeAxis";

        public static string FrequencyAxisId => "FrequencyAxis";

        public static string CountAxisId => "CountAxis";

        public static string Time2AxisId => "TimeAxis2";

        public IRange TimeRange
        {
            get
            {
                return timeRange;
            }
            set
            {
                timeRange = value;
                // The name passed to OnChanged must match the property name, or bindings will not
                // pick up the new range; the other three range properties follow the same pattern.
                OnChanged("TimeRange");
            }
        }

        public IRange CountRange
        {
            get
            {
                return countRange;
            }
            set
            {
                countRange = value;
                OnChanged("CountRange");
            }
        }

        public IRange FrequencyRange
        {
            get
            {
                return frequencyRange;
            }
            set
            {
                frequencyRange = value;
                OnChanged("FrequencyRange");
            }
        }

        public IRange Time2Range
        {
            get
            {
                return time2Range;
            }
            set
            {
                time2Range = value;
                OnChanged("Time2Range");
            }
        }

        /// <summary>
        /// A mutable static field that is read only when series are created, so assigning it later
        /// does not move existing series to another axis.
        /// </summary>
        public static string XAxisId = "XAxisId";

        /// <summary>
        /// Each Set...Range method wraps min and max in a new DoubleRange and assigns it through
        /// the property, which raises the change notification.
        /// </summary>
        public void SetTimeRange(double min, double max)
        {
            TimeRange = new DoubleRange(min, max);
        }

        public void SetCountRange(double min, double max)
        {
            CountRange = new DoubleRange(min, max);
        }

        public void SetFrequencyRange(double min, double max)
        {
            FrequencyRange = new DoubleRange(min, max);
        }

        public void SetTime2Range(double min, double max)
        {
            Time2Range = new DoubleRange(min, max);
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        public void ClearAllData()
        {
            // With a surface present, clearing inside SuspendUpdates lets the chart redraw once
            // after all series are emptied, not once per series; without a surface the series are
            // cleared directly.
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var item in RenderableSeriesViewModels)
                    {
                        item.DataSeries.Clear(false);
                    }
                }
            }
            else
            {
                foreach (var item in RenderableSeriesViewModels)
                {
                    item.DataSeries.Clear(false);
                }
            }
        }

        internal void AddData(BurstAnalyzerData burstAnalyzerData)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    InternalAddData(burstAnalyzerData);
                }
            }
            else
            {
                InternalAddData(burstAnalyzerData);
            }
        }

        /// <summary>
        /// Every series gets the same X value for a burst, and then each gets exactly one Y value,
        /// which keeps the X and Y counts equal in all series. The timestamp is divided by
        /// 1,000,000, so a timestamp of 2,500,000 plots at x = 2.5.
        /// </summary>
        private void InternalAddData(BurstAnalyzerData burstAnalyzerData)
        {
            foreach (var item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().Distinct())
            {
                RenderableSeriesViewModels[(int)item].DataSeries.XValues.Add(burstAnalyzerData.Timestamp/1000000.0);
            }

            RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.Duration].DataSeries.YValues.Add((double)burstAnalyzerData.Duration);
            RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.SpikeCount].DataSeries.YValues.Add((double)burstAnalyzerData.SpikeCount);
            RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.SpikeFrequency].DataSeries.YValues.Add(burstAnalyzerData.SpikeFrequency);
            // long.MinValue marks a burst with no inter-burst interval, and it is stored as NaN so
            // that sentinel never appears as a numeric value on the interval axis.
            RenderableSeriesViewModels[(int)EnBurstAnalyzerParameter.InterBurstInterval].DataSeries.YValues.Add(burstAnalyzerData.InterBurstInterval != long.MinValue ? burstAnalyzerData.InterBurstInterval : double.NaN);
        }

        /// <summary>
        /// A series is visible only if its parameter is in the list. An empty list hides all
        /// series, and parameters must not be null.
        /// </summary>
        public virtual void SetParameters(List<EnBurstAnalyzerParameter> parameters)
        {
            foreach (var item in Enum.GetValues(typeof(EnBurstAnalyzerParameter)).Cast<EnBurstAnalyzerParameter>().Distinct())
            {
                RenderableSeriesViewModels[(int) item].IsVisible = parameters.Contains(item);
            }
        }

        internal void SetChartDisplayRange(double fromSeconds, double toSeconds, long maxTimestamp)
        {
            // Sets the shared X axis range from fromSeconds to toSeconds, the same way
            // SetXAxisRange does.
            XAxisRange = new DoubleRange(fromSeconds, toSeconds);
        }
    }
}
