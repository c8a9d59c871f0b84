using System;
using Microsoft.CSharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ServiceModel;
using System.Windows.Threading;

namespace Wpf_SelvaVio.MRK9x0
{
    ///
    /// Converts a Boolean value into an indent width for tree rows.
    ///
    [ValueConversion(typeof(bool), typeof(double))]
    public class TreeIndentConverter : IValueConverter
    {
        // convert the Boolean value to a GridLength indent
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo Culture)
        {
            // A null or non-Boolean value fails the cast; the exception is logged and the 20-wide
            // indent below is used.
            try
            {

                if (!(bool)value)
                {
                    return (new System.Windows.GridLength(0));
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);
            }
            // Only false gives a zero indent; true and any value that fails the cast both get 20.
            return (new System.Windows.GridLength(20));
        }

        // this one isn't implemented, we only use it one way 
        // but the IValueConverter interface defines it, so we have to have it
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo Culture)
        {
            throw new NotImplementedException();
        } // ConvertBack
    } // TreeIndentConverter class
}
