/*
 * Formats chart axis and cursor labels by dividing each data value by the unit factor of a shared
 * dimensionless resolution interval and printing at most four significant digits. The interval is
 * held by reference, so when its selected entry changes, later labels change without a new
 * formatter.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{

  public class DimensionlessAxisLabelFormatter : LabelProviderBase
  {
    public DimensionlessAxisLabelFormatter(DimensionlessResolutionInterval currentDimensionlessResolutionInterval)
      : base()
    {
      this.currentDimensionlessResolutionInterval = currentDimensionlessResolutionInterval;
    }
    public override string FormatLabel(IComparable dataValue)
    {
      double value = (double)Convert.ChangeType(dataValue, typeof(double));
      // Every dimensionless table entry has factor 1000, so a data value of 2500 prints as "2.5".
      value /= currentDimensionlessResolutionInterval.ActualUnitFactor;
      return value.ToString("G4");
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
      double value = (double)Convert.ChangeType(dataValue, typeof(double));
      value /= currentDimensionlessResolutionInterval.ActualUnitFactor;
      return value.ToString("G4");
    }

    private readonly DimensionlessResolutionInterval currentDimensionlessResolutionInterval;
  }
}
