/*
 * Holds one signed output level decoded from a single payload byte.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    public class OutLevel : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public int Level
        {
            get;
            private set;
        }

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

            // The byte is read as signed, so 0xF6 gives -10 and values span -128 to 127.
            Level = (sbyte)data[index];
        }
    }
}
