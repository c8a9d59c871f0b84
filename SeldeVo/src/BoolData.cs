using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// One-byte on/off flag of a binary reply: zero is false, any other byte is true.
    /// </summary>
    public class BoolData : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public bool Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("BoolData: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("BoolData: invalid payload data length.");
            }

            Value = data[index] != 0;
        }
    }
}
