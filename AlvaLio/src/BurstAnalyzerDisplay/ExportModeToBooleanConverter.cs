using System;
using System.Globalization;
using System.Windows.Data;

namespace AlvaLio.BurstAnalyzerDisplay
{
    /// <summary>
    /// True when the bound export mode equals the mode given as the converter parameter, so one
    /// radio button per mode shows the selected one.
    /// </summary>
    internal partial class ExportModeToBooleanConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            return string.Equals(value.ToString(), parameter.ToString(), StringComparison.Ordinal);
        }
    }
}
