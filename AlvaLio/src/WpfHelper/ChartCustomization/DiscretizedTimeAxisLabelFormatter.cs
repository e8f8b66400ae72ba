/*
 * Time axis label formatter for axes whose values are step counts: each value is multiplied by
 * SecondsPerStep before formatting, so step 250 at 0.004 s per step is shown as 1 s.
 */
using System;

namespace AlvaLio.WpfHelper.ChartCustomization
{
    public class DiscretizedTimeAxisLabelFormatter : TimeAxisLabelFormatter
    {
        public double SecondsPerStep { get; set; }

        public DiscretizedTimeAxisLabelFormatter()
        {
            // The default of 1 passes values through unscaled, so it behaves like the base
            // formatter.
            SecondsPerStep = 1;
        }

        protected override double GetTimeInSecondsFromValue(IComparable dataValue)
        {
            return (double)Convert.ChangeType(dataValue, typeof(double)) * SecondsPerStep;
        }
    }
}
