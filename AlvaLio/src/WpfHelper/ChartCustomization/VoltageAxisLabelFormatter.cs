using System;
using AlvaLio.Common;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.WpfHelper.ChartCustomization
{
    /// <summary>
    /// SciChart label provider that shows axis values in the unit of the VoltageResolutionInterval
    /// it was given. Each value is divided by that interval's ActualUnitFactor and written with
    /// four significant digits, and tick and cursor labels use the same formula.
    /// </summary>
    public class VoltageAxisLabelFormatter : LabelProviderBase
    {
        private VoltageResolutionInterval currentVoltageResolutionInterval;

        /// <summary>
        /// The factor is read on each label call, not at construction, so later factor changes on
        /// this object show up in later labels.
        /// </summary>
        public VoltageAxisLabelFormatter(VoltageResolutionInterval currentVoltageResolutionInterval)
        {
            this.currentVoltageResolutionInterval = currentVoltageResolutionInterval;
        }

        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var tickLabel = new BranelorNumericTickLabelViewModel();

            return UpdateDataContext(tickLabel, dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            double value = (double)Convert.ChangeType(dataValue, typeof(double));

            // With a factor of 1000, 2500 becomes 2.5. G4 then switches to exponent form for large
            // results, e.g. 12345.6 gives "1.235E+04".
            value = value / currentVoltageResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            double value = (double)Convert.ChangeType(dataValue, typeof(double));

            value = value / currentVoltageResolutionInterval.ActualUnitFactor;

            return value.ToString("G4");
        }
    }
}
