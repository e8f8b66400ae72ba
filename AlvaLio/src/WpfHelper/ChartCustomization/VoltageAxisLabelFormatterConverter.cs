/*
 * Multi-value binding converter that formats a data value with a label provider: values[0] must be
 * the IComparable value and values[1] the ILabelProvider.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace AlvaLio.WpfHelper.ChartCustomization
{
    public class VoltageAxisLabelFormatterConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A missing or wrongly typed item gives null instead of text, but fewer than two
            // values throws on the index.
            if (values[1] is ILabelProvider labelProvider && values[0] is IComparable dataValue)
            {
                return labelProvider.FormatLabel(dataValue);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The formatted text cannot be turned back into the source values.
            throw new NotSupportedException();
        }
    }
}
