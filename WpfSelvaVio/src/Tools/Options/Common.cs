/*
 * Two one-way WPF value converters for bindings: one turns a firmware version object into display
 * text, the other turns a bool into a relative path to a check-mark image. Both throw on
 * ConvertBack, so any binding that uses them must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

using SeldeVo;

namespace Wpf_SelvaVio.Tools.Options
{
    public class FwVersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null shows a dash, while a non-null value that is not a SeldeVo.Version gives an
            // empty string, so the two cases look different on screen.
            if (value == null)
                return "-";
            else if (value is SeldeVo.Version vr)
                return vr.ToString();
            else
                return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class BoolImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value == true)
                    return "../../Images/check_yes.png";
                else
                    return "../../Images/check_no.png";
            }
            // Any non-bool input, null included, returns null and leaves the image source unset.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
