/*
 * Formats SciChart axis tick labels and cursor labels for spike counts. Each value is converted to
 * double, divided by the unit factor of the NumberResolutionInterval given at construction, and
 * printed with up to four significant digits.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class NumberAxisLabelFormatter : LabelProviderBase
    {
        public NumberAxisLabelFormatter(NumberResolutionInterval currentNumberResolutionInterval)
        {
            this.currentNumberResolutionInterval = currentNumberResolutionInterval;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            // Every step in NumberResolutionInterval's table has a unit factor of 1, so this
            // division leaves the value unchanged. For example, 37 prints as "37", while 123456
            // prints as "1.235E+05" under G4.
            value /= currentNumberResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            // Mirrors FormatLabel so cursor text matches the axis.
            value /= currentNumberResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        private readonly NumberResolutionInterval currentNumberResolutionInterval;
    }
}
