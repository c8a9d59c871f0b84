/*
 * Decodes a four-byte tuned frequency payload into a signed 32-bit ValueMHz and derives ValueHz
 * from it by multiplying by 1000.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class TunedFrequency : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE     = 4;
        // ---------------------------

        public int ValueMHz
        {
            get;
            private set;
        }

        public int ValueHz
        {
            get;
            private set;
        }

        public TunedFrequency(WDevice.Endianness endianness) : base(endianness)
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

            ValueMHz = ExtractInt32(data, ref index);
            // For example, a raw 470000 gives a ValueHz of 470000000. A raw value above 2147483
            // overflows int, and in C#'s default unchecked context it wraps around.
            ValueHz = ValueMHz * 1000;
        }
    }
}
