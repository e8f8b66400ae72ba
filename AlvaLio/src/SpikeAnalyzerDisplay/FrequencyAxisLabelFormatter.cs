/*
 * Turns axis tick and cursor values into text for a SciChart axis: each value is divided by the
 * unit factor of the FrequencyResolutionInterval given at construction and printed with G4, at
 * most four significant digits.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SpikeAnalyzerDisplay;

public class FrequencyAxisLabelFormatter : LabelProviderBase
{
    private readonly FrequencyResolutionInterval currentFrequencyResolutionInterval;

    public FrequencyAxisLabelFormatter(FrequencyResolutionInterval currentFrequencyResolutionInterval)
    {
        this.currentFrequencyResolutionInterval = currentFrequencyResolutionInterval;
    }

    public override string FormatLabel(IComparable dataValue)
    {
        // Example: a value of 2500 with a factor of 1000 gives "2.5"; dataValue must be
        // convertible to double or ChangeType throws.
        var num = (double)Convert.ChangeType(dataValue, typeof(double)) / currentFrequencyResolutionInterval.ActualUnitFactor;
        return num.ToString("G4");
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
        var num = (double)Convert.ChangeType(dataValue, typeof(double)) / currentFrequencyResolutionInterval.ActualUnitFactor;
        return num.ToString("G4");
    }
}
