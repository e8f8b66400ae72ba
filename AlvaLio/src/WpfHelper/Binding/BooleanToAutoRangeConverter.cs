/*
 * One-way binding converter from bool to SciChart's AutoRange: true gives AutoRange.Always, and
 * false gives AutoRange.Once.
 */
using System;
using System.Windows.Data;
using SciChart.Charting.Visuals.Axes;

namespace AlvaLio.WpfHelper.Binding
{
    [ValueConversion(typeof(bool), typeof(AutoRange))]
    public class BooleanToAutoRangeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than AutoRange throws instead of returning a value the binding
            // could not use.
            if (targetType != typeof(AutoRange))
            {
                throw new InvalidOperationException("The target must be of type SciChart.Visuals.Axes.AutoRange");
            }

            // The unboxing cast throws for a null or non-bool value.
            return (bool)value ? AutoRange.Always : AutoRange.Once;
        }

        /// <summary>
        /// Converting back is not supported, so the binding must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
