using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Level of one output in dB, read from a single signed byte (0xF1 is -15).
    /// </summary>
    public class OutLevel : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public int Level { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("OutLevel: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("OutLevel: invalid payload data length.");
            }

            Level = (sbyte)data[index];
        }
    }
}
