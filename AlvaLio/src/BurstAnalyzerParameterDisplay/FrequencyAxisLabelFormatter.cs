/*
 * Formats frequency axis tick and cursor labels. It converts the axis value to double, divides it
 * by the ActualUnitFactor of the interval given at construction, and prints the result with four
 * significant digits.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class FrequencyAxisLabelFormatter : LabelProviderBase
    {
        private readonly FrequencyResolutionInterval currentFrequencyResolutionInterval;

        public FrequencyAxisLabelFormatter(FrequencyResolutionInterval currentFrequencyResolutionInterval)
        {
            this.currentFrequencyResolutionInterval = currentFrequencyResolutionInterval;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // For example, 2500 with a factor of 1000 becomes 2.5 and prints as "2.5".
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentFrequencyResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentFrequencyResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

    }
}
