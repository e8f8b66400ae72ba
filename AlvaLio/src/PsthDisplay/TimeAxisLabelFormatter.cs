/*
 * Axis label provider that divides each value by 1000 and shows four significant digits, for tick
 * and cursor labels alike.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.PsthDisplay
{
  public class TimeAxisLabelFormatter : LabelProviderBase
  {
    public override string FormatLabel(IComparable dataValue)
    {
      var val = (double)Convert.ChangeType(dataValue, typeof(double));

      val /= 1000.0;
      // For example, 123456 becomes 123.456, shown as "123.5".
      return val.ToString("G4");
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
      var val = (double)Convert.ChangeType(dataValue, typeof(double));

      val /= 1000.0;
      return val.ToString("G4");
    }
  }
}
