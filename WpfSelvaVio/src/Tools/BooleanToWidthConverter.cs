/*
 * Converts a boolean binding value to a width, giving 50.0 for true and 0.0 for false; a non-bool
 * value fails the cast, and converting back always yields null.
 */
using System;
using System.Windows.Data;

namespace Wpf_SelvaVio.Tools
{
    public class BooleanToWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value)
                return 50.0;
            else
                return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
