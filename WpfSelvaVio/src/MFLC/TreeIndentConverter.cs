/*
 * Turns a bool into a GridLength for XAML bindings: 0 for false, 20 for true; ConvertBack throws,
 * so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Wpf_SelvaVio.MFLC
{
    [ValueConversion(typeof(bool), typeof(double))]
    public class TreeIndentConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo Culture)
        {
            try
            {
                // A null or non-bool value throws here, is logged, and falls through to 20.
                if ((bool)value == false)
                    return new GridLength(0);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            return new GridLength(20);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo Culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
