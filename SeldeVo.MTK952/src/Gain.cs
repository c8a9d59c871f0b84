using System;
using Norberio.Common.Exceptions;

namespace SeldeVo.MTK952
{
    /// <summary>
    /// An audio gain of one transmitter input (modulation, analog or digital), in whole dB.
    /// The payload holds the value as a signed 16-bit number; a status reply follows it with the
    /// minimum, the maximum and the 0 dB point, which a preset entry leaves out.
    /// </summary>
    public class Gain : DeviceData, ISetFromPayload
    {
        private const int VALUE_SIZE = 2;
        private const int RANGE_SIZE = 3 * 2;

        public int Value { get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Offset0DB { get; private set; }
        public string Unit { get { return "dB"; } }

        public Gain(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
                throw new MsgPayloadSizeException("Gain: null payload data.");

            if (data.Length - index < VALUE_SIZE)
                throw new MsgPayloadSizeException("Gain: invalid payload data length.");

            Value = ExtractInt16(data, ref index);
            if (data.Length - index >= RANGE_SIZE)
            {
                Min = ExtractInt16(data, ref index);
                Max = ExtractInt16(data, ref index);
                Offset0DB = ExtractInt16(data, ref index);
            }
        }

        internal void SetGain(int value)
        {
            Value = value;
        }

        /// <summary>
        /// A gain in dB as the write commands carry it: rounded to whole dB.
        /// </summary>
        public static int ConvertToCommunication(double value)
        {
            return (int)Math.Round(value);
        }
    }
}
