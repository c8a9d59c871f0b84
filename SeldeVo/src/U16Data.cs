/*
 * Reads an unsigned 16-bit value from a device payload in the endianness given at construction and
 * keeps it in Value, which only SetFromPayload can change. A null array, or fewer than two bytes
 * from index, raises MsgPayloadSizeException before any byte is read.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class U16Data : DeviceData, ISetFromPayload
    {
        private const int MIN_PAYLOAD_SIZE = 2;

        public ushort Value
        {
            get { return _value; }
            private set { Set(ref _value, value); }
        }

        public U16Data(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("U16Data: null payload data.");
            }
            // Needs at least two bytes from index onward.
            if ((data.Length - index) < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("U16Data: invalid payload data length.");
            }

            Value = ExtractUInt16(data, ref index);
        }

        ushort _value;
    }
}
