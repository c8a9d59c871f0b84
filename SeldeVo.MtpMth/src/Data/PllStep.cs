/*
 * Decodes a two-byte PLL step payload into Value, scaled by 100.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    /// <summary>
    /// Frequency step = 100kHz x PLL step value
    /// </summary>
    public class PllStep : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 2;
        // ---------------------------

        public int Value { get; private set; }

        public PllStep(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("PllStep: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("PllStep: invalid payload data length.");
            }

            // The 16-bit raw value is multiplied by 100, so a raw 25 gives 2500. The largest raw
            // value, 65535, gives 6553500, which still fits in an int.
            Value = ExtractUInt16(data, ref index) * 100;
        }
    }
}
