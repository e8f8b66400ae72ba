using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AlvaLio.SpikeExplorerDisplay;
using AlvaLio.WpfHelper.ChartCustomization;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using SciChart.Charting;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace AlvaLio.SpikeDisplay
{
    /// <summary>
    /// Data helper class for the tooltip functions.
    /// </summary>
    public class TooltipViewModel : ViewModelBase
    {
        /// <summary>
        /// The x value.
        /// </summary>
        public double XValue { get; set; }
        /// <summary>
        /// The y value.
        /// </summary>
        public double YValue { get; set; }
    }

    /// <summary>
    /// ViewModel for a heatmap display of the amount of identified spikes per electrode. 
    /// </summary>
    public class SpikeRangeDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Raw values of the last pushed map, kept so a change of ColorMin or ColorMax can
        /// re-derive the display without the source data; null until a map with at least one
        /// matching key has been processed.
        /// </summary>
        private double[,] cachedMap;
        private double cachedMaxValue = double.NaN;
        private double cachedMinValue = double.NaN;

        private IDataSeries tsDensitySeries;
        private IDataSeries heatmapValueDistributionSeries;
        private double mapMax;
        private double mapMin;
        private double colorMax;
        private double colorMin;
        private double leftAnnotationPos = 3;
        private double rightAnnotationPos = 7;
        private IRange<double> xAxisTotalRange;
        private DiscretizedTimeAxisLabelFormatter timeAxisLabelFormatter;
        private IRange<double> yAxisTotalRange;

        private List<int> keyOrdering;

        /// <summary>
        /// Command to be invoked after data was pushed to be displayed
        ///  (so that it can be passed to the views and later executed after redraw)
        /// </summary>
        public ICommand PostDataPushedCommand { get; set; }

        /// <summary>
        /// Symbol density data as series for display.
        /// </summary>
        public IDataSeries TsDensitySeries
        {
            get => tsDensitySeries;
            set { tsDensitySeries = value; OnChanged(nameof(TsDensitySeries)); OnChanged(nameof(Empty)); }
        }

        /// <summary>
        /// Shows the value distribution of the spike count map in a plot on the side. 
        /// </summary>
        public IDataSeries HeatmapValueDistributionSeries
        {
            get => heatmapValueDistributionSeries;
            set { heatmapValueDistributionSeries = value; OnChanged(nameof(HeatmapValueDistributionSeries)); }
        }

        /// <summary>
        /// Value transformation function (if any) to be applied to the source values before displaying them.
        /// </summary>
        public Func<double, double, double, double> valueTransformation { get; set; }

        /// <summary>
        /// Whether or not this was populated with data.
        /// </summary>
        public bool Empty => tsDensitySeries == null || tsDensitySeries.Count == 0;

        /// <summary>
        /// Maximum value of the spike density range over the entire data range.
        /// </summary>
        public double MapMax
        {
            get => mapMax;
            set
            {
                if (mapMax == value) return;
                mapMax = value;
                OnChanged(nameof(MapMax));
            }
        }

        /// <summary>
        /// Minimum value of the spike density range over the entire data range.
        /// </summary>
        public double MapMin
        {
            get => mapMin;
            set
            {
                if (mapMin == value) return;
                mapMin = value;
                OnChanged(nameof(MapMin));
            }
        }

        /// <summary>
        /// Maximum value for displaying the spike density values on a color scale.
        /// </summary>
        /// <remarks>Used for ajusting the visible range of color values independently of the real spike density values.</remarks>
        public double ColorMax
        {
            get => colorMax;
            set
            {
                if (colorMax == value) return;
                colorMax = value;
                OnChanged(nameof(ColorMax));
                Redraw();
            }
        }

        /// <summary>
        /// Minimum value for displaying the spike density values on a color scale.
        /// </summary>
        /// <remarks>Used for ajusting the visible range of color values independently of the real spike density values.</remarks>
        public double ColorMin
        {
            get => colorMin;
            set
            {
                if (colorMin == value) return;
                colorMin = value;
                OnChanged(nameof(ColorMin));
                Redraw();
            }
        }

        /// <summary>
        /// Left arrow / limit annotation position.
        /// </summary>
        /// <remarks>This is the discrete X index of the map data array and <em>not</em> a time bin!</remarks>
        public double LeftAnnotationPos
        {
            get => leftAnnotationPos;
            set
            {
                // Left is clamped into the total X range but not checked against the right
                // position, so it can end up at or past the right annotation.
                if (value < xAxisTotalRange.Min) leftAnnotationPos = xAxisTotalRange.Min;
                else if (value > xAxisTotalRange.Max) leftAnnotationPos = xAxisTotalRange.Max;
                else leftAnnotationPos = value;

                OnChanged(nameof(LeftAnnotationPos));
                OnChanged(nameof(LeftAnnotationPosInSec));
            }
        }

        /// <summary>
        /// Left arrow / limit annotation position in seconds.
        /// </summary>
        /// <remarks>The timestamps passed over to the display all are in microseconds, so this needs to be converted before applying.</remarks>
        public double LeftAnnotationPosInSec => LeftAnnotationPos * timeAxisLabelFormatter.SecondsPerStep;

        /// <summary>
        /// Right arrow / limit annotation position.
        /// </summary>
        /// <remarks>This is the discrete X index of the map data array and <em>not</em> a time bin!</remarks>
        public double RightAnnotationPos
        {
            get => rightAnnotationPos;
            set
            {
                // An out-of-range right value is ignored rather than clamped, and so is any value
                // not strictly greater than the left position; there is no lower-bound check
                // against the range minimum.
                if (value > xAxisTotalRange.Max || value <= leftAnnotationPos) return;
                rightAnnotationPos = value;
                OnChanged(nameof(RightAnnotationPos));
                OnChanged(nameof(RightAnnotationPosInSec));
            }
        }

        /// <summary>
        /// Right arrow / limit annotation position in seconds.
        /// </summary>
        /// <remarks>The timestamps passed over to the display all are in microseconds, so this needs to be converted before applying.</remarks>
        public double RightAnnotationPosInSec => RightAnnotationPos * timeAxisLabelFormatter.SecondsPerStep;

        /// <summary>
        /// Limits for the map's full X range.
        /// </summary>
        public IRange<double> XAxisTotalRange
        {
            get => xAxisTotalRange;
            set { xAxisTotalRange = value; OnChanged(nameof(XAxisTotalRange)); }
        }

        /// <summary>
        /// Format provider for labeling the discretized timestamp data in actual recording seconds.
        /// </summary>
        public ILabelProvider TimeAxisLabelFormatter => timeAxisLabelFormatter;

        /// <summary>
        /// Limits for the map's full Y range.
        /// </summary>
        public IRange<double> YAxisTotalRange
        {
            get => yAxisTotalRange;
            set { yAxisTotalRange = value; OnChanged(nameof(YAxisTotalRange)); }
        }
        
        public IReadOnlyList<int> KeyOrdering => keyOrdering;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public SpikeRangeDisplayViewModel()
        {
            tsDensitySeries = null;
            keyOrdering = new List<int>();
            cachedMap = null;

            // Set range to something not null so it can be reset as required
            XAxisTotalRange = new DoubleRange(0, 0);
            // Both ranges start as zero-width so the annotation setters can clamp against them
            // before any data arrives.
            YAxisTotalRange = new DoubleRange(0, 0);
            timeAxisLabelFormatter = new DiscretizedTimeAxisLabelFormatter();

            // Default: offset by the minimum, clamped at the limits
            valueTransformation = (val, min, max) =>
            {
                if (val <= min) return 0;
                if (val >= max) return max - min;
                return val - min;
            };
        }

        /// <summary>
        /// Sets X axis total limits in 'microseconds'.
        /// </summary>
        /// <param name="min">Absolute timstamp of minimum edge.</param>
        /// <param name="max">Absolute timstamp of maximum edge.</param>
        public void SetXAxisTotalRange(double min, double max)
        {
            XAxisTotalRange = new DoubleRange(min, max);
            OnChanged(nameof(XAxisTotalRange));
        }

        /// <summary>
        /// Sets the left and right annotation positions from a range in seconds.
        /// </summary>
        /// <param name="from">Start of range (in seconds).</param>
        /// <param name="to">End of range (in seconds).</param>
        public void SetXAxisRange(double from, double to)
        {
            // Writes the fields directly, bypassing the clamping in the property setters; the
            // seconds-based properties are not notified here.
            leftAnnotationPos = from / timeAxisLabelFormatter.SecondsPerStep;
            OnChanged(nameof(LeftAnnotationPos));
            rightAnnotationPos = to / timeAxisLabelFormatter.SecondsPerStep;
            OnChanged(nameof(RightAnnotationPos));
        }

        /// <summary>
        /// Clears the displayed data range, but keeps the locations of the annotations.
        /// </summary>
        public void ClearData()
        {
            tsDensitySeries = null;
            OnChanged(nameof(Empty));
        }

        public void SetKeyOrderingFromLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            // Ordering is row-major: all columns of row 0, then row 1. It includes whatever ID the
            // layout returns for empty positions.
            keyOrdering = new List<int>();
            for (int r = 0; r < displayLayout.DisplayLayoutRows; r++)
            {
                for (int c = 0; c < displayLayout.DisplayLayoutColumns; c++)
                {
                    var hwId = displayLayout.GetHwIDFromRowColumn(r, c);
                    keyOrdering.Add(hwId);
                }
            }
        }

        /// <summary>
        /// Sets the spike density values to use as a color mpas for the spatial heatmap.
        /// </summary>
        /// <param name="channelTsDensityMap">Channel-to-timestamps map to normalize and flatten for display.</param>
        /// <param name="secondsPerStep">Duration of a single step/bin in the heatmap display</param>
        /// <param name="orderedKeys">Optional ordering of keys in the map (row-wise layout, so this is sorted first by rows and then by columns).</param>
        public void SetTsDensity(IReadOnlyDictionary<int, TimeStamp[]> channelTsDensityMap, double secondsPerStep, IEnumerable<int> orderedKeys = null)
        {
            // An empty or missing ordering falls back to KeyOrdering; if that is also empty, no
            // key matches and the series becomes null.
            if (orderedKeys == null || !orderedKeys.Any()) orderedKeys = KeyOrdering; // No ordering given, use object's underlying order
            TsDensitySeries = processTimestampArrayMapToHeatmapData(channelTsDensityMap, orderedKeys);
            // The annotation positions are read in seconds using the old step size, then converted
            // back to indices with the new one, so the selection keeps the same time span when the
            // bin width changes. For example, index 4 at 0.5 s per step is 2 s, which becomes
            // index 8 at 0.25 s per step.
            var savedAnnotLeft = LeftAnnotationPosInSec;
            var savedAnnotRight = RightAnnotationPosInSec;
            timeAxisLabelFormatter.SecondsPerStep = secondsPerStep;
            SetXAxisRange(savedAnnotLeft, savedAnnotRight);

            // PostDataPushedCommand must be set before data is pushed, because it is invoked
            // without a null check.
            PostDataPushedCommand.Execute(null);
        }

        /// <summary>
        /// Recalculates the ranged heatmap based on the current range values.
        /// </summary>
        public void Redraw()
        {
            // Nothing happens before the first map has been processed; changing the color limits
            // then only stores them.
            if (cachedMap == null) return; // Nothing to do

            var w = cachedMap.GetLength(0);
            var h = cachedMap.GetLength(1);

            var transformedMap = new double[w, h];
            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {
                    // Each cell is re-derived from the raw cached value with the current color
                    // limits, so repeated changes never compound.
                    transformedMap[x, y] = valueTransformation(cachedMap[x, y], ColorMin, ColorMax);
                }
            }
            // A new series instance is created rather than updated, so bindings receive a change
            // notification and Empty is re-evaluated.
            TsDensitySeries = new Heatmap2DArrayDataSeries<int, int, double>(transformedMap, x => x, x => x);
        }

        private IDataSeries processTimestampArrayMapToHeatmapData(IReadOnlyDictionary<int, TimeStamp[]> densityMap, IEnumerable<int> orderedKeys)
        {
            // Keys without data are dropped, so map rows follow the ordering but skip absent
            // channels; row indices then no longer match layout positions one to one.
            var keys = orderedKeys.Where(densityMap.ContainsKey).ToList();
            var rows = keys.Count;      // HwIDs in display fitting data.
            if (0 < rows)       // Make sure data are also available for something.
            {
                var distCounter = new SimpleNumberDistributionCounter();
                // The column count comes from the first dictionary entry, not from the first
                // ordered key; every array in the map is expected to have this same length, or
                // indexing the other rows fails.
                var sampleRow = densityMap.First();
                var columns = sampleRow.Value.Length;   // That should be the number of timestamps -> X axis in map.

                cachedMap = new double[rows, columns];
                var ret = new double[rows, columns];
                long cachedMinTimestamp = long.MaxValue;
                long cachedMaxTimestamp = long.MinValue;
                for (var row = 0; row < rows; row++)
                {
                    for (var c = 0; c < columns; c++)
                    {
                        var ts = densityMap[keys[row]][c].Timestamp;
                        if (ts < cachedMinTimestamp) cachedMinTimestamp = ts;
                        if (cachedMaxTimestamp < ts) cachedMaxTimestamp = ts;
                        cachedMap[row, c] = ts;
                        distCounter.Add(ts);
                        // Passing min 0 and max long.MaxValue makes the default transformation
                        // return the value unchanged for positive input, and 0 for values of 0 or
                        // below.
                        ret[row, c] = valueTransformation(ts, 0, long.MaxValue);
                    }
                }
                cachedMaxValue = cachedMaxTimestamp;
                cachedMinValue = cachedMinTimestamp;

                // Assigning ColorMin and ColorMax calls Redraw, which rebuilds TsDensitySeries
                // from cachedMap; SetTsDensity then overwrites it with the series returned here.
                // With the default transformation, ColorMin becomes 0 and ColorMax becomes the
                // largest value.
                ColorMin = MapMin = valueTransformation(cachedMinTimestamp, cachedMinTimestamp, cachedMaxTimestamp);
                ColorMax = MapMax = valueTransformation(cachedMaxTimestamp, 0, cachedMaxTimestamp);

                YAxisTotalRange = new DoubleRange(0, rows);
                // The X range is measured in column indices, not time; annotation positions are
                // clamped against it.
                XAxisTotalRange = new DoubleRange(0, columns);
                updateHeatmapValueDistributionSeries(distCounter);
                return new Heatmap2DArrayDataSeries<int, int, double>(ret, x => x, x => x);
            }
            return null;
        }

        private void updateHeatmapValueDistributionSeries(SimpleNumberDistributionCounter counter)
        {
            // With no counts, the previous distribution series is kept unchanged.
            if (counter.IsEmpty) return;

            var counts = counter.NumberCounts;
            var data = new XyDataSeries<double, double>();
            var keys = counts.Keys.ToList();
            keys.Sort();
            foreach (var count in keys) data.Append(count, counts[count]);
            HeatmapValueDistributionSeries = data;
        }

        public Func<SeriesInfo, object> TooltipDataContext =>
            info =>
            {
                // As a side effect, the series under the cursor is marked selected whenever its
                // tooltip content is requested.
                info.RenderableSeries.IsSelected = true;

                var tooltipViewModelData = new TooltipViewModel()
                {
                    XValue = Convert.ToDouble(info.XValue),
                    YValue = Convert.ToDouble(info.YValue)
                };
                return tooltipViewModelData;
            };
    }
}
