/*
 * Formats SciChart axis and cursor labels for a time axis by dividing each value by the unit
 * factor of the interval given at construction, then printing at most four significant digits.
 */
using System; 
using SciChart.Charting.Visuals.Axes.LabelProviders; 

namespace AlvaLio.SpikeAnalyzerDisplay
{
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        private readonly TimeResolutionInterval currentTimeResolutionInterval;

        public TimeAxisLabelFormatter(TimeResolutionInterval currentTimeResolutionInterval)
        {
            this.currentTimeResolutionInterval = currentTimeResolutionInterval;
        }

        /// <summary>
        /// With factor 1000, 1500 becomes "1.5" and 123456 becomes "123.5"; with factor 1, values
        /// pass through unscaled.
        /// </summary>
        public override string FormatLabel(IComparable dataValue)
        {
            double secondsDouble = (double)Convert.ChangeType(dataValue, typeof(double));
            secondsDouble /= currentTimeResolutionInterval.ActualUnitFactor;
            return secondsDouble.ToString("G4");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            double secondsDouble = (double)Convert.ChangeType(dataValue, typeof(double));
            secondsDouble /= currentTimeResolutionInterval.ActualUnitFactor;
            return secondsDouble.ToString("G4");
        }
    }
}
