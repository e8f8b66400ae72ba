/*
 * Multi-binding converter that makes the overview visible only when the first bound value is a
 * DaqOverviewDisplayViewModel and the second is true. In every other case it returns Collapsed.
 * Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AlvaLio.DaqOverviewDisplay
{
    public class NullMultiwellOverviewDisplayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DaqOverviewDisplayViewModel viewModel = values[0] as DaqOverviewDisplayViewModel;
            if (viewModel == null)
            {
                return Visibility.Collapsed;
            }

            // The second value is unboxed directly, so it must be a bool. A null or unset value
            // throws here.
            if ((bool)values[1])
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
