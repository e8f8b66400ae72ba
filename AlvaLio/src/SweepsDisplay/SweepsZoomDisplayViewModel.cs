/*
 * Zoom trace view model that stores a pre-trigger value and passes every channel array of a data
 * segment to the base AddSegmentData overload. SetPreTrigger must be called before data arrives,
 * or the default of 0 is used.
 */
using System.Windows;
using Branelor.DataStream;
using AlvaLio.Common;
using GalteLio;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace AlvaLio.SweepsDisplay
{
    public class SweepsZoomDisplayViewModel : SweepsTraceDisplayViewModel
    {
        private double preTrigger;

        public void SetPreTrigger(double pre)
        {
            preTrigger = pre;
        }

        public void AddSegmentData(DataSegment<int> segment, double electrodeSampleRate, ChannelCalibrationData calibrationData, bool ge2100OffsetCorrection)
        {
            // Every array in the segment uses the segment's single timestamp and the same
            // calibration data; the dictionary keys are not passed on.
            foreach (var keyValuePair in segment.Segments)
                AddSegmentData(preTrigger, segment.TimeStamp, keyValuePair.Value, calibrationData, ge2100OffsetCorrection, electrodeSampleRate);
        }
    }
}
