/*
 * Turns a boolean binding value into a grid width: false collapses it to zero, anything else gives
 * a 20-pixel indent.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Wpf_SelvaVio.MCR42
{
	[ValueConversion(typeof(bool), typeof(double))]
	public class TreeIndentConverter : IValueConverter
	{
		#region IValueConverter Members
		public object Convert(object value, Type targetType, object parameter, CultureInfo Culture)
		{
			try
			{
				// A null or non-bool value makes this cast throw; the error is logged and the
				// 20-pixel width is returned.
				if ((bool)value == false)
					return new GridLength(0);
			}
			catch (Exception e)
			{
				Log.WriteStringToLog(e, "Convert");
			}
			return new GridLength(20);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo Culture)
		{
			// Conversion is one-way only.
			throw new NotImplementedException();
		}
		#endregion
	}
}
