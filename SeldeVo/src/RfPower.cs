/*
 * Reads a two-byte RF power value and an optional powered flag from a device payload, using the
 * byte order held by DeviceData to decide whether the value bytes must be swapped before decoding.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class RfPower : DeviceData, ISetFromPayload
    {
        internal const int MIN_PAYLOAD_SIZE = 2;
        internal const int PAYLOAD_SIZE_RF_ON = 3;

        public int Value { get; private set; }
        public bool? IsPowered { get; private set; }

        public RfPower(WDevice.Endianness endianness) : base(endianness) { }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("RfPower: null payload data.");
            }

            if ((data.Length - index) < MIN_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("RfPower: invalid payload data length.");
            }

            // The swap is done in place on the caller's array and covers only the two value bytes,
            // so the flag byte is never moved.
            if (WDevice.NeedArrayReverse(_endianness))
            {
                System.Array.Reverse(data, index, MIN_PAYLOAD_SIZE);
            }

            // Example: after any swap, bytes 10 27 read on a little-endian host give 0x2710, which
            // is 10000.
            Value = System.BitConverter.ToUInt16(data, index);

            // With a third byte present, IsPowered is true only when that byte equals 1; a
            // two-byte payload leaves IsPowered as it was, null if never set.
            if ((data.Length - index) >= PAYLOAD_SIZE_RF_ON)
            {
                IsPowered = data[index + PAYLOAD_SIZE_RF_ON - 1] == 1;
            }
        }

        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
