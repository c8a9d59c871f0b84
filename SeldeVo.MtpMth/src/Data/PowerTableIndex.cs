/*
 * Decodes a one-byte RF power setting payload into Value, after rejecting a null array or an empty
 * remainder from index.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class PowerTableIndex : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 1;                // <RF Power setting (1 Byte)>.
        // ---------------------------

        public int Value { get; private set; }

        public PowerTableIndex(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("PowerTableIndex: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("PowerTableIndex: invalid payload data length.");
            }

            // Stored as a value from 0 to 255, with no range check here.
            Value = ExtractUInt8(data, ref index);
        }
    }
}
