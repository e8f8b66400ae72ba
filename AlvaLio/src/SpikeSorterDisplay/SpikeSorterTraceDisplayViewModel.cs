/*
 * Keeps a pool of line series for one spike-sorter chart, where each series holds one spike
 * waveform tagged with its timestamp and unit and is drawn in that unit's color.
 * AddTracesFromCurrentSegment converts raw integer samples to calibrated values and plots them
 * against a shared time axis built from the pre-interval and sample rate. It fills series whose
 * Timestamp is negative and creates new series only when too few are free. Unless
 * showOnlySpikesOfClustering is set, series older than the overlay window are freed first, so the
 * chart keeps only spikes within overlayDuration of the ending time. ClearData frees every series
 * at once, and while a plot surface is attached, changes run inside SuspendUpdates so the chart
 * redraws once per batch.
 */
#region Using directives

using AlvaLio.Common;
using Branelor.DataStream;
using GalteLio;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.ObjectModel;
using SciChart.Data.Model;

#endregion Using directives

namespace AlvaLio.SpikeSorterDisplay
{    
    public class SpikeSorterTraceDisplayViewModel : TraceDisplayViewModelBase
    {
        #region Private
        /// <summary>
        /// Fixed colors for units 0 to 7; the dictionary is static, so colors added later for other
        /// units are shared by every instance.
        /// </summary>
        private static readonly Dictionary<int, Color> UnitsToColors = new Dictionary<int, Color>()
        {
            {0, Colors.White},
            {1, Colors.OrangeRed},
            {2, Colors.DeepSkyBlue},
            {3, Colors.LightGreen},
            {4, Colors.Yellow},
            {5, Colors.Magenta},
            {6, Colors.ForestGreen},
            {7, Colors.BlueViolet}
        };

        /// <summary>
        /// Static, so it switches every trace display at once; when true, old series are not freed
        /// and incoming traces are not filtered by the overlay window.
        /// </summary>
        public static bool showOnlySpikesOfClustering = false;

        /// <summary>
        /// Width of the visibility window, in the same units as the segment timestamps; a series
        /// stamped t is freed once t &lt; endingTime - overlayDuration.
        /// </summary>
        private long overlayDuration;

        private ObservableCollection<ExtendedLineRenderableSeriesViewModel> renderableSeriesViewModels;

        /// <summary>
        /// Units without a fixed color get a random RGB color on first request, which is stored so
        /// the unit keeps that color afterward.
        /// </summary>
        public static Color GetUnitColor(int unit)
        {
            if (!UnitsToColors.ContainsKey(unit))
            {
                var rnd = new System.Random();
                UnitsToColors.Add(unit, Color.FromRgb((byte)rnd.Next(0, 256), (byte)rnd.Next(0, 256), (byte)rnd.Next(0, 256)));
            }
            return UnitsToColors[unit];
        }
        #endregion Private

        public ObservableCollection<ExtendedLineRenderableSeriesViewModel> RenderableSeriesViewModels
        {
            get => renderableSeriesViewModels;
            set
            {
                renderableSeriesViewModels = value;
                OnChanged(nameof(RenderableSeriesViewModels));
            }
        }

        /// <summary>
        /// Axis ids of the spike sorter charts; the views name their axes the same.
        /// </summary>
        public static string XAxisId => "XAxisId";

        public static string VoltageAxisId => "VoltageAxisId";

        internal TimeValues TimeValues { get; }

        /// <summary>
        /// True when there are no series or every series has zero points; freed series are cleared,
        /// so a pool holding only free series also counts as empty.
        /// </summary>
        public override bool Empty => RenderableSeriesViewModels == null || RenderableSeriesViewModels.Count <= 0 || !RenderableSeriesViewModels.Any(b => b.DataSeries.Count > 0);

        internal IEnumerable<IDataSeries<double, double>> Traces => RenderableSeriesViewModels.Select(b => (IDataSeries<double, double>)b.DataSeries);

        /// <summary>
        /// LINQ Min and Max over all series; AutoRange checks Empty before reading these.
        /// </summary>
        internal double XMin => (double)Traces.Min(b => b.XMin);

        internal double XMax => (double)Traces.Max(b => b.XMax);

        internal long OverlayDuration { set => overlayDuration = value; }

        public double PreInterval { get; private set; }

        public double PostInterval { get; private set; }


        internal SpikeSorterTraceDisplayViewModel()
        {
            // With no plot surface, every method below does the same work without suspending chart
            // updates.
            plotSurface = null;
            RenderableSeriesViewModels = new ObservableCollection<ExtendedLineRenderableSeriesViewModel>();
            xAxisRange = new DoubleRange(0, 100);
            // SetConstraints later replaces this range.
            voltageRange = new DoubleRange(-100, 100);
            TimeValues = new TimeValues();

            // Default overlay window: with an ending time of 250000, spikes stamped 150000 or
            // later stay on screen.
            overlayDuration = 100000;
        }

        /// <summary>
        /// Only the voltage axis changes here; the x range comes from SetPreAndPostInterval or
        /// AutoRange.
        /// </summary>
        internal void SetConstraints(double min, double max)
        {
            IRange<double> range = new DoubleRange
            {
                Min = min,
                Max = max
            };
            VoltageRange = range;
        }

        /// <summary>
        /// Marks every series free with Timestamp -1 and empties its points but keeps the series
        /// objects, so later calls refill them instead of allocating new ones.
        /// </summary>
        public void ClearData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var rsvm in RenderableSeriesViewModels)
                    {
                        rsvm.Timestamp = -1;
                        rsvm.DataSeries.Clear(false);
                    }
                }
            }
            else
            {
                foreach (var rsvm in RenderableSeriesViewModels)
                {
                    rsvm.Timestamp = -1;
                    rsvm.DataSeries.Clear(false);
                }
            }
        }

        private void SetRange(double min, double max)
        {
            IRange<double> range = new DoubleRange
            {
                Min = min,
                Max = max
            };
            XAxisRange = range;
        }

        /// <summary>
        /// Fits the x axis to the span of all plotted points; does nothing when no series has data.
        /// </summary>
        internal void AutoRange()
        {
            if (!Empty)
            {
                SetRange(XMin, XMax);
            }
        }

        /// <summary>
        /// Receives one unit's segments and the time of the newest data; series freed by earlier
        /// calls are refilled before any new ones are created.
        /// </summary>
        internal void AddTracesFromCurrentSegment(List<DataSegment<int>> tracesToShow, decimal electrodeSampleRate, ChannelCalibrationData calib, bool performOffsetCorrection, long endingTime)
        {
            // To keep the x-values(i.e. the time) of the traces constant per unit, we keep the list of the xValues in the container class TimeValues created from each electrode
            // Each time, when the sampling rate changes(Siux/MEA) we adjust the xValues according to the new sampling rate
            if (!showOnlySpikesOfClustering)
            {
                // Delete old spikes
                RemoveTracesAtTimestamp(endingTime);
            }

            // Outside clustering mode, only traces stamped no earlier than endingTime -
            // overlayDuration are added; in clustering mode every given trace is added.
            var currentTracesToShow= showOnlySpikesOfClustering ? tracesToShow : tracesToShow.Where(b => b.TimeStamp >= endingTime - overlayDuration).ToList();

            if (currentTracesToShow.Any())
            {
                // Only the first value array of each segment is plotted, and the first segment of
                // the full list sets the point count used for every trace.
                int nPoints = tracesToShow.Select(b => b.Segments.First().Value).First().Length;
                // Adapt the x-values if necessary
                if (TimeValues.xValues.Count != nPoints || TimeValues.electrodeSampleRate != electrodeSampleRate)
                {
                    // Rebuilt only when the point count or sample rate changes; at a rate of 20000
                    // with PreInterval 0.001 and 60 points, x runs from -0.001 in steps of 0.00005
                    // to 0.00195, so sample 20 sits at zero.
                    var step = 1.0 / (double)electrodeSampleRate;
                    var time = -PreInterval;
                    TimeValues.xValues = new List<double>(nPoints);
                    for (int i = 0; i < nPoints; i++)
                    {
                        TimeValues.xValues.Add(time);
                        time += step;
                    }
                    TimeValues.electrodeSampleRate = electrodeSampleRate;
                }

                // Add new spikes
                var tracesToAdd = new List<List<double>>(currentTracesToShow.Count);
                foreach (var trace in currentTracesToShow)
                {
                    var data = trace.Segments.First().Value;
                    var values = new List<double>(data.Length);
                    foreach (var value in data)
                    {
                        // Raw counts become calibrated values: with offset correction, value 1010,
                        // offset 10 and factor 0.5 give 500.
                        values.Add((value - (performOffsetCorrection ? calib.Offset : 0)) * calib.ConversionFactor);
                    }
                    tracesToAdd.Add(values);
                }
                
                if (plotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        // Free series are those with a negative Timestamp; any new ones are added
                        // both to the chart collection and to this list, so index i lines up with
                        // currentTracesToShow[i] and tracesToAdd[i].
                        var renderableSeries = RenderableSeriesViewModels.Where(b => b.Timestamp < 0).ToList();
                        var numberOfAdditionalSeries = currentTracesToShow.Count - renderableSeries.Count;
                        for (var i = 0; i < numberOfAdditionalSeries; i++)
                        {
                            var dataSeries = new XyDataSeries<double, double>(nPoints);
                            var rsvm = new ExtendedLineRenderableSeriesViewModel
                            {
                                DataSeries = dataSeries,
                                Timestamp = -1,
                                XAxisId = XAxisId,
                                YAxisId = VoltageAxisId
                            };
                            RenderableSeriesViewModels.Add(rsvm);
                            renderableSeries.Add(rsvm);
                        }

                        for (var i = 0; i < tracesToAdd.Count; i++)
                        {
                            ((XyDataSeries<double, double>)renderableSeries[i].DataSeries).Append(TimeValues.xValues, tracesToAdd[i]);
                            ExtendedLineRenderableSeriesViewModel rsvm = renderableSeries[i];
                            // A non-negative timestamp marks the series as in use, so it is
                            // neither refilled nor freed until it falls out of the overlay window.
                            rsvm.Timestamp = currentTracesToShow[i].TimeStamp;
                            rsvm.Unit = currentTracesToShow[i].Tag;
                            rsvm.Stroke = GetUnitColor(currentTracesToShow[i].Tag);
                        }
                    }
                }
                else
                {
                    // Same steps as above, without suspending chart updates.
                    var renderableSeries = RenderableSeriesViewModels.Where(b => b.Timestamp < 0).ToList();
                    var numberOfAdditionalSeries = currentTracesToShow.Count - renderableSeries.Count;
                    for (var i = 0; i < numberOfAdditionalSeries; i++)
                    {
                        var dataSeries = new XyDataSeries<double, double>(nPoints);
                        var rsvm = new ExtendedLineRenderableSeriesViewModel
                        {
                            DataSeries = dataSeries,
                            Timestamp = -1,
                            XAxisId = XAxisId,
                            YAxisId = VoltageAxisId
                        };
                        RenderableSeriesViewModels.Add(rsvm);
                        renderableSeries.Add(rsvm);
                    }

                    for (var i = 0; i < tracesToAdd.Count; i++)
                    {
                        ((XyDataSeries<double, double>)renderableSeries[i].DataSeries).Append(TimeValues.xValues, tracesToAdd[i]);
                        ExtendedLineRenderableSeriesViewModel rsvm = renderableSeries[i];
                        rsvm.Timestamp = currentTracesToShow[i].TimeStamp;
                        rsvm.Unit = currentTracesToShow[i].Tag;
                        rsvm.Stroke = GetUnitColor(currentTracesToShow[i].Tag);
                    }
                }
            }
        }


        /// <summary>
        /// Frees every series stamped before timestamp - overlayDuration by resetting it to -1 and
        /// clearing its points, making it available to AddTracesFromCurrentSegment.
        /// </summary>
        private void RemoveTracesAtTimestamp(long timestamp)
        {
            // The query is lazy and is evaluated only when a loop below runs.
            var renderableSeriesToClear = RenderableSeriesViewModels.Where(b => b.Timestamp < timestamp - overlayDuration);
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    foreach (var rsvm in renderableSeriesToClear)
                    {
                        rsvm.Timestamp = -1;
                        rsvm.DataSeries.Clear(false);
                    }
                }
            }
            else
            {
                foreach (var rsvm in renderableSeriesToClear)
                {
                    rsvm.Timestamp = -1;
                    rsvm.DataSeries.Clear(false);
                }
            }
        }


        /// <summary>
        /// Takes values that are already calibrated and always creates a new series instead of
        /// refilling a free one, so the pool grows by one on each call.
        /// </summary>
        internal void AddTraceFromCurrentSegment(long timestamp, int unit, List<double> xValues, List<double> yValues)
        {
            var dataSeries = new XyDataSeries<double, double>();
            dataSeries.Append(xValues, yValues);

            var rsvm = new ExtendedLineRenderableSeriesViewModel
            {
                DataSeries = dataSeries,
                Timestamp = timestamp,
                Unit = unit,
                Stroke = GetUnitColor(unit),
                XAxisId = XAxisId,
                YAxisId = VoltageAxisId
            };
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    RenderableSeriesViewModels.Add(rsvm);
                }
            }
            else
            {
                RenderableSeriesViewModels.Add(rsvm);
            }
        }

        /// <summary>
        /// The x axis spans -preInterval to postInterval; 0.001 and 0.002 give a range from -0.001
        /// to 0.002.
        /// </summary>
        public void SetPreAndPostInterval(double preInterval, double postInterval)
        {
            PreInterval = preInterval;
            PostInterval = postInterval;
            SetRange(-preInterval, postInterval);
        }

    }
}
