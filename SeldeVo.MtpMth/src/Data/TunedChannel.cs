/*
 * Decodes a two-byte tuned channel payload, group byte then channel byte, after null and length
 * checks. The setters are internal, so code in the assembly can also set these values directly.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class TunedChannel : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE     = 2;
        // ---------------------------

        public int Group
        {
            get;
            internal set;
        }

        public int Channel
        {
            get;
            internal set;
        }

        public TunedChannel(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("TunedChannel: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("TunedChannel: invalid payload data length.");
            }

            // Both fields range from 0 to 255, and any bytes beyond the two are ignored.
            Group   = ExtractUInt8(data, ref index);
            Channel = ExtractUInt8(data, ref index);
        }
    }
}
