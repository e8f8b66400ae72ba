/*
 * Formats SciChart axis tick labels and cursor labels for frequency values. Each data value is
 * converted to double, divided by the unit factor of the resolution interval passed in at
 * construction, and printed with up to four significant digits.
 */
using AlvaLio.SpikeAnalyzerDisplay;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SpikeAnalyzerOfflineDisplay
{
    public class FrequencyAxisLabelFormatter : LabelProviderBase
    {
        public FrequencyAxisLabelFormatter(FrequencyResolutionInterval _currentFrequencyResolutionInterval)
        {
            currentFrequencyResolutionInterval = _currentFrequencyResolutionInterval;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // Convert.ChangeType throws if the data value cannot be converted to double. With a
            // unit factor of 1000, a value of 2500 prints as "2.5"; larger results switch to
            // exponent form, so 123456 prints as "1.235E+05".
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentFrequencyResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            // Uses the same scaling and format as FormatLabel, so cursor readouts match the tick
            // labels.
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value /= currentFrequencyResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        private readonly FrequencyResolutionInterval currentFrequencyResolutionInterval;
    }
}
