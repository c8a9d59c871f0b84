/*
 * Holds a tone squelch on-delay read from a device payload, together with the minimum, maximum and
 * step given at construction. SetFromPayload checks for a null array and for two bytes from index,
 * then reads an unsigned 16-bit value in the instance's endianness into Value. The range fields
 * are only stored here and do not limit the value read.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Tone squelch on-delay in ms (16-bit), with the range and step the receiver accepts.
    /// </summary>
    public class TsqDelay : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 2;

        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int Step { get; private set; }

        public int Value
        {
            get { return _value; }
            private set { Set(ref _value, value); }
        }

        public TsqDelay(WDevice.Endianness endianness, int minimum, int maximum, int step) : base(endianness)
        {
            Minimum = minimum;
            Maximum = maximum;
            Step = step;
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("TsqDelay: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TsqDelay: invalid payload data length.");
            }

            // Only the local copy of index advances; the caller's index is unchanged.
            Value = ExtractUInt16(data, ref index);
        }

        int _value;
    }
}
