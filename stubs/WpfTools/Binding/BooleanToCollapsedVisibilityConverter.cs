// Stand-in for the missing WpfTools library: only the members this program calls.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace WpfTools.Binding
{
    /// <summary>
    /// Type converter for a bool flag shown as visibility: true is Visible, false is Collapsed,
    /// and back.
    /// </summary>
    public class BooleanToCollapsedVisibilityConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(Visibility) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(Visibility) && value is bool flag)
                return flag ? Visibility.Visible : Visibility.Collapsed;

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(Visibility) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is Visibility visibility)
                return visibility == Visibility.Visible;

            return base.ConvertFrom(context, culture, value);
        }
    }
}
