using System;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Frequency unit conversions of the program: Hz, kHz and MHz. Conversions to Hz give whole Hz
    /// (rounded), as the devices take integer Hz.
    /// </summary>
    public static class DataConverter
    {
        public static double FreqHzToMHz(double freqHz)
        {
            return freqHz / 1000000.0;
        }

        public static double FreqHzToMHz(double freqHz, int decimals)
        {
            return Math.Round(freqHz / 1000000.0, decimals);
        }

        public static double FreqHzToKHz(double freqHz)
        {
            return freqHz / 1000.0;
        }

        public static double FreqHzToKHz(double freqHz, int decimals)
        {
            return Math.Round(freqHz / 1000.0, decimals);
        }

        public static double FreqKHzToMHz(double freqKHz)
        {
            return freqKHz / 1000.0;
        }

        public static double FreqKHzToMHz(double freqKHz, int decimals)
        {
            return Math.Round(freqKHz / 1000.0, decimals);
        }

        public static int FreqKHzToHz(double freqKHz)
        {
            return (int)Math.Round(freqKHz * 1000.0);
        }

        public static int FreqMHzToHz(double freqMHz)
        {
            return (int)Math.Round(freqMHz * 1000000.0);
        }

        public static double FreqMHzToKHz(double freqMHz)
        {
            return freqMHz * 1000.0;
        }
    }
}
