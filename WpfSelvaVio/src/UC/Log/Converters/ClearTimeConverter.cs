/*
 * Acts as a binding converter that turns a DateTime into its Date, with the time at midnight and
 * the Kind kept. Any other value, null included, passes through unchanged.
 */
using System;
using System.Windows.Data;

namespace Wpf_SelvaVio.UC.Log.Converters
{
  /// <summary>
  /// Converter used on binding to remove Time from DateTime.
  /// </summary>
  public class ClearTimeConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null value fails this type test, so null is returned unchanged.
      if (value is DateTime)
      {
        DateTime date = (DateTime)value;
        return date.Date;
      }

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Returns the input as is, so a time removed by Convert is not restored.
      return value;
    }
  }
}
