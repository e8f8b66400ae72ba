/*
 * Keeps a history of spike timestamp lists, one list per stimulus event, in a PostStimulusSpikeTs
 * store and mirrors them into an XY series for a raster chart. Each AddTimestampsPerEvent call
 * adds one event to the store and then rebuilds the whole series from the store's ordered lists.
 * Setting XAxisRange pushes its bounds, converted to µs, into the store, so the overall histogram
 * covers the visible window. When a chart surface is attached, the clear-and-refill work runs
 * inside its SuspendUpdates block. The two ROI-hidden flags depend on WithAnalyzer, on how many
 * ROIs are set, and on DisplayIdent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AlvaLio.Common;
using Branelor.MathTools.Statistics;
using GalteLio.Parameter;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Data.Model;
using WpfTools.MVVM;
using Roi = GalteLio.Parameter.Roi;

namespace AlvaLio.PsthDisplay
{
    /// <summary>
    /// Holds, per stimulus event, the spike timestamps that followed it, and turns them into raster
    /// points: x is the time after the event in ms, y is the row index of that event.
    /// </summary>
    public class MultiRowSpikeTsDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// The constructor fills this with one ROI, so IsRoi1Hidden can become false while
        /// IsRoi2Hidden stays true until a list of two or more ROIs is assigned.
        /// </summary>
        private List<Roi> rois;
        private readonly PostStimulusSpikeTs stimulusSpikeTsData;

        /// <summary>
        /// The setter raises no notification for WithAnalyzer itself, only for the two hidden flags
        /// derived from it.
        /// </summary>
        public bool WithAnalyzer
        {
            get => withAnalyzer;
            set
            {
                withAnalyzer = value;

                OnChanged("IsRoi1Hidden");
                OnChanged("IsRoi2Hidden");
            }
        }
        private bool withAnalyzer;


        public List<Roi> Rois
        {
            get => rois;
            set
            {
                rois = value;
                OnChanged("Rois");
                OnChanged("IsRoi1Hidden");
                OnChanged("IsRoi2Hidden");
            }
        }

        /// <summary>
        /// Visible only when all three hold: the analyzer is on, at least one ROI exists, and
        /// DisplayIdent is non-null. For example, WithAnalyzer true with one ROI and no
        /// DisplayIdent still returns true.
        /// </summary>
        public bool IsRoi1Hidden
        {
            get
            {
                if (!withAnalyzer)
                {
                    return true;
                }
                if (rois.Count > 0)
                {
                    return DisplayIdent == null;
                }
                return true;
            }
        }

        /// <summary>
        /// Uses the same rule as IsRoi1Hidden, but needs at least two ROIs.
        /// </summary>
        public bool IsRoi2Hidden
        {
            get
            {
                if (!withAnalyzer)
                {
                    return true;
                }
                if (rois.Count > 1)
                {
                    return DisplayIdent == null;
                }
                return true;
            }
        }

        /// <summary>
        /// Raises no change notification, so the hidden flags are refreshed only when WithAnalyzer
        /// or Rois is set.
        /// </summary>
        public DisplayIdent DisplayIdent { get; set; }

        public IDataSeries<double, double> SpikeTsSeries { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnChanged("Selected");
                }
            }
        }
        private bool selected;

        /// <summary>
        /// Reads and writes the store's MaxSize directly. The setter raises HistoryDepth even when
        /// the value is unchanged.
        /// </summary>
        public int HistoryDepth
        {
            get
            {
                return stimulusSpikeTsData.MaxSize;
            }
            set
            {
                if (stimulusSpikeTsData.MaxSize != value)
                {
                    stimulusSpikeTsData.MaxSize = value;
                }

                OnChanged("HistoryDepth");
            }
        }

        /// <summary>
        /// XAxisRange is set through its property so the store's bounds are set too. yAxisRange is
        /// set through its field, so no notification is raised.
        /// </summary>
        public MultiRowSpikeTsDisplayViewModel()
        {
            DisplayIdent = null;
            selected = false;

            // Stored timestamps are in µs and axis values in ms; the overall histogram's bounds
            // follow the x range set below.
            stimulusSpikeTsData = new PostStimulusSpikeTs(10, 0L, 1000L)
            {
                Resolution = 1000
            };

            // Each row's points are appended starting again from small x values, so the x values
            // are not monotonic across rows and the series must accept unsorted data.
            SpikeTsSeries = new XyDataSeries<double, double>()
            {
                AcceptsUnsortedData = true,
            };

            XAxisRange = new DoubleRange(0, 1000);
            yAxisRange = new DoubleRange(0, 20);
            InitializeRois();
        }

        public IRange<double> XAxisRange
        {
            get => xAxisRange;
            set
            {
                xAxisRange = value;
                // Converts the axis range in ms to the µs of the stored timestamps. For example,
                // an axis range of 50..200 ms becomes bounds of 50000..200000.
                stimulusSpikeTsData.SetLowerBound(xAxisRange.Min * 1000);
                stimulusSpikeTsData.SetUpperBound(xAxisRange.Max * 1000);
                OnChanged("XAxisRange");
            }
        }
        private IRange<double> xAxisRange;

        public IRange<double> YAxisRange
        {
            get => yAxisRange;
            set
            {
                yAxisRange = value;
                OnChanged("YAxisRange");
            }
        }
        private IRange<double> yAxisRange;

        public string DisplayName
        {
            get => displayName;
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    OnChanged("DisplayName");
                }
            }
        }
        private string displayName;

        public Visibility Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    OnChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// Only the first assignment takes effect. Once a surface is stored, later values,
        /// including null, are ignored.
        /// </summary>
        public SciChartSurface PlotSurface
        {
            get => plotSurface;
            set
            {
                if (plotSurface == null)
                {
                    plotSurface = value;
                    OnChanged("PlotSurface");
                }
            }
        }
        private SciChartSurface plotSurface;
        private Visibility visibility;

        private void InitializeRois()
        {
            rois = new List<Roi>
            {
                new Roi(0, 10)
            };
        }

        /// <summary>
        /// Rebuilds the whole series on each call, with one row per entry of GetOrderedSpikeTss.
        /// For example, ordered entries [1500, 20000] µs and [3000] µs give the points (1.5, 0),
        /// (20, 0) and (3, 1).
        /// </summary>
        private void UpdateAxisSeriesData()
        {
            if (plotSurface != null)
            {
                // Suspending chart updates keeps the chart from redrawing the cleared or
                // half-filled series between Clear and the last Append.
                using (plotSurface.SuspendUpdates())
                {
                    SpikeTsSeries.Clear();
                    var spikeTss = stimulusSpikeTsData.GetOrderedSpikeTss();
                    for (int i = 0; i < spikeTss.Count; i++)
                    {
                        foreach (var st in spikeTss[i].Item2)
                        {
                            SpikeTsSeries.Append(st / 1000.0, new double[]{i});
                        }
                    }
                }

                return;
            }
            SpikeTsSeries.Clear();
            var spikeTstsPerBin = stimulusSpikeTsData.GetOrderedSpikeTss();
            for (int i = 0; i < spikeTstsPerBin.Count; i++)
            {
                foreach (var st in spikeTstsPerBin[i].Item2)
                {
                    SpikeTsSeries.Append(st / 1000.0, new double[]{i});
                }
            }
        }

        /// <summary>
        /// Empties both the store and the displayed series. It uses SuspendUpdates in the same way
        /// as the rebuild when a surface is attached.
        /// </summary>
        public void ClearTimestampData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    stimulusSpikeTsData.ClearData();
                    SpikeTsSeries.Clear();
                }

                return;
            }
            stimulusSpikeTsData.ClearData();
            SpikeTsSeries.Clear();
        }

        /// <summary>
        /// Each call rebuilds every stored point, so its cost grows with the total number of spikes
        /// in the history, not only with the new event.
        /// </summary>
        public void AddTimestampsPerEvent(long eventTs, List<long> data)
        {
            stimulusSpikeTsData.AddStimulusTsData(eventTs, data);
            UpdateAxisSeriesData();
        }

        /// <summary>
        /// The bucket width is passed in ms, and the store's bounds come from the current
        /// XAxisRange.
        /// </summary>
        public Histogram GetOverallHistogram(int timeIntervalOfBucketsInMs)
        {
            return stimulusSpikeTsData.GetCurrentOverallHistogram(timeIntervalOfBucketsInMs);
        }

        public List<Tuple<long, List<long>>> GetOrderedSpikeTss()
        {
            return stimulusSpikeTsData.GetOrderedSpikeTss();
        }
    }
}
