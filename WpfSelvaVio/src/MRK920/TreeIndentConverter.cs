/*
 * Turns a boolean into a GridLength for tree indentation: false gives zero width, while true or an
 * unconvertible value gives 20.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Wpf_SelvaVio.MRK920
{
    [ValueConversion(typeof(bool), typeof(double))]
    public class TreeIndentConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo Culture)
        {
            try
            {
                // A null or non-boolean value makes this cast throw; the exception goes to
                // Log.WriteStringToLog and the method falls through to 20.
                if ((bool)value == false)
                    return new GridLength(0);
            } catch (Exception e) { Log.WriteStringToLog(e, "Convert"); }
            return new GridLength(20);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo Culture)
        {
            // Converting a width back to a boolean always throws.
            throw new NotImplementedException();
        }
    }
}
