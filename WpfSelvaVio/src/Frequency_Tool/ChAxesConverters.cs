using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Base of the channel-axis converters: finds the channel of ListValues whose position lies
    /// within half an interval of an axis value.
    /// </summary>
    public abstract class ChAxesConverterBase : IValueConverter
    {
        private readonly Dictionary<double, string> _listValues;
        private readonly double _interval;

        protected ChAxesConverterBase(Dictionary<double, string> ListValues, double Inverval)
        {
            _listValues = ListValues;
            _interval = Inverval;
        }

        /// <summary>
        /// The channel name at the value, or null when no channel is there.
        /// </summary>
        protected string FindChannel(object value)
        {
            if (value != null && double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double position))
            {
                foreach (KeyValuePair<double, string> kvp in _listValues)
                {
                    if (Math.Abs(kvp.Key - position) < _interval / 2.0)
                        return kvp.Value;
                }
            }
            return null;
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Axis label text: the channel name, empty between channels.
    /// </summary>
    public class ChAxesConverter : ChAxesConverterBase
    {
        public ChAxesConverter(Dictionary<double, string> ListValues, double Inverval) : base(ListValues, Inverval) { }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FindChannel(value) ?? "";
        }
    }

    /// <summary>
    /// Grid line visibility: shown only at a channel.
    /// </summary>
    public class ChAxesGridLineConverter : ChAxesConverterBase
    {
        public ChAxesGridLineConverter(Dictionary<double, string> ListValues, double Inverval) : base(ListValues, Inverval) { }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FindChannel(value) != null ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Tick length (Y2) of a grid line: a long tick at a channel, none elsewhere.
    /// </summary>
    public class ChAxesThickLineConverter : ChAxesConverterBase
    {
        private const double CHANNEL_TICK_LENGTH = 10.0;

        public ChAxesThickLineConverter(Dictionary<double, string> ListValues, double Inverval) : base(ListValues, Inverval) { }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FindChannel(value) != null ? CHANNEL_TICK_LENGTH : 0.0;
        }
    }
}
