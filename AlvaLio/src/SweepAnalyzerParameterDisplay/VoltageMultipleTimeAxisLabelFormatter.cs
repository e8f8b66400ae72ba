/*
 * Formats chart axis and cursor labels for a voltage-times-time scale. Each data value is divided
 * by the unit factor of the currently selected voltage-multiple-time interval and printed with at
 * most four significant digits. The interval is kept by reference, so stepping it later changes
 * the labels this formatter produces without recreating it.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Windows;
using System.Xml.Serialization;
using YAXLib;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
  public class VoltageMultipleTimeAxisLabelFormatter : LabelProviderBase
  {

    #region > Construction < --------------------------------------------------------------------
    public VoltageMultipleTimeAxisLabelFormatter(VoltageMultipleTimeResolutionInterval currentVoltageMultipleTimeResolutionInterval)
      : base()
    {
      this.currentVoltageMultipleTimeResolutionInterval = currentVoltageMultipleTimeResolutionInterval;
    }
    #endregion ------------------------------------------------------------------------------------

    #region > Interface < -----------------------------------------------------------------------
    public override string FormatLabel(IComparable dataValue)
    {
      double value = (double)Convert.ChangeType(dataValue, typeof(double));
      // With factor 1000 (the mV*ms entries), a value of 2500 prints as "2.5"; with factor 1 it
      // prints as "2500". The unit text is not appended here.
      value /= currentVoltageMultipleTimeResolutionInterval.ActualUnitFactor;
      return value.ToString("G4");
    }

    public override string FormatCursorLabel(IComparable dataValue)
    {
      double value = (double)Convert.ChangeType(dataValue, typeof(double));
      // Cursor labels use the same conversion as axis labels, so both show the same number for a
      // given value.
      value /= currentVoltageMultipleTimeResolutionInterval.ActualUnitFactor;
      return value.ToString("G4");
    }
    #endregion ----------------------------------------------------------------------------------

    #region > Fields < --------------------------------------------------------------------------
    private VoltageMultipleTimeResolutionInterval currentVoltageMultipleTimeResolutionInterval;
    #endregion ----------------------------------------------------------------------------------
  }
}
