/*
 * Extends the range trace view model with the state of a zoom chart. That state is a horizontal
 * annotation position clamped to the total x range, axis label formatters built from the supplied
 * voltage resolution interval, and an auto-range setting. Position changes made through the
 * property, SetXAxisRange or SetXPos notify the view. SetRangeXPositionToExplorerDataDisplay
 * forwards a position to subscribers of EvtRangeXPosition.
 */
using System;
using System.Linq;
using AlvaLio.Common;
using AlvaLio.WpfHelper.ChartCustomization;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using Action = System.Action;

namespace AlvaLio.ExplorerDisplay
{
    public class ExplorerRangeZoomDisplayViewModel : ExplorerRangeTraceDisplayViewModel
    {
        #region Fields

        private double leftAnnotationPos;
        private readonly TimeAxisLabelFormatter timeAxisLabelFormatter;
        private readonly VoltageResolutionInterval voltageResolutionInterval;
        private readonly VoltageAxisLabelFormatter voltageAxisLabelFormatter;
        private AutoRange autoRange;

        #endregion

        #region Properties

        public ILabelProvider VoltageAxisLabelFormatter => voltageAxisLabelFormatter;

        public string VoltageAxisDescription => "Voltage (" + voltageResolutionInterval.ActualUnit + ")";

        #endregion

        #region Events

        public event Action<double> EvtRangeXPosition;

        public double LeftAnnotationPos
        {
            // Values outside xAxisTotalRange are clamped to its nearer end: with a total range of
            // 0 to 10, a value of 12 stores 10 and -2 stores 0. The change notification is raised
            // whether or not clamping happened.
            set
            {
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

                OnChanged(nameof(LeftAnnotationPos));
            }
            get => leftAnnotationPos;
        }

        public ILabelProvider TimeAxisLabelFormatter => timeAxisLabelFormatter;

        public AutoRange AutoRange
        {
            get => autoRange;
            set
            {
                autoRange = value;
                OnChanged(nameof(AutoRange));
            }
        }

        #endregion

        #region Constructor

        public ExplorerRangeZoomDisplayViewModel(VoltageResolutionInterval voltageResolutionInterval,
            AutoRange autoRange)
        {
            this.voltageResolutionInterval = voltageResolutionInterval;
            AutoRange = autoRange;
            leftAnnotationPos = 3;

            timeAxisLabelFormatter = new TimeAxisLabelFormatter();
            // The voltage formatter receives the same interval instance that
            // VoltageAxisDescription reads its unit from.
            voltageAxisLabelFormatter = new VoltageAxisLabelFormatter(voltageResolutionInterval);
        }

        #endregion

        public void SetXAxisRange(double from, double to)
        {
            // Moves the annotation to the start of the range by writing the field directly, so the
            // clamp in the LeftAnnotationPos setter is not applied; SetXPos does the same.
            leftAnnotationPos = from;
            OnChanged(nameof(LeftAnnotationPos));
        }

        public void SetXPos(double from)
        {
            leftAnnotationPos = from;
            OnChanged(nameof(LeftAnnotationPos));
        }

        public void SetRangeXPositionToExplorerDataDisplay(double xValue)
        {
            EvtRangeXPosition?.Invoke(xValue);
        }

        public void SetRangeXPositionToExplorerDataDisplay()
        {
            // Forwards the current annotation position, so listeners get the value the view is
            // showing.
            SetRangeXPositionToExplorerDataDisplay(leftAnnotationPos);
        }

        public void SetMinMax(double? min, double? max)
        {
            // Both bounds are required; if either is null, the range and the axis title stay as
            // they are.
            if (!(min is null) && !(max is null))

            {
                VoltageRange.SetMinMax(min.Value, max.Value);
                OnChanged(nameof(VoltageRange));
                // Raising VoltageAxisDescription as well makes bound views re-read the unit text
                // alongside the new range.
                OnChanged(nameof(VoltageAxisDescription));
            }
        }
    }
}
