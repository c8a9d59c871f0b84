/*
 * Decodes a four-byte range payload into the lowest and highest frequency, each read in order as a
 * 16-bit value.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class Range : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE     = 4;
        // ---------------------------

        public int FreqMinMHz
        {
            get;
            private set;
        }

        public int FreqMaxMHz
        {
            get;
            private set;
        }

        public Range(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Range: null payload data.");
            }

            // Bytes past the first four from index are ignored.
            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Range: invalid payload data length.");
            }

            // Each value lies in 0 to 65535, and nothing checks that the minimum is below the
            // maximum.
            FreqMinMHz  = ExtractUInt16(data, ref index);
            FreqMaxMHz  = ExtractUInt16(data, ref index);
        }
    }
}
