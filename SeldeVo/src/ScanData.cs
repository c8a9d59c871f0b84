/*
 * Holds one scan's start, stop, step and timeout, as decoded from a device payload.
 */
using System;

namespace SeldeVo
{
    public class ScanData
    {
        private double _start;
        private double _stop;
        private double _step;
        private int _timeout;

        public ScanData(double start, double stop, double step, int timeout)
        {
            _start = start;
            _stop = stop;
            _step = step;
            _timeout = timeout;
        }

        public static ScanData CreateFromPayload(byte[] data, int index, int unit_base)
        {
            // Each frequency is a 3-byte little-endian integer, scaled by unit_base, divided by a
            // million and rounded to 3 decimals. For example, bytes 0x10, 0x27, 0x00 give 10000,
            // which with unit_base 100 becomes 1.0.
            var init = Math.Round(((data[index + 2] << 16) + (data[index + 1] << 8) + data[index + 0]) * unit_base / 1e6, 3);
            var stop = Math.Round(((data[index + 5] << 16) + (data[index + 4] << 8) + data[index + 3]) * unit_base / 1e6, 3);
            var step = Math.Round(((data[index + 8] << 16) + (data[index + 7] << 8) + data[index + 6]) * unit_base / 1e6, 3);
            var timeout = (data[index + 10] << 8) + data[index + 9];
            return new ScanData(init, stop, step, timeout);
        }

        public double Start { get => _start; }
        public double Stop { get => _stop; }
        public double Step { get => _step; }
        public int Timeout { get => _timeout; }
        /// <summary>
        /// A zero start value is read as no scan running.
        /// </summary>
        public bool IsRunning { get => _start != 0; }
    }
}
