/*
 * Reads a one-byte flag from a message payload at the given offset into Value, throwing a payload
 * size exception when the array is null or no byte remains at that offset.
 */
using Common = Norberio.Common;

namespace SeldeVo.MRK920
{
    public class BoolData : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public bool Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("BoolData: null payload data.");
            }
            else if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new Common.Exceptions.MsgPayloadSizeException("BoolData: invalid payload data length.");
            }

            // Only the ASCII character '0' means false; any other byte, including a zero byte or
            // '1', sets Value to true.
            if (data[index] == (byte)'0')
            {
                Value = false;
            }
            else
            {
                Value = true;
            }
        }
    }
}
