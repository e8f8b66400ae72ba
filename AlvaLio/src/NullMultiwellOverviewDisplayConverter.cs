using System;
using System.Windows;
using System.Windows.Data;
using AlvaLio.Common;
using Branelor.MeaConfigurations;

namespace AlvaLio
{
	/// <summary>
	/// Shows the element only if an overview view model is bound and the given flag is set.
	/// </summary> 
	public class NullMultiwellOverviewDisplayConverter : IMultiValueConverter
	{
		/// <summary>
		/// Expects values[0] to be the overview view model and values[1] a bool. A non-bool second
		/// value makes the cast throw.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var overviewVm = values[0] as DaqOverviewDisplayViewModel;
            if (overviewVm == null)
            {
                return Visibility.Collapsed;
            }

            if ((bool)values[1])
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

		/// <summary>
		/// The binding is one-way, so converting back is not supported.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
