/*
 * Formats count axis tick and cursor labels in the same way: the value is converted to double,
 * divided by the number resolution interval's ActualUnitFactor, and printed with the G4 format.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class NumberAxisLabelFormatter : LabelProviderBase
    {
        private readonly NumberResolutionInterval currentNumberResolutionInterval;

        public NumberAxisLabelFormatter(NumberResolutionInterval currentNumberResolutionInterval)
        {
            this.currentNumberResolutionInterval = currentNumberResolutionInterval;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // Every NumberResolutionInterval step has a factor of 1, so values pass through
            // unchanged. G4 still switches to exponent notation at five or more integer digits, so
            // 10000 prints as "1E+04".
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentNumberResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentNumberResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }
    }
}
