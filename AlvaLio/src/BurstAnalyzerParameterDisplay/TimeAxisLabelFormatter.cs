/*
 * Formats chart axis and cursor labels by dividing each data value by the unit factor of a time
 * resolution object. The formatter keeps a reference to that mutable object, so a later Increment
 * or Decrement changes the scaling of labels drawn afterwards.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace AlvaLio.BurstAnalyzerParameterDisplay
{
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        private readonly TimeResolutionIntervalBase currentTimeResolutionInterval;

        public TimeAxisLabelFormatter(TimeResolutionIntervalBase currentTimeResolutionInterval)
        {
            this.currentTimeResolutionInterval = currentTimeResolutionInterval;
        }

        /// <summary>
        /// With the resolution set to 1 s, the factor is 1000000, so a value of 2500000 becomes 2.5
        /// and prints as "2.5". G4 keeps four significant digits, so 1234567 with factor 1000
        /// prints as "1235".
        /// </summary>
        public override string FormatLabel( IComparable dataValue )
        {
            double value = (double) Convert.ChangeType( dataValue, typeof( double ) );
            value /= currentTimeResolutionInterval.ActualUnitFactor;

            return value.ToString( "G4" );
        }

        public override string FormatCursorLabel( IComparable dataValue )
        {
            double value = (double) Convert.ChangeType( dataValue, typeof( double ) );
            value /= currentTimeResolutionInterval.ActualUnitFactor;

            return value.ToString( "G4" );
        }
    }
}
