/*
 * Holds a PLL preset (frequency limits, crystal value and reference divider) and derives its
 * frequency step; CreateFormPayload builds one from a 10-byte device record.
 */
using System;
using System.Linq;

namespace SeldeVo
{
    // PLL Preset = minFreq + maxFreq + xtal + Rdiv
    public class PllSetup
    {
        private short _minFreq;
        private short _maxFreq;
        private int _xtal;
        private short _rdiv;

        // Computed readonly props
        private int _step;  // Frequency step (computed)

        public PllSetup(short minFreq, short maxFreq, int xtal, short rdiv)
        {
            _minFreq = minFreq;
            _maxFreq = maxFreq;
            _xtal = xtal;
            _rdiv = rdiv;

            // Step is the crystal value divided by the reference divider using integer division,
            // so 12800000 / 1000 gives 12800 and 10 / 3 gives 3. A zero divider throws
            // DivideByZeroException.
            _step = (int)(_xtal / _rdiv);
        }

        public static PllSetup CreateFormPayload(byte[] data, int index, WDevice.Endianness endianness)
        {
            // The fields are 2, 2, 4 and 2 bytes wide. For a big-endian device, each field is
            // reversed in place in the caller's array before BitConverter reads it.
            if (endianness == WDevice.Endianness.Big)
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 4);
                    Array.Reverse(data, index + 8, 2);
                }

                var minFreq = BitConverter.ToInt16(data, index);
                var maxFreq = BitConverter.ToInt16(data, index + 2);
                var xtal = BitConverter.ToInt32(data, index + 4);
                var rdiv = BitConverter.ToInt16(data, index + 8);

                    return new PllSetup(minFreq, maxFreq, xtal, rdiv);
        }

        public short MinFreq { get => _minFreq; }
        public short MaxFreq { get => _maxFreq; }
        public int xTal { get => _xtal; }
        public short RDiv { get => _rdiv; }
        public int Step { get => _step; }
    }
}
