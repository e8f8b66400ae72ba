/*
 * Plots PSTH analyzer results as coloured scatter traces in a SciChart surface, with one series
 * per distinct parameter, each bound to its own Y axis. The constructor builds the series, and
 * AddParameterData appends one point per series for each result, using the result's timestamp as
 * X. Series are looked up by casting the parameter to an int index, so the order they are added in
 * matters. SetParameters shows or hides series, and the range setters replace whole axis ranges so
 * that OnChanged runs.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlvaLio.Common;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Data.Model;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;

namespace AlvaLio.PsthDisplay
{
    public class PsthAnalyzerTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Uses a default marker diameter of 2 for both marker width and height.
        /// </summary>
        public PsthAnalyzerTraceDisplayViewModel() : this(2)
        {
        }

        /// <summary>
        /// Gives the Y-axis id for each parameter's series. The constructor looks up every enum
        /// value here, and parameterColor is used the same way.
        /// </summary>
        readonly Dictionary<EnPsthAnalyzerParameter, string> parameterAxisId = new Dictionary<EnPsthAnalyzerParameter, string>
        {
            {EnPsthAnalyzerParameter.NumberOfSpikes, NumberAxisId},
            {EnPsthAnalyzerParameter.MeanSpikeFrequency, FrequencyAxisId},
            {EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike, TimeAxisId}
        };

        readonly Dictionary<EnPsthAnalyzerParameter, Color> parameterColor = new Dictionary<EnPsthAnalyzerParameter, Color>
        {
            {EnPsthAnalyzerParameter.NumberOfSpikes, Colors.DarkOrange},
            {EnPsthAnalyzerParameter.MeanSpikeFrequency, Colors.Red},
            {EnPsthAnalyzerParameter.RelativeTimestampOfFirstSpike, Colors.Cyan}
        };

        protected PsthAnalyzerTraceDisplayViewModel(double markerDiameter)
        {
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();

            // Distinct keeps one entry per numeric value, so enum names that share a value still
            // produce a single series.
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().Distinct())
            {
                var pointMarker = new EllipsePointMarker
                {
                    Height = markerDiameter, Width = markerDiameter,
                    Stroke = parameterColor[parameter],
                    Fill = parameterColor[parameter]
                };

                var rSeriesVm = new XyScatterRenderableSeriesViewModel
                {
                    DataSeries = new XyDataSeries<double, double>(),
                    StyleKey = "ScatterStyle",
                    PointMarker = pointMarker,
                    Stroke = parameterColor[parameter],
                    XAxisId = XAxisId,
                    YAxisId = parameterAxisId[parameter],
                    ResamplingMode = SciChart.Data.Numerics.ResamplingMode.None
                };
                // Later code indexes this collection by (int)parameter, so a series' position must
                // equal its parameter's numeric value.
                RenderableSeriesViewModels.Add(rSeriesVm);
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; }

        public static string XAxisId => "XAxis1";

        public static string TimeAxisId => "TimeAxisId";

        public static string FrequencyAxisId => "FrequencyAxis";

        public static string NumberAxisId => "NumberAxis";

        private IRange numberRange;

        private IRange frequencyRange;

        private IRange timeRange;

        public IRange TimeRange
        {
            get => timeRange;
            set 
            {
                timeRange = value;
                OnChanged();
            }
        }

        public IRange FrequencyRange
        {
            get => frequencyRange;
            set
            {
                frequencyRange = value;
                OnChanged();
            }
        }
        public IRange NumberRange
        { 
            get => numberRange;
            set
            {
                numberRange = value;
                OnChanged();
            }
        }
        /// <summary>
        /// Builds a new DoubleRange and assigns it through the property, so OnChanged fires.
        /// Changing Min or Max on the existing range object would bypass the setter.
        /// </summary>
        public void SetTimeRange(double min, double max)
        {
            TimeRange = new DoubleRange { Min = min, Max = max };
        }

        public void SetFrequencyRange(double min, double max)
        {
            FrequencyRange = new DoubleRange { Min = min, Max = max };
        }

        public void SetNumberRange(double min, double max)
        {
            NumberRange = new DoubleRange { Min = min, Max = max };
        }

        public void SetXAxisRange(double from, double to)
        {
            // Uses the base class's XAxisRange, shared by every series through XAxisId.
            XAxisRange = new DoubleRange(from, to);
        }

        public void ClearAllData()
        {
            // If plotSurface is null, the using block receives null and nothing is suspended, but
            // the series are still cleared.
            using (plotSurface?.SuspendUpdates())
            {
                foreach (IRenderableSeriesViewModel rSeriesVm in RenderableSeriesViewModels)
                {
                    rSeriesVm.DataSeries.Clear(false);
                }
            }
        }

        public void AddParameterData(PsthAnalyzerData analyzerData)
        {
            // Suspending updates lets the X and Y values added for all series be drawn once, not
            // once per added value.
            using (plotSurface?.SuspendUpdates())
            {
                AddParameterDataInternal(analyzerData);
            }
        }

        private void AddParameterDataInternal(PsthAnalyzerData analyzerData)
        {
            foreach (var parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().Distinct())
            {
                // Divides the timestamp by one million, so a timestamp of 2,500,000 plots at X =
                // 2.5. Every series gets the same X value.
                RenderableSeriesViewModels[(int)parameter].DataSeries.XValues.Add(analyzerData.Timestamp / 1000000.0);
            }

            // The Y indices are fixed at 0, 1 and 2 and pair with the X values added above, giving
            // each series one X and one Y per call.
            RenderableSeriesViewModels[0].DataSeries.YValues.Add(analyzerData.NumberOfSpikes);
            RenderableSeriesViewModels[1].DataSeries.YValues.Add(analyzerData.MeanSpikeFrequency);
            RenderableSeriesViewModels[2].DataSeries.YValues.Add(analyzerData.RelativeTimestampOfFirstSpike);
        }

        public virtual void SetParameters(List<EnPsthAnalyzerParameter> parameters)
        {
            foreach (EnPsthAnalyzerParameter parameter in Enum.GetValues(typeof(EnPsthAnalyzerParameter)).Cast<EnPsthAnalyzerParameter>().Distinct())
            {
                // A series is visible only if its parameter is in the list, so an empty list hides
                // every trace.
                RenderableSeriesViewModels[(int)parameter].IsVisible = parameters.Contains(parameter);
            }
        }

        internal void SetVisibleXRange(double from, double to, long timestamp)
        {
            // Sets the same XAxisRange as SetXAxisRange. The timestamp argument does not affect
            // the result.
            XAxisRange = new DoubleRange(from, to);
        }

        /// <summary>
        /// Always reports non-empty, whatever the series contain.
        /// </summary>
        public override bool Empty => false;
    }
}
