/*
 * Turns a bound bool into a tree indent width, where false collapses the indent to zero and
 * anything else gives a width of twenty.
 */
using System;
using System.Windows.Data;
using System.Windows;
namespace Wpf_SelvaVio.MFL
{
    [ValueConversion(typeof(bool), typeof(double))]
    public class TreeIndentConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo Culture)
        {
            try
            {
                // A null or non-bool value makes this cast throw, so it is logged and falls
                // through to the width of 20.
                if (!(bool)value)
                {
                    return new GridLength(0);
                }
            }
            catch (Exception ex)
            {

                Log.WriteStringToLog(ex);
            }
            // Reached for true and after a failed cast.
            return new GridLength(20);

        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo Culture)
        {
            throw new NotImplementedException();
        }
    }
}
