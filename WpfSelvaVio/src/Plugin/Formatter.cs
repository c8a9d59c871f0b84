using System.Globalization;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Text of the values the device screens show. Numbers use the invariant culture; a missing
    /// value gives "-".
    /// </summary>
    public static class Formatter
    {
        private const string NO_VALUE = "-";

        /// <summary>
        /// Frequency in Hz as MHz with precision decimals, e.g. 470125000 -> "470.125 MHz".
        /// </summary>
        public static string FreqMHz(double freqHz, bool suffix = false, int precision = 3)
        {
            string text = (freqHz / 1000000.0).ToString("F" + precision, CultureInfo.InvariantCulture);
            return suffix ? text + " MHz" : text;
        }

        public static string FreqHz(double freqHz, bool suffix = false)
        {
            string text = freqHz.ToString("F0", CultureInfo.InvariantCulture);
            return suffix ? text + " Hz" : text;
        }

        /// <summary>
        /// Group and channel as "GG-CC"; the sync group shows as "S" and the free group as "F".
        /// </summary>
        public static string GrCh(int group, int channel, int syncGroup, int freeGroup = -1)
        {
            string gr = group == syncGroup ? "S" : group == freeGroup ? "F" : group.ToString("D2");
            return gr + "-" + channel.ToString("D2");
        }

        public static string FreqRange(double min, double max, string unit = "MHz")
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} - {1} {2}", min, max, unit);
        }

        public static string Version(SeldeVo.Version version)
        {
            return version != null ? version.ToString() : NO_VALUE;
        }

        public static string Serial(WDevice device)
        {
            return device != null ? Serial(device.Serial) : NO_VALUE;
        }

        public static string Serial(SeldeVo.Serial serial)
        {
            return serial != null ? serial.Value : NO_VALUE;
        }

        public static string HwRev(WDevice device)
        {
            return device != null ? HwRev(device.DeviceID) : NO_VALUE;
        }

        public static string HwRev(ID id)
        {
            return id != null ? id.HWRev.ToString(CultureInfo.InvariantCulture) : NO_VALUE;
        }

        public static string HwOption(WDevice device)
        {
            return device != null ? HwOption(device.DeviceID) : NO_VALUE;
        }

        public static string HwOption(ID id)
        {
            return id != null ? id.Option.ToString() : NO_VALUE;
        }

        /// <summary>
        /// MAC address as six hex pairs joined by '-'; text that is not six dot-separated bytes is shown as it is.
        /// </summary>
        public static string FormatMacHex(string mac)
        {
            // layout not in the code: the connection's MAC is taken as dotted decimal bytes ("0.36.119.1.2.3")
            string[] parts = (mac ?? "").Split('.');
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (parts.Length != 6 || !byte.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes[i]))
                    return string.IsNullOrEmpty(mac) ? NO_VALUE : mac;
            return System.BitConverter.ToString(bytes);
        }

        /// <summary>
        /// A negative number of decimals shows the value as it is.
        /// </summary>
        public static string Voltage(double volt, int decimals = -1)
        {
            return Number(volt, decimals) + " V";
        }

        public static string Current(double ampere, int decimals = -1)
        {
            return Number(ampere, decimals) + " A";
        }

        public static string MilliAmpere(double milliAmpere, int decimals = -1)
        {
            return Number(milliAmpere, decimals) + " mA";
        }

        public static string Temperature(double celsius)
        {
            return Number(celsius, -1) + " °C";
        }

        private static string Number(double value, int decimals)
        {
            return value.ToString(decimals < 0 ? "G" : "F" + decimals, CultureInfo.InvariantCulture);
        }
    }
}
