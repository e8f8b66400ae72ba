/*
 * Formats tick and cursor labels for a time axis by dividing each axis value by the unit factor of
 * a TimeResolutionInterval it holds by reference. The factor is read on every call, so stepping
 * that shared interval with Increment or Decrement rescales later labels without a new formatter.
 * Values are converted to double first, and the text keeps at most four significant digits.
 */
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        private readonly TimeResolutionInterval currentTimeResolutionInterval;

        public TimeAxisLabelFormatter(TimeResolutionInterval currentTimeResolutionInterval)
        {
            this.currentTimeResolutionInterval = currentTimeResolutionInterval;
        }

        /// <summary>
        /// Directionism to format the label values of the axis
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            double timeValue = (double)Convert.ChangeType(dataValue, typeof(double));
            // With an "ms" entry the factor is 1000, so 2500 becomes "2.5"; with the "µs" entry
            // the factor is 1 and the value stays 2500.
            timeValue /= this.currentTimeResolutionInterval.ActualUnitFactor;

            return timeValue.ToString("G4");
        }

        /// <summary>
        /// Directionism to format the cursor label values of the axis
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            double timeValue = (double)Convert.ChangeType(dataValue, typeof(double));
            timeValue /= this.currentTimeResolutionInterval.ActualUnitFactor;

            return timeValue.ToString("G4");
        }
    }
}
