/*
 * Formats axis tick and cursor labels by dividing each value by the unit factor of the
 * NumberResolutionInterval passed in and printing the result with G4, at most four significant
 * digits.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SpikeAnalyzerDisplay;

public class NumberAxisLabelFormatter : LabelProviderBase
{
    private readonly NumberResolutionInterval currentNumberResolutionInterval;

    public NumberAxisLabelFormatter(NumberResolutionInterval currentNumberResolutionInterval)
    {
        this.currentNumberResolutionInterval = currentNumberResolutionInterval;
    }

    public override string FormatLabel(IComparable dataValue)
    {
        // Every factor in that class's table is 1, so the value prints unchanged apart from
        // rounding, and 123456 prints as 1.235E+05.
        var num = (double)Convert.ChangeType(dataValue, typeof(double)) / currentNumberResolutionInterval.ActualUnitFactor;
        return num.ToString("G4");
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
        var num = (double)Convert.ChangeType(dataValue, typeof(double)) / currentNumberResolutionInterval.ActualUnitFactor;
        return num.ToString("G4");
    }
}
