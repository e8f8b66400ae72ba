/*
 * Keeps the per-trace data behind a burst analysis chart: spikes, single bursts and network
 * bursts, each as an x/y series in seconds, plus shaded box annotations marking network-burst
 * intervals. Callers pass microsecond timestamps to InsertNextBurst, InsertNextNetworkBurst and
 * the ReactOn methods, which append to the series and track where the latest burst ends. Once a
 * chart surface arrives through PlotSurface, series changes run inside suspended updates and box
 * creation goes through UIAction.BeginInvoke, and boxes are built for network bursts stored before
 * the surface existed. ResetAllData clears the series, the box annotations and both end markers
 * together.
 */
using Branelor.DataStream;
using AlvaLio.Common;
using WelraTra.Helper;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfTools.MVVM;

namespace AlvaLio.BurstAnalyzerDisplay
{
    public class BurstTraceDisplayViewModel : ViewModelBase
    {
        private string displayName;
        protected SciChartSurface plotSurface;
        private bool selected;
        private Visibility visibility;
        private IRange<double> xAxisRange;
        /// <summary>
        /// Read only when a network-burst box is built: true gives the box one-pixel left and right
        /// edges, false gives no border, so changing it does not restyle boxes that already exist.
        /// </summary>
        protected bool networkBurstBorderVisible;
        private bool spikesVisible;
        private bool burstsVisible;
        private bool networkBurstsVisible;

        public BurstTraceDisplayViewModel()
        {
            DisplayIdent = null;
            selected = false;
            SpikeEventData = new XyDataSeries<double, double>();
            BurstEventData = new XyDataSeries<double, double>();
            NetworkBurstEventData = new XyDataSeries<double, double>();
            XAxisRange = new DoubleRange();

            // Double.MinValue means no burst has been recorded yet; ResetAllData restores the same
            // marker.
            EndOfLastBurst = Double.MinValue;
            EndOfLastNetworkBurst = Double.MinValue;
        }

        /// <summary>
        /// End time in seconds of the latest burst, taken from the last x value appended or set
        /// directly by InsertNextBurst.
        /// </summary>
        internal double EndOfLastBurst { get; private set; }
        internal double EndOfLastNetworkBurst { get; private set; }


        public DisplayIdent DisplayIdent { get; set; }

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

        /// <summary>
        /// Raises the change notification on every assignment, even for an equal range, so bound
        /// axes re-read it.
        /// </summary>
        public IRange<double> XAxisRange
        {
            get { return xAxisRange; }
            set
            {
                xAxisRange = value;
                OnChanged("XAxisRange");
            }
        }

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

        public Visibility Visibility
        {
            get { return visibility; }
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
        /// Write-only and one-shot: an assignment is kept only while no surface is held, and later
        /// ones are ignored. Accepting a surface triggers box creation for any network bursts
        /// already in the series.
        /// </summary>
        internal SciChartSurface PlotSurface
        {
            set
            {
                if (plotSurface == null)
                {
                    plotSurface = value;
                    OnChanged("PlotSurface");
                    BeginAddRestOfAnnotations();
                }
            }
        }

        public bool SpikesVisible
        {
            get { return spikesVisible; }
            set
            {
                spikesVisible = value;
                OnChanged("SpikesVisible");
            }
        }

        public bool BurstsVisible
        {
            get { return burstsVisible; }
            set
            {
                burstsVisible = value;
                OnChanged("BurstsVisible");
            }
        }
        
        public bool NetworkBurstsVisible
        {
            get { return networkBurstsVisible; }
            set
            {
                networkBurstsVisible = value;
                OnChanged("NetworkBurstsVisible");
                // The hidden flag is applied to every BoxAnnotation on the surface, not only those
                // built here; without a surface only the flag changes, and boxes built later read
                // it.
                if (plotSurface != null)
                {
                    UIAction.BeginInvoke(() =>
                    {
                        foreach (var annotation in plotSurface.Annotations)
                        {
                            if (annotation is BoxAnnotation annotationBox)
                            {
                                annotationBox.IsHidden = !value;
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// X values are seconds; y values are fixed heights per kind, 0.1 for spikes, 4 for bursts
        /// and 6 for network bursts, so the three rows stay apart on the chart.
        /// </summary>
        public IDataSeries<double, double> SpikeEventData { get; }
        public IDataSeries<double, double> BurstEventData { get; }

        public IDataSeries<double, double> NetworkBurstEventData { get; }


        /// <summary>
        /// Appends pairs in order, and an empty x sequence adds nothing. With a surface, the append
        /// sits inside SuspendUpdates so the chart redraws once after the block rather than per
        /// point.
        /// </summary>
        internal void ReactOnSpikeEvents(IEnumerable<double> xData, IEnumerable<double> yData)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    if (xData.Any())
                        SpikeEventData.Append(xData, yData);
                }
            }
            else if (xData.Any())
                SpikeEventData.Append(xData, yData);
        }

        internal void ReactOnSpikeEvents(TimeStamp[] spikesTimestamps)
        {
            double[] x = new double[spikesTimestamps.Length];
            double[] y = new double[spikesTimestamps.Length];

            for (int i = 0; i < spikesTimestamps.Length; i++)
            {
                // Converts microseconds to seconds: 2,500,000 becomes 2.5. Every spike gets the
                // same height, 0.1.
                x[i] = spikesTimestamps[i].Timestamp / 1e6;//us to seconds 
                y[i] = 0.1;
            }
            
            ReactOnSpikeEvents(x, y);
        }

        internal void ReactOnBurstEvents(IEnumerable<double> xData, IEnumerable<double> yData)
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    if (xData.Any())
                        BurstEventData.Append(xData, yData);
                }
            }
            else if (xData.Any())
                BurstEventData.Append(xData, yData);

            // Only bursts update their end marker here; spike appends leave the markers alone.
            if (xData.Any())
                EndOfLastBurst = xData.Last();
        }

        /// <summary>
        /// Bursts are drawn as a line with a start and an end point at height 4. With
        /// isNewRecording false, the latest burst is extended instead: its final point is replaced
        /// by the new end, so first edge 1,000,000 and duration 250,000 move the end to 1.25 s.
        /// </summary>
        internal void InsertNextBurst(long firstSpikeEdge, long duration, bool isNewRecording)
        {
            // Before a new burst starts, a point with NaN y is appended at the previous end;
            // SciChart draws NaN as a gap, so consecutive bursts are not joined by a line.
            if (isNewRecording) // New recording, insert the last burst
            {
                var count = BurstEventData.XValues.Count;
                if (count > 0)
                {
                    double[] x = { EndOfLastBurst };
                    double[] y = { double.NaN };
                    ReactOnBurstEvents(x, y);
                }

                // Example: firstSpikeEdge 3,000,000 and duration 500,000 give the points (3.0, 4)
                // and (3.5, 4).
                double[] xEnd = { (firstSpikeEdge + duration) / 1e6 };
                double timeStart = firstSpikeEdge / 1e6;
                double[] xStart = { timeStart, xEnd[0] };
                double[] yData = { 4, 4 };
                ReactOnBurstEvents(xStart, yData);
                EndOfLastBurst = (firstSpikeEdge + duration) / 1e6;
            }
            else
            {
                // Drops the current burst's end point so the appended point below becomes the new
                // end.
                BurstEventData.RemoveAt(BurstEventData.XValues.Count - 1);
                EndOfLastBurst = (firstSpikeEdge + duration) / 1e6;
                double[] x = { EndOfLastBurst };
                double[] y = { 4 };
                ReactOnBurstEvents(x, y);
            }
        }

        /// <summary>
        /// X values are read as start/end pairs, and each pair becomes one box from X1 to X2
        /// spanning Y 0 to 10. The list copy enumerates the input once and gives the deferred
        /// callback a fixed set of values to read.
        /// </summary>
        internal void ReactOnNetworkBurstEvents(IEnumerable<double> xData, IEnumerable<double> yData)
        {
            var xValues = xData.ToList();
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {

                    if (xValues.Any())
                        NetworkBurstEventData.Append(xValues, yData);

                    // The series append above happens at once; box creation is handed to
                    // UIAction.BeginInvoke.
                    UIAction.BeginInvoke(() =>
                    {
                        int index = 0;
                        while (index < xValues.Count)
                        {
                            var annotation = new BoxAnnotation();
                            annotation.X1 = xValues[index];
                            annotation.X2 = xValues[index + 1];
                            annotation.Y1 = 0;
                            annotation.Y2 = 10;
                            annotation.VerticalAlignment = VerticalAlignment.Stretch;
                            annotation.Background = new SolidColorBrush(Color.FromArgb(0x50, 0x00, 0x6F, 0xB4));
                            // The border follows networkBurstBorderVisible at the moment this box
                            // is created.
                            annotation.BorderThickness = networkBurstBorderVisible ? new Thickness(1, 0, 1, 0) : new Thickness(0);
                            annotation.BorderBrush = (Brush)new BrushConverter().ConvertFromString("#FFFF7F50");
                            // New boxes follow the current NetworkBurstsVisible setting.
                            annotation.IsHidden = !NetworkBurstsVisible;
                            plotSurface.Annotations.Add(annotation);
                            // Binds the box to the chart axes with ids XAxis1 and YAxis1, which
                            // the surface is expected to define.
                            annotation.XAxisId = "XAxis1";
                            annotation.YAxisId = "YAxis1";
                            index += 2;
                        }
                    });
                }
            }
            else if (xValues.Any())
                NetworkBurstEventData.Append(xValues, yData);

            // The last x value of a pair is the end of that network burst.
            if (xValues.Any())
                EndOfLastNetworkBurst = xValues.Last();
        }

        private void BeginAddRestOfAnnotations()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    // Box creation is handed to UIAction.BeginInvoke from inside a
                    // suspended-update block on the surface.
                    UIAction.BeginInvoke(AddRestOfAnnotations);
                }
            }
        }

        /// <summary>
        /// Builds boxes from the stored network-burst series, taking x values two at a time as
        /// start/end pairs; x values 1.0, 1.4, 5.2 and 5.9 give boxes 1.0–1.4 and 5.2–5.9. Boxes
        /// already on the surface are not removed first.
        /// </summary>
        private void AddRestOfAnnotations()
        {
            int index = 0;
            while (index < NetworkBurstEventData.XValues.Count)
            {
                var annotation = new BoxAnnotation()
                {
                    X1 = NetworkBurstEventData.XValues[index],
                    X2 = NetworkBurstEventData.XValues[index + 1],
                    Y1 = 0,
                    Y2 = 10,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = new SolidColorBrush(Color.FromArgb(0x46, 0x00, 0x6F, 0xB4)),
                    BorderThickness = networkBurstBorderVisible ? new Thickness(1, 0, 1, 0) : new Thickness(0),
                    BorderBrush = Brushes.Coral,
                    IsHidden = !NetworkBurstsVisible
                };
                plotSurface.Annotations.Add(annotation);
                annotation.XAxisId = "XAxis1";
                annotation.YAxisId = "YAxis1";
                index += 2;
            }
        }

        /// <summary>
        /// Each call adds exactly one start/end pair at height 6, which keeps the network-burst
        /// series in the pairs the box builders read; first edge 2,000,000 and duration 400,000
        /// give 2.0 to 2.4 s.
        /// </summary>
        internal void InsertNextNetworkBurst(long firstSpikeEdge, long duration)
        {
            double[] xEnd = { (firstSpikeEdge + duration) / 1e6 };
            double timeStart = firstSpikeEdge / 1e6;
            double[] xStart = { timeStart, xEnd[0] };
            double[] yData = { 6, 6 };
            ReactOnNetworkBurstEvents(xStart, yData);
            EndOfLastNetworkBurst = xEnd[0];
        }


        /// <summary>
        /// Puts the series, the box annotations and both end markers back to their starting state,
        /// so later bursts are treated as the first ones.
        /// </summary>
        internal void ResetAllData()
        {
            if (plotSurface != null)
            {
                using (plotSurface.SuspendUpdates())
                {
                    SpikeEventData.Clear(false);
                    BurstEventData.Clear(false);
                    NetworkBurstEventData.Clear(false);

                    // ToList takes a snapshot so boxes can be removed while iterating; other
                    // annotation types on the surface stay.
                    foreach (var annotation in plotSurface.Annotations.ToList())
                    {
                        if (annotation is BoxAnnotation)
                            plotSurface.Annotations.Remove(annotation);
                    }
                }
            }
            else
            {
                SpikeEventData.Clear(false);
                BurstEventData.Clear(false);
                NetworkBurstEventData.Clear(false);
            }

            // Resetting the markers together with the series keeps them consistent with the
            // now-empty data.
            EndOfLastBurst = Double.MinValue;
            EndOfLastNetworkBurst = Double.MinValue;
        }

        /// <summary>
        /// Replaces the whole x range with the given start and end, which raises XAxisRange's
        /// change notification for bound axes.
        /// </summary>
        internal void ReactOnZoomExtentChanged(double xStart, double xEnd, long recordDuration)
        {
            XAxisRange = new DoubleRange(xStart, xEnd);
        }
    }
}
