/*
 * Keeps the chart series for a sweeps display in RenderableSeriesViewModels: up to OverlayNumber
 * recent sweep traces, plus one mean trace and one trace each for mean plus and minus standard
 * deviation. Raw ADC samples arrive through AddSegmentData or AddAverageData. GetValues turns them
 * into calibrated x/y arrays, and AddTraceData passes them to AddTraceDataInternal, which either
 * adds a new series or overwrites an existing one. A Timestamp of long.MinValue marks a series
 * whose data was cleared; such series stay in the collection and are reused first. After each
 * sweep change, RemoveOldTraces clears the oldest surplus sweeps and AssignTraceColors recolors
 * the rest by age.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Branelor.DataStream;
using WelraTra.Helper;
using AlvaLio.Common;
using GalteLio;
using BranelorSDK.Core.Instruments.Accessories.VisualAppearance;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;
using SciChart.Data.Model;

namespace AlvaLio.SweepsDisplay
{
    public class SweepsTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Backing field for OverlayNumber; RemoveOldTraces reads it directly, so the limit it
        /// enforces is always the value most recently assigned.
        /// </summary>
        private int overlayNumber;
        private bool showMean;
        private bool showMeanPlusMinusStdDev;
        private ObservableCollection<ExtendedLineRenderableSeriesViewModel> renderableSeriesViewModels;

        /// <summary>
        /// Whether to use the dark or the light graph colors.
        /// </summary>
        public Theme CurrentGuiTheme { get; set; }

        /// <summary>
        /// The number of traces in the display.
        /// </summary>
        public int OverlayNumber
        {
            get => overlayNumber;
            set
            {
                // Raising the limit changes nothing at once, because extra sweep series are only
                // created as new data arrives. Lowering it clears the oldest surplus sweeps and
                // recolors the ones left, e.g. going from 4 to 2 with four filled sweeps clears
                // the two oldest.
                if (value >= overlayNumber)
                {
                    overlayNumber = value;
                }
                else
                {
                    overlayNumber = value;
                    RemoveOldTraces();
                    AssignTraceColors();
                }
            }
        }

        /// <summary>
        /// Whether the mean is shown.
        /// </summary>
        public bool ShowMean
        {
            get => showMean;
            set
            {
                showMean = value;
                // Only a mean trace with data is toggled. A new or refilled mean trace takes its
                // visibility from showMean.
                if (RenderableSeriesViewModels.Any(b => b.Timestamp > long.MinValue && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean))
                {
                    RenderableSeriesViewModels.First(b => b.Timestamp > long.MinValue && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean).IsVisible = value;
                }
            }
        }

        /// <summary>
        /// Whether mean +- stdev is shown.
        /// </summary>
        public bool ShowMeanPlusMinusStdDev
        {
            get => showMeanPlusMinusStdDev;
            set
            {
                showMeanPlusMinusStdDev = value;
                // Both band series are switched together; cleared bands are skipped here and take
                // the flag when AddTraceDataInternal refills them.
                foreach (var seriesViewModel in RenderableSeriesViewModels.Where(b => b.Timestamp > long.MinValue && (b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanPlusStdDev || b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanMinusStdDev)))
                {
                    seriesViewModel.IsVisible = value;
                }
            }
        }

        /// <summary>
        /// The data for the series.
        /// </summary>
        public ObservableCollection<ExtendedLineRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get => renderableSeriesViewModels;
            set
            {
                renderableSeriesViewModels = value;
                // OnChanged is called only when the whole collection is replaced, not when items
                // are added or removed.
                OnChanged();
            }
        }

        /// <summary>
        /// Replaces this display's collection with copies of the other display's series; the flags,
        /// overlay limit and ranges are not copied.
        /// </summary>
        public void Copy(SweepsTraceDisplayViewModel displayVm)
        {
            RenderableSeriesViewModels = new ObservableCollection<ExtendedLineRenderableSeriesViewModel>();
            foreach (var seriesViewModel in displayVm.RenderableSeriesViewModels)
            {
                RenderableSeriesViewModels.Add(seriesViewModel.CreateCopy());
            }
        }

        /// <summary>
        /// Sets the voltage range of the display.
        /// </summary>
        /// <param name="min">The lower limit.</param>
        /// <param name="max">The upper limit.</param>
        public void SetVoltageRange(double min, double max)
        {
            VoltageRange = new DoubleRange
            {
                Min = min,
                Max = max
            };
        }

        /// <summary>
        /// Empties every series and marks it as cleared, but keeps the series objects, so later
        /// sweeps overwrite them through the minimum-timestamp path instead of creating new ones.
        /// </summary>
        public void ClearAllData()
        {
            if (plotSurface != null)
            {
                // Suspending updates lets the chart redraw once after all series are cleared; with
                // no surface attached the same loop runs directly.
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var seriesViewModel in RenderableSeriesViewModels)
                    {
                        seriesViewModel.DataSeries.Clear(false);
                        seriesViewModel.Timestamp = long.MinValue;
                    }
                }
            }
            else
            {
                foreach (var seriesViewModel in RenderableSeriesViewModels)
                {
                    seriesViewModel.DataSeries.Clear(false);
                    seriesViewModel.Timestamp = long.MinValue;
                }
            }
        }

        private void AddTraceData(long timestamp, double[] xValues, double[] yValues, ExtendedLineRenderableSeriesViewModel.EnSeriesType seriesType, int averageSampleCount)
        {
            // An empty x array adds nothing: no series is created, overwritten or recolored.
            if (xValues.Any())
            {
                if (plotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        AddTraceDataInternal(timestamp, xValues, yValues, seriesType, averageSampleCount);
                    }
                }
                else
                {
                    AddTraceDataInternal(timestamp, xValues, yValues, seriesType, averageSampleCount);
                }
            }
        }

        private void AddTraceDataInternal(long timestamp, double[] xValues, double[] yValues, ExtendedLineRenderableSeriesViewModel.EnSeriesType seriesType, int averageSampleCount)
        {
            switch (seriesType)
            {
                case ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData:
                    // The count includes cleared sweep series, so once OverlayNumber sweep series
                    // exist no more are created, even if some of them hold no data.
                    if (renderableSeriesViewModels.Count(b => b.SeriesType == seriesType) < OverlayNumber)
                    {
                        var newVm = new ExtendedLineRenderableSeriesViewModel
                        {
                            Timestamp = timestamp,
                            DataSeries = new XyDataSeries<double, double>(xValues, yValues),
                            AverageSampleCount = averageSampleCount,
                            XAxisId = "XAxis1",
                            YAxisId = "YAxis1",
                            SeriesType = ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData
                        };
                        // The add runs through UIAction, and the recolor and trim run in the same
                        // action so that they see the new series.
                        UIAction.Invoke(() =>
                        {
                            RenderableSeriesViewModels.Add(newVm);
                            AssignTraceColors();
                            RemoveOldTraces();
                        });
                    }
                    else
                    {
                        // Cleared series have Timestamp long.MinValue, so they are the minimum and
                        // get reused before any filled sweep. Example: with OverlayNumber 3 and
                        // sweeps at 10, 20 and 30, a sweep at 40 overwrites the series that held
                        // 10; colors then go to 20, 30 and 40 as indexes 0, 1 and 2.
                        var minTimestamp = RenderableSeriesViewModels.Where(b => b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData).Select(b => b.Timestamp).ToList().Min();
                        var selectedSeriesViewModel = RenderableSeriesViewModels.First(b => b.Timestamp == minTimestamp && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData);

                        selectedSeriesViewModel.DataSeries = new XyDataSeries<double, double>(xValues, yValues);
                        selectedSeriesViewModel.Timestamp = timestamp;
                        RemoveOldTraces();
                        AssignTraceColors();
                    }
                    break;
                case ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean:
                case ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanPlusStdDev:
                case ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanMinusStdDev:
                    // Each mean-related type gets at most one series, created on its first data.
                    if (RenderableSeriesViewModels.Count(b => b.SeriesType == seriesType) == 0)
                    {
                        // A new mean-related series is deep sky blue. The mean is selected and
                        // fully opaque, the bands are drawn at 0.7 opacity, and visibility comes
                        // from the matching show flag.
                        var newVm = new ExtendedLineRenderableSeriesViewModel
                        {
                            Timestamp = timestamp,
                            DataSeries = new XyDataSeries<double, double>(xValues, yValues),
                            AverageSampleCount = averageSampleCount,
                            SeriesType = seriesType,
                            XAxisId = "XAxis1",
                            YAxisId = "YAxis1",
                            Stroke = Colors.DeepSkyBlue,
                            IsSelected = seriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean,
                            Opacity = seriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean ? 1 : 0.7,
                            IsVisible = seriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean ? showMean : showMeanPlusMinusStdDev
                        };
                        UIAction.Invoke(() => { RenderableSeriesViewModels.Add(newVm); });
                    }
                    else if (RenderableSeriesViewModels.Count(b => b.SeriesType == seriesType) == 1)
                    {
                        // An existing series is refreshed in place only when exactly one of that
                        // type exists; its timestamp, data, sample count and visibility are all
                        // replaced.
                        var selectedSeriesViewModel = RenderableSeriesViewModels.First(b => b.SeriesType == seriesType);
                        selectedSeriesViewModel.Timestamp = timestamp;
                        selectedSeriesViewModel.DataSeries = new XyDataSeries<double, double>(xValues, yValues);
                        selectedSeriesViewModel.AverageSampleCount = averageSampleCount;
                        selectedSeriesViewModel.IsVisible = seriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean ? showMean : showMeanPlusMinusStdDev;
                    }
                    break;
            }
        }

        private void AssignTraceColors()
        {
            // Only filled sweep series are colored. Sorting ascending makes index 0 the oldest,
            // e.g. timestamps 30, 10 and 20 sort to 10, 20 and 30 and get palette indexes 0, 1 and
            // 2 for the current theme.
            var timestamps = RenderableSeriesViewModels.Where(b => b.Timestamp > long.MinValue && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData).Select(b => b.Timestamp).ToList();

            timestamps.Sort();

            for (int i = 0; i < timestamps.Count; i++)
            {
                RenderableSeriesViewModels.First(b => b.Timestamp == timestamps[i] && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData).Stroke = ColorList.GetColor(i, CurrentGuiTheme);
            }
        }

        /// <summary>
        /// Removes all traces which are not mean related and exceed the OverlayCount.
        /// </summary>
        private void RemoveOldTraces()
        {
            // Clears the oldest filled sweeps beyond the limit, e.g. five filled with
            // overlayNumber 3 clears the two oldest. The loop does not run when the count is at or
            // below the limit. Cleared series remain in the collection.
            var timestamps = RenderableSeriesViewModels.Where(b => b.Timestamp > long.MinValue && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData).Select(b => b.Timestamp).ToList();

            timestamps.Sort();

            for (var i = 0; i < timestamps.Count - overlayNumber; i++)
            {
                var selectedSeriesViewModel = RenderableSeriesViewModels.First(b => b.Timestamp == timestamps[i] && b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData);
                selectedSeriesViewModel.DataSeries.Clear(false);
                selectedSeriesViewModel.Timestamp = long.MinValue;
            }
        }

        public SweepsTraceDisplayViewModel()
        {
            // Set while the backing field is still 0, so the setter takes the raising path and
            // never touches the collection, which is only created on the next line.
            OverlayNumber = 1;
            RenderableSeriesViewModels = new ObservableCollection<ExtendedLineRenderableSeriesViewModel>();

            // Default ranges used until the caller narrows them, for example through
            // SetVoltageRange.
            xAxisRange = new DoubleRange(-10, 10);
            voltageRange = new DoubleRange(-100000, 100000);
            plotSurface = null;
            CurrentGuiTheme = Theme.Dark;
        }

        public void AddSegmentData(double preTrigger, long timestamp, int[] adcValue, ChannelCalibrationData calibrationData, bool ge2100OffsetCorrection, double electrodeSampleRate)
        {
            // The calibration offset is subtracted only when ge2100OffsetCorrection is true; sweep
            // traces carry an average sample count of 0.
            var (xValues, yTvValues) = GetValues(preTrigger, adcValue, ge2100OffsetCorrection ? calibrationData.Offset : 0, calibrationData.ConversionFactor, electrodeSampleRate);
            AddTraceData(timestamp, xValues, yTvValues, ExtendedLineRenderableSeriesViewModel.EnSeriesType.SweepData, 0);
        }

        private static (double[] xValues, double[] yValues) GetValues(double preTrigger, int[] adcValue, int offset, double convFactor, double srElectrode)
        {
            var x = new double[adcValue.Length];
            var y = new double[adcValue.Length];

            // The x step is 1000 divided by the sample rate, e.g. a rate of 20000 gives 0.05 per
            // sample.
            var time = 1000d / srElectrode;

            for (var i = 0; i < adcValue.Length; i++)
            {
                x[i] = preTrigger + i * time;
                // Example: preTrigger -1 and i = 3 give x = -0.85; ADC 120, offset 20 and factor
                // 0.5 give y = 50.
                y[i] = (adcValue[i] - offset) * convFactor;
            }

            return (x, y);
        }

        /// <summary>
        /// SDK 4
        /// </summary>
        public void AddAverageData(long preTrigger, DataAverage<int> average, ChannelCalibrationData calibrationData, bool ge2100OffsetCorrection, double electrodeSampleRate)
        {
            // The mean is converted with the same offset and factor as a single sweep.
            var (xValues, yTvValues) = GetValues(preTrigger, average.Mean, ge2100OffsetCorrection ? calibrationData.Offset : 0, calibrationData.ConversionFactor, electrodeSampleRate);

            // All three average series are stored under the same timestamp, average.From
            // multiplied by preTrigger.
            var ts = average.From * preTrigger;
            var xv = xValues;
            var yv = yTvValues;

            AddTraceData(ts, xv, yv, ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean, average.Samples);

            // The bands are formed in raw ADC units as mean plus or minus standard deviation per
            // sample, and then pass through the same calibration as the mean.
            var adcValuePlusStdDev = new int[average.Mean.Length];
            var adcValueMinusStdDev = new int[average.Mean.Length];

            for (var i = 0; i < average.Mean.Length; i++)
            {
                adcValuePlusStdDev[i] = average.Mean[i] + average.StdDev[i];
                adcValueMinusStdDev[i] = average.Mean[i] - average.StdDev[i];
            }

            var (xvp, yvP) = GetValues(preTrigger, adcValuePlusStdDev, ge2100OffsetCorrection ? calibrationData.Offset : 0, calibrationData.ConversionFactor, electrodeSampleRate);

            AddTraceData(average.From * preTrigger, xvp, yvP, ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanPlusStdDev, average.Samples);

            var (xvn, yvN) = GetValues(preTrigger, adcValueMinusStdDev, ge2100OffsetCorrection ? calibrationData.Offset : 0, calibrationData.ConversionFactor, electrodeSampleRate);

            AddTraceData(average.From * preTrigger, xvn, yvN, ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanMinusStdDev, average.Samples);
        }

        /// <summary>
        /// Exports only the mean-related series, in the order mean, mean plus, mean minus, as one
        /// shared x list and one y list per series. Sweep traces are not included.
        /// </summary>
        public Tuple<List<double>, List<List<double>>> GetAllTraces()
        {
            var traces = new List<ExtendedLineRenderableSeriesViewModel>();
            traces.AddRange(RenderableSeriesViewModels.Where(b => b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.Mean));
            traces.AddRange(RenderableSeriesViewModels.Where(b => b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanPlusStdDev));
            traces.AddRange(RenderableSeriesViewModels.Where(b => b.SeriesType == ExtendedLineRenderableSeriesViewModel.EnSeriesType.MeanMinusStdDev));

            if (traces.Any())
            {
                var xValues = new List<double>(traces.First().DataSeries.Count);

                var allYValues = new List<List<double>>(traces.Count);

                // X values are read from the first collected series only, so the y lists are
                // paired with that series' x grid.
                xValues.AddRange((IEnumerable<double>)traces.First().DataSeries.XValues);

                for (var i = 0; i < xValues.Count; i++)
                {
                    // Every x value is divided by 1000, e.g. 2.5 becomes 0.0025.
                    xValues[i] /= 1000.0;
                }

                foreach (var seriesViewModel in traces)
                {
                    var yValues = new List<double>();

                    yValues.AddRange((IEnumerable<double>)seriesViewModel.DataSeries.YValues);
                    allYValues.Add(yValues);
                }

                return new Tuple<List<double>, List<List<double>>>(xValues, allYValues);
            }

            // With no mean-related series, both returned lists are empty.
            return new Tuple<List<double>, List<List<double>>>(new List<double>(), new List<List<double>>());
        }

        /// <summary>
        /// Whether the display is empty.
        /// </summary>
        public override bool Empty => !RenderableSeriesViewModels.Any(b => b.DataSeries.Count > 0);
    }
}
