using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// A frequency band, Min to Max inclusive, kept in Hz whatever unit the device sends it in.
    /// </summary>
    public class FreqRange : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Unit of the two limits in the payload. DEFAULT, Hz and Band carry two 32-bit values;
        /// KHz, MHz and MHZ_0_1 (tenths of MHz) carry two 16-bit values.
        /// </summary>
        public enum Unit
        {
            DEFAULT,
            Hz,
            HZ = Hz,
            KHz,
            KHZ = KHz,
            MHz,
            MHZ = MHz,
            MHZ_0_1,
            Band,
        }

        public Unit UnitMeasure { get; private set; }

        public int Min { get; set; }
        public int Max { get; set; }

        public FreqRange(WDevice.Endianness endianness, Unit eUnit = Unit.DEFAULT)
            : base(endianness)
        {
            UnitMeasure = eUnit;
        }

        /// <summary>
        /// Reads Min then Max at index. The index is taken by value, so callers step over the
        /// range themselves (8 bytes for 32-bit units, 4 for 16-bit ones).
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("FreqRange: null payload data.");
            }

            int multiplier;
            switch (UnitMeasure)
            {
                case Unit.KHz: multiplier = 1000; break;
                case Unit.MHz: multiplier = 1000000; break;
                case Unit.MHZ_0_1: multiplier = 100000; break;
                default: multiplier = 0; break;
            }

            if ((data.Length - index) < (multiplier == 0 ? 8 : 4))
            {
                throw new MsgPayloadSizeException("FreqRange: invalid payload data length.");
            }

            if (multiplier == 0)
            {
                Min = (int)ExtractUInt32(data, ref index);
                Max = (int)ExtractUInt32(data, ref index);
            }
            else
            {
                Min = ExtractUInt16(data, ref index) * multiplier;
                Max = ExtractUInt16(data, ref index) * multiplier;
            }
        }

        public bool IsFreqInRange(int freqHz)
        {
            return Min <= freqHz && freqHz <= Max;
        }
    }
}
