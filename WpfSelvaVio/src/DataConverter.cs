using System;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Frequency unit conversions. To a larger unit the result is a double, rounded to the given
    /// decimals when they are given; to a smaller unit it is a whole number.
    /// </summary>
    public static class DataConverter
    {
        public static double FreqHzToKHz(this double hz) { return hz / 1000.0; }
        public static double FreqHzToKHz(this double hz, int decimals) { return Math.Round(hz / 1000.0, decimals); }
        public static double FreqHzToMHz(this double hz) { return hz / 1000000.0; }
        public static double FreqHzToMHz(this double hz, int decimals) { return Math.Round(hz / 1000000.0, decimals); }
        public static double FreqKHzToMHz(this double khz) { return khz / 1000.0; }
        public static double FreqKHzToMHz(this double khz, int decimals) { return Math.Round(khz / 1000.0, decimals); }
        public static double FreqKHzToMHz(this int khz, int decimals) { return Math.Round(khz / 1000.0, decimals); }
        public static int FreqKHzToHz(this double khz) { return (int)Math.Round(khz * 1000.0); }
        public static int FreqMHzToKHz(this double mhz) { return (int)Math.Round(mhz * 1000.0); }
        public static int FreqMHzToHz(this double mhz) { return (int)Math.Round(mhz * 1000000.0); }
        /// <summary>
        /// IPv4 address held in a 32-bit value whose bytes, least significant first, are the
        /// address bytes in order (as BitConverter.ToUInt32 packs IPAddress.GetAddressBytes()).
        /// </summary>
        public static System.Net.IPAddress IpFromUint32(uint value) { return new System.Net.IPAddress(BitConverter.GetBytes(value)); }
        /// <summary>
        /// MAC address text without separators ("0011AABBCCDD") as pairs joined by ':'.
        /// </summary>
        public static string MacFromStringNoSeparators(string mac)
        {
            var pairs = new System.Collections.Generic.List<string>();
            for (int i = 0; i < mac.Length; i += 2)
                pairs.Add(mac.Substring(i, Math.Min(2, mac.Length - i)));
            return string.Join(":", pairs);
        }
    }
}
