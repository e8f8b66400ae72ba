namespace AlvaLio.SpikeExplorerDisplay
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;

    using Branelor.DataStream;
    using Branelor.MeaConfigurations;

    using AlvaLio.WpfHelper.ChartCustomization;

    using SciChart.Charting.Model.ChartData;
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
    using SciChart.Charting.Visuals.Axes.LabelProviders;
    using SciChart.Charting.Visuals.RenderableSeries;
    using SciChart.Data.Model;

    using WpfTools.MVVM;

    /// <summary>
    /// View model for the spike range display.
    /// </summary>
    public class SpikeRangeDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// the tsdensity series.
        /// </summary>
        private IDataSeries tsDensitySeries;
        /// <summary>
        /// Holds the raw timestamp values of the last pushed data, one row per channel in display
        /// order. UpdateSeriesData rebuilds the heat map from it whenever the colour range or
        /// palette changes, so it stays null until data has been pushed.
        /// </summary>
        private double[,] cachedMap;
        private IDataSeries heatMapValueDistributionSeries;

        private double mapMax;
        private double mapMin;
        private double colorMax;
        private double colorMin;
        private double leftAnnotationPos;
        private double rightAnnotationPos;
        private IRange<double> xAxisTotalRange;
        private readonly DiscretizedTimeAxisLabelFormatter timeAxisLabelFormatter;
        private IRange<double> yAxisTotalRange;
        private List<int> keyOrdering;
        private HeatmapColorPalette colorMap;
        private LinearGradientBrush linearGradientBrush;

        /// <summary>
        /// Gets or sets PostDataPushedCommand.
        /// </summary>
        public ICommand PostDataPushedCommand { get; set; }

        /// <summary>
        /// Gets or sets the tsdensity series.
        /// </summary>
        public IDataSeries TsDensitySeries
        {
            get
            {
                return this.tsDensitySeries;
            }

            set
            {
                this.tsDensitySeries = value;
                this.OnChanged("TsDensitySeries");
                this.OnChanged("Empty");
            }
        }

        /// <summary>
        /// Gets the heat map value distribution series.
        /// </summary>
        public IDataSeries HeatMapValueDistributionSeries
        {
            get
            {
                return this.heatMapValueDistributionSeries;
            }

            private set
            {
                this.heatMapValueDistributionSeries = value;
                this.OnChanged("HeatMapValueDistributionSeries");
            }
        }

        /// <summary>
        /// Maps a raw value a into the range given by min and max: values at or below min become 0,
        /// values at or above max become max minus min, and values in between are shifted down by min.
        /// For example, with min 10 and max 50, the value 30 gives 20, 5 gives 0 and 60 gives 40.
        /// </summary>
        private Func<double, double, double, double> ValueTransformation { get; }

        /// <summary>
        /// Gets a value indicating whether the view model has no
        /// Ts TsDensity points to display.
        /// </summary>
        public bool Empty
        {
            get
            {
                // A series that holds zero points also counts as empty, not only a missing one.
                return this.tsDensitySeries == null
                       || this.tsDensitySeries.Count == 0;
            }
        }

        /// <summary>
        /// Gets or sets the maximal color map value.
        /// </summary>
        public double MapMax
        {
            get
            {
                return this.mapMax;
            }

            private set
            {
                if (this.mapMax != value)
                {
                    this.mapMax = value;
                    this.OnChanged("MapMax");

                }
            }
        }

        /// <summary>
        /// Gets or sets the minimal color map value for selection.
        /// </summary>
        public double MapMin
        {
            get
            {
                return this.mapMin;
            }

            private set
            {
                if (this.mapMin != value)
                {
                    this.mapMin = value;
                    this.OnChanged("MapMin");

                }
            }
        }

        /// <summary>
        /// Gets or sets the maximal color map value for selection.
        /// </summary>
        public double ColorMax
        {
            get
            {
                return this.colorMax;
            }

            set
            {
                if (this.colorMax != value)
                {
                    this.colorMax = value;
                    // The palette is updated before UpdateSeriesData rebuilds the series, so the
                    // redrawn heat map uses the new bound. ColorMap is null until
                    // SetLinearGradientBrush assigns one, which then takes the current bounds.
                    if (this.ColorMap != null)
                        this.ColorMap.Maximum = value;
                    this.OnChanged("ColorMax");
                    this.UpdateSeriesData();
                }

            }
        }

        /// <summary>
        /// Gets or sets the minimal color map value for selection.
        /// </summary>
        public double ColorMin
        {
            get
            {
                return this.colorMin;
            }

            set
            {
                if (this.colorMin != value)
                {
                    this.colorMin = value;
                    // The palette is updated before UpdateSeriesData rebuilds the series, so the
                    // redrawn heat map uses the new bound. ColorMap is null until
                    // SetLinearGradientBrush assigns one, which then takes the current bounds.
                    if (this.ColorMap != null)
                        this.ColorMap.Minimum = value;
                    this.OnChanged("ColorMin");
                    this.UpdateSeriesData();
                }
            }
        }

        /// <summary>
        /// Position of the left time selection indicator/annotation.
        /// </summary>
        public double LeftAnnotationPos
        {
            get
            {
                return this.leftAnnotationPos;
            }

            set
            {
                // A value outside XAxisTotalRange is clamped to its nearest end rather than
                // rejected, so the left marker always stays inside the total range.
                if (value < this.xAxisTotalRange.Min)
                {
                    this.leftAnnotationPos = this.xAxisTotalRange.Min;
                }
                else if (value > this.xAxisTotalRange.Max)
                {
                    this.leftAnnotationPos = this.xAxisTotalRange.Max;
                }
                else
                {
                    this.leftAnnotationPos = value;
                }
                this.OnChanged("LeftAnnotationPos");
                this.OnChanged(nameof(this.LeftAnnotationPosInSec));
            }
        }

        /// <summary>
        /// Returns the left annotation position in seconds.
        /// </summary>
        public double LeftAnnotationPosInSec => this.leftAnnotationPos * this.timeAxisLabelFormatter.SecondsPerStep;

        /// <summary>
        /// Position of the right time selection indicator/annotation.
        /// </summary>
        public double RightAnnotationPos
        {
            get
            {
                return this.rightAnnotationPos;
            }

            private set
            {
                // Unlike the left marker, an invalid value here is dropped silently. A value that
                // is not strictly right of the left marker, or that lies past the range maximum,
                // leaves the old position and raises no change notification.
                if (value <= this.leftAnnotationPos)
                {
                    return;
                }

                if (value > this.xAxisTotalRange.Max)
                {
                    return;
                }

                this.rightAnnotationPos = value;
                this.OnChanged("RightAnnotationPos");
                this.OnChanged(nameof(this.RightAnnotationPosInSec));
            }
        }

        /// <summary>
        /// Returns the right annotation position in seconds.
        /// </summary>
        private double RightAnnotationPosInSec => this.rightAnnotationPos * this.timeAxisLabelFormatter.SecondsPerStep;

        /// <summary>
        /// Gets or sets XAxisTotalRange.
        /// </summary>
        public IRange<double> XAxisTotalRange
        {
            get
            {
                return this.xAxisTotalRange;
            }

            set
            {
                this.xAxisTotalRange = value;
                this.OnChanged("XAxisTotalRange");
            }
        }

        /// <summary>
        /// Returns an <see cref="ILabelProvider"/>to format Ms values.
        /// </summary>
        public ILabelProvider TimeAxisLabelFormatter => this.timeAxisLabelFormatter;

        /// <summary>
        /// Gets or sets YAxisTotalRange.
        /// </summary>
        public IRange<double> YAxisTotalRange
        {
            get
            {
                return this.yAxisTotalRange;
            }

            private set
            {
                this.yAxisTotalRange = value;
                this.OnChanged("YAxisTotalRange");
            }
        }

        private IReadOnlyList<int> KeyOrdering => this.keyOrdering;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpikeRangeDisplayViewModel"/> class.
        /// </summary>
        public SpikeRangeDisplayViewModel()
        {
            this.tsDensitySeries = null;
            this.keyOrdering = new List<int>();
            this.cachedMap = null;
            // The marker positions start at bins 3 and 7, before any range is known.
            this.leftAnnotationPos = 3;
            this.rightAnnotationPos = 7;
            this.XAxisTotalRange = new DoubleRange(0, 0);
            this.YAxisTotalRange = new DoubleRange(0, 0);
            this.timeAxisLabelFormatter = new DiscretizedTimeAxisLabelFormatter();
            this.ValueTransformation = (a, min, max) =>
            {
                if (a <= min)
                {
                    return 0d;
                }

                if (a >= max)
                {
                    return max - min;
                }

                return a - min;
            };
        }

        /// <summary>
        /// Sets the fixed maximal allowed x axis range.
        /// </summary>
        /// <param name="min">Minimal x axis value.</param>
        /// <param name="max">Maximal x axis value.</param>
        public void SetXAxisTotalRange(double min, double max)
        {
            this.XAxisTotalRange = new DoubleRange(min, max);
            this.OnChanged("XAxisTotalRange");
        }

        /// <summary>
        /// Sets the currently selected x axis range/region.
        /// </summary>
        /// <param name="from">Minimal axis value.</param>
        /// <param name="to">Maximal axis value.</param>
        public void SetXAxisRange(double from, double to)
        {
            // The inputs are in seconds and are converted to bins. For example, 2.0 s at 0.5 s per
            // step gives bin 4. This path writes the fields directly, so it skips the clamping and
            // ordering checks done by the property setters.
            this.leftAnnotationPos = from / this.timeAxisLabelFormatter.SecondsPerStep;
            this.OnChanged("LeftAnnotationPos");
            this.rightAnnotationPos = to / this.timeAxisLabelFormatter.SecondsPerStep;
            this.OnChanged("RightAnnotationPos");
        }

        /// <summary>
        /// Clears the currently displayed data only.
        /// </summary>
        public void ClearData()
        {
            // The field is cleared directly, so no TsDensitySeries change is raised. cachedMap and
            // the histogram series also keep their old contents.
            this.tsDensitySeries = null;
            this.OnChanged("Empty");
        }

        /// <summary>
        /// Sets the display ordering of the array.
        /// </summary>
        /// <param name="displayLayout">Display layout.</param>
        public void SetKeyOrderingFromLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            this.keyOrdering = new List<int>();
            for (int r = 0; r < displayLayout.DisplayLayoutRows; r++)
            {
                for (int c = 0; c < displayLayout.DisplayLayoutColumns; c++)
                {
                    // The loop walks the grid row by row, so the list index is row * columns +
                    // column. Any hardware id the layout returns, including placeholders, is added
                    // as is.
                    int hw = displayLayout.GetHwIDFromRowColumn(r, c);
                    this.keyOrdering.Add(hw);
                }
            }
        }

        /// <summary>
        /// Sets the currently displayed data.
        /// </summary>
        /// <param name="channelTsDensityMap">Display data to show.</param>
        /// <param name="secondsPerStep">The seconds per bin.</param>
        /// <param name="orderedKeys">Ordering of the keys of the input Dictionary to be used for plotting.</param>
        public void SetTsDensity(
            IReadOnlyDictionary<int, TimeStamp[]> channelTsDensityMap,
            double secondsPerStep,
            IEnumerable<int> orderedKeys = null)
        {
            // An empty ordering is treated the same as a missing one and falls back to the layout
            // ordering.
            if (orderedKeys == null || !orderedKeys.Any())
            {
                orderedKeys = this.KeyOrdering;
            }

            // The series is rebuilt first, because this also resets the axis and colour ranges.
            this.TsDensitySeries = this.GetSeriesFromDictionary(channelTsDensityMap, orderedKeys);
            // The selection in seconds is captured using the old seconds-per-step value and then
            // reapplied with the new one. This keeps the selected time span fixed in seconds when
            // the bin width changes.
            double annotationLeft = this.LeftAnnotationPosInSec;
            double annotationRight = this.RightAnnotationPosInSec;
            this.timeAxisLabelFormatter.SecondsPerStep = secondsPerStep;
            this.SetXAxisRange(annotationLeft, annotationRight);

            // PostDataPushedCommand is only set once the view picks a colour map; until then none runs.
            this.PostDataPushedCommand?.Execute(null);
        }

        private void UpdateSeriesData()
        {
            // update cached TsDensity data
            if (this.cachedMap != null)
            {
                int nRows = this.cachedMap.GetLength(0);
                int nCols = this.cachedMap.GetLength(1);
                var ret = new double[nRows, nCols];
                for (int r = 0; r < nRows; r++)
                {
                    for (int c = 0; c < nCols; c++)
                    {
                        // The values are recomputed from the raw cached map and never from the
                        // already transformed values, so adjusting the colour range repeatedly
                        // does not compound.
                        ret[r, c] = this.ValueTransformation(this.cachedMap[r, c], this.ColorMin, this.ColorMax);
                    }
                }

                this.TsDensitySeries =
                    new UniformHeatmapDataSeries<double, double, double>(ret, 0.0, 1.0, 0.0, 1.0);
            }
        }

        private IDataSeries GetSeriesFromDictionary(IReadOnlyDictionary<int, TimeStamp[]> dict, IEnumerable<int> orderedKeys)
        {
            // Keys that have no entry in the dictionary are dropped. The heat map therefore only
            // has rows for channels present in the data, in the order given.
            var rowIndices = orderedKeys.Where(dict.ContainsKey).ToList();
            var nRows = rowIndices.Count;
            if (nRows > 0)
            {
                var distCounter = new SimpleNumberDistributionCounter();
                // Count number of timestamps in a row, assumed to be constant across all values
                int columns = dict.First().Value.Length;
                this.cachedMap = new double[nRows, columns];
                var ret = new double[nRows, columns];
                long minTs = long.MaxValue;
                long maxTs = long.MinValue;
                for (int row = 0; row < nRows; row++)
                {
                    for (int c = 0; c < columns; c++)
                    {
                        long currValue = dict[rowIndices[row]][c].Timestamp;
                        if (currValue < minTs)
                        {
                            minTs = currValue;
                        }

                        if (maxTs < currValue)
                        {
                            maxTs = currValue;
                        }
                        
                        this.cachedMap[row, c] = currValue;
                        distCounter.Add(currValue);
                        // Passing 0 and long.MaxValue as the bounds leaves every non-negative
                        // value unchanged.
                        ret[row, c] = this.ValueTransformation(currValue, 0, long.MaxValue);
                    }
                }

                // This applies the transform to minTs with the bounds minTs and maxTs, so MapMin
                // and ColorMin are always 0. MapMax and ColorMax come out as maxTs, using the
                // bounds 0 and maxTs. Each ColorMin or ColorMax assignment also triggers UpdateSeriesData.
                this.ColorMin = this.MapMin = this.ValueTransformation(minTs, minTs, maxTs);
                this.ColorMax = this.MapMax = this.ValueTransformation(maxTs, 0, maxTs);
                // One unit of each axis is one heat map cell, matching the 0 start and step 1 used
                // for the series.
                this.YAxisTotalRange = new DoubleRange(0, nRows);
                this.XAxisTotalRange = new DoubleRange(0, columns);

                // init hist lines
                this.FillDataDistributionLine(distCounter);

                return new UniformHeatmapDataSeries<double, double, double>(ret, 0.0, 1.0, 0.0, 1.0);
            }

            return null;
        }

        /// <summary>
        /// Fills the data distribution line with data,
        /// but only if the provided argument is not <c>Empty</c>.
        /// </summary>
        /// <param name="countDistr">A counter containing counts of values.</param>
        private void FillDataDistributionLine(SimpleNumberDistributionCounter countDistr)
        {
            if (!countDistr.IsEmpty)
            {
                IReadOnlyDictionary<long, long> countMap = countDistr.NumberCounts;

                // fill data distribution heat map series with at least two points -
                // but these two points could have the same y value
                var rotatedSeries = new XyDataSeries<double, double>();
                var vals = countMap.Keys.ToList();
                // The keys are sorted because the XY series is appended in ascending x order.
                vals.Sort();
                foreach (var v in vals)
                {
                    rotatedSeries.Append(v, countMap[v]);
                }

                this.HeatMapValueDistributionSeries = rotatedSeries;
            }
        }

        /// <summary>
        /// Gets a func that converts a <c>SeriesInfo</c> to an object containing the Values of the series
        /// for tooltip databinding.
        /// </summary>
        public Func<SeriesInfo, object> TooltipDataContext
            => info =>
                {
                    // Reading tooltip data has a side effect: it marks the hovered series as
                    // selected.
                    info.RenderableSeries.IsSelected = true;
                    return new TooltipViewModel
                               {
                                   XValue = Convert.ToDouble(info.XValue),
                                   YValue = Convert.ToDouble(info.YValue)
                               };
                };


        /// <summary>
        /// Gets or sets the bindable heat map color palette. 
        /// This value stores the currently used color scheme of the heat map and 
        /// can not be INIT'ed, because the maxima are not known at initial display.
        /// </summary>
        public HeatmapColorPalette ColorMap
        {
            get
            {
                return this.colorMap;
            }

            private set
            {
                this.colorMap = value;
                this.OnChanged(nameof(this.ColorMap));
            }
        }

        /// <summary>
        /// Sets a new <see cref="LinearGradientBrush"/> to use. This is the only method to
        /// set a new color scheme other than the default one implemented in <see cref="ColorMap"/>.
        /// </summary>
        /// <param name="linearGradientBrush">Color spectrum that will be used for display.</param>
        public void SetLinearGradientBrush(LinearGradientBrush linearGradientBrush)
        {
            this.LinearGradientBrush = linearGradientBrush;
            var rgpCol = new HeatmapColorPalette();
            // The gradient stops are copied into new GradientStop objects, so the palette does not
            // share stop instances with the brush that was passed in.
            foreach (GradientStop gs in linearGradientBrush.GradientStops)
            {
                rgpCol.GradientStops.Add(new GradientStop(gs.Color, gs.Offset));
            }

            // The new palette starts with the current colour range, so swapping the gradient keeps
            // the selected limits.
            rgpCol.Minimum = this.ColorMin;
            rgpCol.Maximum = this.ColorMax;
            this.ColorMap = rgpCol;
            this.UpdateSeriesData();
        }

        /// <summary>
        /// Gets or sets simply the LinearGradientBrush that will be used for display.
        /// </summary>
        public LinearGradientBrush LinearGradientBrush
        {
            get
            {
                return this.linearGradientBrush;
            }

            private set
            {
                this.linearGradientBrush = value;
                this.OnChanged(nameof(this.LinearGradientBrush));
            }
        }
    }
}
