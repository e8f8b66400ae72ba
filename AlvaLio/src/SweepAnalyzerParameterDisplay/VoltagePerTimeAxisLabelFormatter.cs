/*
 * Formats axis and cursor labels for a voltage-per-time axis by dividing each value by the current
 * unit factor of the VoltagePerTimeResolutionInterval given to the constructor, then printing at
 * most four significant digits.
 */
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.SweepAnalyzerParameterDisplay
{
    public class VoltagePerTimeAxisLabelFormatter : LabelProviderBase
    {
        private VoltagePerTimeResolutionInterval currentVoltagePerTimeResolutionInterval;
        public VoltagePerTimeAxisLabelFormatter(VoltagePerTimeResolutionInterval currentVoltagePerTimeResolutionInterval)
        {
            this.currentVoltagePerTimeResolutionInterval = currentVoltagePerTimeResolutionInterval;
        }
        /// <summary>
        /// Directionism to format the label values of the axis
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            // The factor is read on every call, so a change to the shared interval rescales the
            // next label formatted. A value that Convert.ChangeType cannot turn into a double
            // throws.
            double timeValue = (double)Convert.ChangeType(dataValue, typeof(double));
            timeValue /= this.currentVoltagePerTimeResolutionInterval.ActualUnitFactor;

            return timeValue.ToString("G4");
        }

        /// <summary>
        /// Directionism to format the cursor label values of the axis
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            double timeValue = (double)Convert.ChangeType(dataValue, typeof(double));
            timeValue /= this.currentVoltagePerTimeResolutionInterval.ActualUnitFactor;

            return timeValue.ToString("G4");
        }
    }
}
