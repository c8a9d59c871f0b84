/*
 * Reads a four-byte unsigned integer from a device payload at a given index into Value, checking
 * for null and short data first.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class U32Data : DeviceData, ISetFromPayload
    {
        private const int MIN_PAYLOAD_SIZE = 4;

        public uint Value
        {
            get { return _value; }
            private set { Set(ref _value, value); }
        }

        public U32Data(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("U32Data: null payload data.");
            }
            // For example, a 6-byte payload read at index 3 leaves 3 bytes, fewer than 4, so it
            // throws.
            if ((data.Length - index) < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("U32Data: invalid payload data length.");
            }

            Value = ExtractUInt32(data, ref index);
        }

        uint _value;
    }
}
