/*
 * Prepares one electrode's voltage trace and its event markers for a chart, and keeps a left
 * annotation position tied to the total time range. Resampled min/max blocks are turned into x
 * values in ms and y values in mV, with NaN gaps between blocks, and then replace the raw data
 * series. Event coordinates become two marker series, one for starts and one for ends, both drawn
 * at a fixed height. Series updates take a shared lock and, when the inherited plotSurface is set,
 * run inside its SuspendUpdates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using AlvaLio.EventExplorerDisplay;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerRangeDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// Every start and end marker is drawn at this y value, so all events appear on one
        /// horizontal line.
        /// </summary>
        private const double EventYValue = 0.1;
        /// <summary>
        /// ClearData, AddChannelData and AppendEventCoordinatesAndOnChange lock on this object, so
        /// their clear-and-append steps on the series never interleave.
        /// </summary>
        private readonly object addDataLock;
        private double leftAnnotationPos;
        private XyDataSeries<double, double> electrodeRawData;
        private IRange<double> xAxisTotalRange;
        private readonly TimeAxisLabelFormatter timeAxisLabelFormatter;

        public XyDataSeries<double, double> ElectrodeRawData
        {
            get { return electrodeRawData; }
            set
            {
                electrodeRawData = value;
                OnChanged("ElectrodeRawData");
                OnChanged(nameof(Empty));
            }
        }

        public XyDataSeries<double, double> Events { get; set; }

        public XyDataSeries<double, double> EventsEnd { get; set; }

        public override bool Empty
        {
            // True when the series is missing or has no points; the ElectrodeRawData setter and
            // the data methods raise a change notification for it.
            get { return electrodeRawData == null || electrodeRawData.Count == 0; }
        }

        public double LeftAnnotationPos
        {
            get { return leftAnnotationPos; }
            set
            {
                // Clamps the value into the total x range; with a range of 0 to 10, -2 is stored
                // as 0 and 12 as 10.
                if (value < xAxisTotalRange.Min)
                {
                    leftAnnotationPos = xAxisTotalRange.Min;
                }
                else if (value > xAxisTotalRange.Max)
                {
                    leftAnnotationPos = xAxisTotalRange.Max;
                }
                else
                {
                    leftAnnotationPos = value;
                }
                OnChanged("LeftAnnotationPos");
            }
        }

        public String VoltageAxisDescription
        {
            get { return "Voltage (mV)"; }
        }

        public IRange<double> XAxisTotalRange
        {
            get { return xAxisTotalRange; }
            set
            {
                xAxisTotalRange = value;
                OnChanged("XAxisTotalRange");
            }
        }

        public ILabelProvider TimeAxisLabelFormatter
        {
            get { return timeAxisLabelFormatter; }
        }

        public ExplorerRangeDisplayViewModel()
        {
            electrodeRawData = new XyDataSeries<double, double>();
            // Written to the field directly, so the 0..0 range set on the next line does not clamp
            // it.
            leftAnnotationPos = 3;
            XAxisTotalRange = new DoubleRange(0, 0);
            timeAxisLabelFormatter = new AlvaLio.WpfHelper.ChartCustomization.TimeAxisLabelFormatter();
            Events = new XyDataSeries<double, double>();
            EventsEnd = new XyDataSeries<double, double>();
            addDataLock = new object();
        }

        public void SetXAxisTotalRange(double min, double max)
        {
            XAxisTotalRange = new DoubleRange(min, max);
            // Raises a second notification under the method's own name, in addition to the one the
            // XAxisTotalRange setter raises.
            OnChanged("SetXAxisTotalRange");
        }

        public void SetXAxisRange(double from, double to)
        {
            // Writes the field directly, so unlike the LeftAnnotationPos setter no clamping to the
            // total range happens here.
            leftAnnotationPos = from;
            OnChanged("LeftAnnotationPos");
        }

        /// <summary>
        /// Changes LeftAnnotionPos
        /// </summary>
        public void SetXPos(double from)
        {
            leftAnnotationPos = from;
            OnChanged("LeftAnnotationPos");
        }

        /// <summary>
        /// Clears the data from the plot by clearing all contained data series.
        /// </summary>
        public void ClearData()
        {
            lock (addDataLock)
            {
                if (plotSurface != null)
                {
                    // The three clears are batched so the chart redraws once, after all of them.
                    using (plotSurface.SuspendUpdates())
                    {
                        ElectrodeRawData.Clear();
                        Events.Clear();
                        EventsEnd.Clear();
                        OnChanged(nameof(Empty));
                    }
                }
                else
                {
                    ElectrodeRawData.Clear();
                    Events.Clear();
                    EventsEnd.Clear();
                    OnChanged(nameof(Empty));
                }
            }
        }

        /// <summary>
        /// Add data to the contained XY data series. Data is raw analog values from one electrode.
        /// </summary>
        public void AddChannelData(List<double> xValues, List<double> yValues)
        {
            lock (addDataLock)
            {
                if (plotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        // The series is always replaced, never extended; when xValues is empty it
                        // is simply left cleared.
                        ElectrodeRawData.Clear();
                        if (xValues.Any())
                        {
                            ElectrodeRawData.Append(xValues, yValues);
                            OnChanged(nameof(Empty));
                        }
                    }
                }
                else
                {
                    //if view gets closed before new data where loaded. no suspendupdates is needed in this case because gui is not visible.
                    ElectrodeRawData.Clear();
                    if (xValues.Any())
                    {
                        ElectrodeRawData.Append(xValues, yValues);
                        OnChanged(nameof(Empty));
                    }
                }
            }
        }

        public void AddResampledChannelData(List<ResampleMinMaxPoint<int>[]> resampledChannelData, decimal electrodeAdcStepFactor)
        {
            var xValues = new List<double>();
            var yValues = new List<double>();

            var lastEndTick = 100; //Do not start seam detection at beginning
            foreach (var minMaxPoint in resampledChannelData)
            {
                // Between blocks, a NaN breaks the line. If the previous block had more than one
                // point, its last y is overwritten with NaN. Otherwise a NaN point is added
                // halfway in x, for example at 2.5 ms between a last x of 2.0 ms and a next first
                // tick of 3,000,000.
                if (yValues.Count > 0)
                {
                    if (lastEndTick > 1) //We have been skipping one or several samples. Insert NAN value to detach plot series
                    {
                        yValues[yValues.Count - 1] = double.NaN;
                    }
                    else//continuous row of min/max values which were concatenated in resampling. Insert one average point to get a nice plot rendering.
                    {
                        xValues.Add(0.5 * (xValues[xValues.Count - 1] + (minMaxPoint.First().Tick / 1000000.0)));
                        yValues.Add(double.NaN);
                    }
                }

                foreach (var minMax in minMaxPoint)
                {
                    // A tick of 2,500,000 gives 2.5.
                    var xValue = (minMax.Tick / 1000000.0); //ticks->ms

                    xValues.Add(xValue);
                    // Each resampled point adds two samples at the same x, min then max, so it
                    // renders as a vertical segment; a yMin of -200 with a step factor of 0.5
                    // gives -0.1 mV.
                    yValues.Add(minMax.yMin * (double)electrodeAdcStepFactor / 1000); //µVolt -> mVolt
                    xValues.Add(xValue);
                    yValues.Add(minMax.yMax * (double)electrodeAdcStepFactor / 1000); //µVolt -> mVolt
                }
                // The size of this block decides, on the next pass, whether to overwrite the last
                // y or insert a midpoint.
                lastEndTick = minMaxPoint.Length;
            }

            AddChannelData(xValues, yValues);
        }

        /// <summary>
        /// Clears the event markers from the plot by clearing the event data series.
        /// </summary>
        public void ClearEventData()
        {
            // Clears both marker series without taking addDataLock or suspending plot updates.
            Events.Clear();
            EventsEnd.Clear();
        }

        /// <summary>
        /// Replaces the event start and end markers with the given event coordinates.
        /// </summary>
        public void AddEventData(List<EventCoordinate> eventCoordinatesList)
        {
            var xValues = new List<double>();
            var yValues = new List<double>();
            var xEndValues = new List<double>();
            var yEndValues = new List<double>();

            foreach (var eventCoordinates in eventCoordinatesList)
            {
                xValues.Add(eventCoordinates.X1 / 1000000.0); //ticks->ms
                yValues.Add(EventYValue);
                // An end marker is added only when X2 is after X1, so zero-length or reversed
                // events get a start marker only, and the end list can be shorter than the start
                // list.
                if (eventCoordinates.X1 < eventCoordinates.X2)
                {
                    xEndValues.Add(eventCoordinates.X2 / 1000000.0); //ticks->ms
                    yEndValues.Add(EventYValue);
                }
            }

            AppendEventCoordinatesAndOnChange(xValues, yValues, xEndValues, yEndValues);
        }

        private void AppendEventCoordinatesAndOnChange(List<double> xValues, List<double> yValues, List<double> xEndValues, List<double> yEndValues)
        {
            lock (addDataLock)
            {
                if (plotSurface != null)
                {
                    using (plotSurface.SuspendUpdates())
                    {
                        // Both marker series are replaced under one lock and one update
                        // suspension, so starts and ends change together.
                        Events.Clear();
                        Events.Append(xValues, yValues);
                        EventsEnd.Clear();
                        EventsEnd.Append(xEndValues, yEndValues);
                    }
                }
                else
                {
                    Events.Clear();
                    Events.Append(xValues, yValues);
                    EventsEnd.Clear();
                    EventsEnd.Append(xEndValues, yEndValues);
                }
            }
        }
    }
}
