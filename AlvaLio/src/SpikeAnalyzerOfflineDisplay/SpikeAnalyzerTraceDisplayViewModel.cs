/*
 * Holds one channel's spike-analyzer plot: one scatter series per EnAllSpikeAnalyzerParameter
 * value, each with its own color and Y axis, all sharing a time X axis in seconds. The constructor
 * builds the series in enum order. Later methods address them by casting the enum value to a list
 * index, so series order, enum values and the fixed ISI/frequency/number slots in AddDataToSeries
 * must stay aligned. When a plot surface is attached, appends and clears run under its update
 * suspension. Axis ranges and the total-spike-count flag are notifying properties for binding.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using AlvaLio.Common;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using Color = System.Windows.Media.Color;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class SpikeAnalyzerTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Fixed at construction. It decides whether the total spike count can ever be reported as
        /// shown.
        /// </summary>
        private readonly bool isTraceDisplay;
        private IRange numberRange;
        private IRange frequencyRange;
        private IRange timeRange;
        private bool isTotalCountHidden;
        private int totalNumberOfSpikes;

        public SpikeAnalyzerTraceDisplayViewModel(bool isTraceDisplay)
            : this(2, isTraceDisplay)
        {
        }


        /// <summary>
        /// Each enum value needs an entry here and in parameterColor, because the constructor looks
        /// up every value and a missing key throws. Field initializers run before the constructor
        /// body, so both tables are ready when it reads them.
        /// </summary>
        readonly Dictionary<EnAllSpikeAnalyzerParameter,string> parameterAxisId = new Dictionary<EnAllSpikeAnalyzerParameter, string>
        {
            {EnAllSpikeAnalyzerParameter.ISI,TimeAxisId},
            {EnAllSpikeAnalyzerParameter.frequency,FrequencyAxisId},
            {EnAllSpikeAnalyzerParameter.number,NumberAxisId},
        };

        readonly Dictionary<EnAllSpikeAnalyzerParameter, Color> parameterColor = new Dictionary<EnAllSpikeAnalyzerParameter, Color>
        {
            {EnAllSpikeAnalyzerParameter.ISI,Colors.Cyan},
            {EnAllSpikeAnalyzerParameter.frequency,Colors.Red},
            {EnAllSpikeAnalyzerParameter.number,Colors.DarkOrange},
        };

        /// <summary>
        /// markerDiameter sets both the width and the height of every point marker. The public
        /// constructor passes 2.
        /// </summary>
        protected SpikeAnalyzerTraceDisplayViewModel(double markerDiameter, bool isTraceDisplay)
        {
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            // Enum.GetValues returns values sorted by their numeric value, and Distinct drops
            // aliases that share a value. Series index i therefore holds the parameter whose value
            // is i only if the values run 0, 1, 2 without gaps.
            foreach (EnAllSpikeAnalyzerParameter item in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
            {
                var dataseries = new XyDataSeries<double, double>();
                var marker = new EllipsePointMarker
                {
                    Height = markerDiameter, 
                    Width =  markerDiameter,
                    Stroke = parameterColor[item],
                    Fill = parameterColor[item]
                };

                // Resampling is off, so every point is drawn instead of a reduced set.
                var series = new XyScatterRenderableSeriesViewModel
                {
                    DataSeries = dataseries,
                    StyleKey = "ScatterStyle",
                    PointMarker = marker,
                    Stroke = parameterColor[item],
                    YAxisId = parameterAxisId[item],
                    ResamplingMode = SciChart.Data.Numerics.ResamplingMode.None
                };
                RenderableSeriesViewModels.Add(series);
            }

            this.isTraceDisplay = isTraceDisplay;
        }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

        /// <summary>
        /// Each series binds to one of these Y axis IDs by name, so the view's axes must carry the
        /// same IDs.
        /// </summary>
        public static string TimeAxisId => "TimeAxis";
        public static string FrequencyAxisId => "FrequencyAxis";
        public static string NumberAxisId => "NumberAxis";

        public int TotalNumberOfSpikes
        {
            get => totalNumberOfSpikes;
            set
            {
                totalNumberOfSpikes = value;
                OnChanged(nameof(TotalNumberOfSpikes));
            }
        }

        public IRange TimeRange
        {
            get => timeRange;
            set
            {
                timeRange = value;
                OnChanged(nameof(TimeRange));
            }
        }

        public IRange FrequencyRange
        {
            get => frequencyRange;
            set
            {
                frequencyRange = value;
                OnChanged(nameof(FrequencyRange));
            }
        }

        public IRange NumberRange
        {
            get => numberRange;
            set
            {
                numberRange = value;
                OnChanged(nameof(NumberRange));
            }
        }

        public bool IsTotalCountHidden
        {
            // For a trace display, the getter returns the stored flag. Otherwise it always returns
            // true, while the setter still stores the value and notifies.
            get => !isTraceDisplay? true : isTotalCountHidden;
            set
            {
                isTotalCountHidden = value;
                OnChanged(nameof(IsTotalCountHidden));
            }
        }

        public void SetTimeRange(double min, double max)
        {
            TimeRange = new DoubleRange() { Min = min, Max = max };
        }

        public void SetFrequencyRange(double min, double max)
        {
            FrequencyRange = new DoubleRange() { Min = min, Max = max };
        }

        public void SetNumberRange(double min, double max)
        {
            NumberRange = new DoubleRange() { Min = min, Max = max };
        }

        public void SetXAxisRange(double from, double to)
        {
            XAxisRange = new DoubleRange(from, to);
        }

        public void ClearAllData()
        {
            // With a surface attached, all series are cleared inside one update suspension, so the
            // chart redraws once at the end. Without a surface the series are cleared directly.
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var rsvm in RenderableSeriesViewModels)
                    {
                        rsvm.DataSeries.Clear();
                    }
                }
                return;
            }
            foreach (var rsvm in RenderableSeriesViewModels)
            {
                rsvm.DataSeries.Clear();
            }
        }

        /// <summary>
        /// Batches in the same way as ClearAllData, appending the whole list under one suspension
        /// when a surface is attached.
        /// </summary>
        public void AddParameterData(List<SpikeAnalyzerData> analyzerData)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    AddDataToSeries(analyzerData);
                }
            }
            else
            {
                AddDataToSeries(analyzerData);
            }
        }

        void AddDataToSeries( List<SpikeAnalyzerData> analyzerData)
        {
            foreach (var item in analyzerData)
            {
                foreach (EnAllSpikeAnalyzerParameter enParamItem in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
                {
                    // Each sample adds its timestamp to every series' X values, which keeps the X
                    // and Y counts equal across series. Dividing by 1e6 turns a timestamp of
                    // 1,500,000 into 1.5 s.
                    RenderableSeriesViewModels[(int)enParamItem].DataSeries.XValues.Add(item.timestamp / 1e6);
                }

                // Fixed slots: index 0 gets isi, 1 gets frequency and 2 gets number. These match
                // the axis and color tables only while ISI, frequency and number cast to 0, 1 and
                // 2.
                RenderableSeriesViewModels[0].DataSeries.YValues.Add(item.isi);
                RenderableSeriesViewModels[1].DataSeries.YValues.Add(item.frequency);
                RenderableSeriesViewModels[2].DataSeries.YValues.Add(item.number);
            }
        }

        /// <summary>
        /// Makes visible exactly the series whose parameter is in the list. An empty list hides
        /// them all and a null list throws. Derived view models can override this.
        /// </summary>
        public virtual void SetParameters(List<EnAllSpikeAnalyzerParameter> parameters)
        {
            foreach (EnAllSpikeAnalyzerParameter param in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Cast<EnAllSpikeAnalyzerParameter>().Distinct())
            {
                RenderableSeriesViewModels[(int)param].IsVisible = parameters.Contains(param);
            }
        }

        /// <summary>
        /// Sets the visible X range in seconds from the overview's sliding window.
        /// </summary>
        internal void SetXAxisRange(double minTimeStampInSecond, double maxTimestampInSecond, long timestamp)
        {
            XAxisRange = new DoubleRange(minTimeStampInSecond, maxTimestampInSecond);
        }

    }



}
