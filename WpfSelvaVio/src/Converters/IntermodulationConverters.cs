/*
 * WPF binding converters for the intermodulation chart and its settings. They put the dBuV
 * exclusion threshold and the -10 dBuV floor of the solution lines into the unit the chart axis
 * shows, give a fallback brush, invert a boolean, convert between Hz and MHz, and clamp an
 * opacity. Most of them convert one way only, and their ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Wpf_SelvaVio.Intermodulation;

namespace Wpf_SelvaVio.Converters
{
    /// <summary>
    /// (exclusion threshold in dBuV, ScanYAxis) -> the threshold in the unit the chart shows.
    /// </summary>
    public class RfLevelConvertedConverter : IMultiValueConverter
    {
        /// <summary>
        /// The first value is the threshold and the second is the axis. If the threshold is not a
        /// boxed double, Binding.DoNothing leaves the target as it is.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is double dBuV))
                return Binding.DoNothing;
            // Only a dBm axis converts the value through InterModulationData.dBuV2dBm; any other
            // axis, or a second value that is not a ScanYAxis, returns the dBuV value unchanged.
            return values[1] is ScanYAxis axis && axis == ScanYAxis.dBm ? InterModulationData.dBuV2dBm(dBuV) : dBuV;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Lower end of the solution lines: -10 dBuV in the unit the chart shows.
    /// </summary>
    public class ScanYAxisViewToSolutionMinConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The fallback is written -10.0 so that it is boxed as a double and not as an int.
            return value is ScanYAxis axis && axis == ScanYAxis.dBm ? InterModulationData.dBuV2dBm(-10) : -10.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A solution without group colour is drawn WhiteSmoke.
    /// </summary>
    public class SolutionColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The test compares references, so only the shared Brushes.Transparent instance is
            // replaced. A null value, a value that is not a Brush, or that instance gives
            // WhiteSmoke.
            return value is Brush brush && brush != Brushes.Transparent ? brush : Brushes.WhiteSmoke;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false and so gives true. ConvertBack applies the
            // same rule.
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }

    public class HzToMhzConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The call is qualified with System because this class's own Convert method hides
            // System.Convert. The result is rounded to 3 decimals, e.g. 470250000 Hz gives 470.25.
            return DataConverter.FreqHzToMHz(System.Convert.ToDouble(value), 3);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value goes back to whole Hz, rounded: 470.25 gives 470250000.
            return DataConverter.FreqMHzToHz(System.Convert.ToDouble(value));
        }
    }

    /// <summary>
    /// The TV channel boxes' opacity, clamped to 0..1.
    /// </summary>
    public class TvChannelsOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 1.4 gives 1.0 and -0.2 gives 0.0. ConvertBack hands the value back
            // unchanged.
            return Math.Max(0.0, Math.Min(1.0, System.Convert.ToDouble(value)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
