/*
 * Decodes the two-byte LED payload, intensity then mode, into read-only integers after checking
 * for null and length.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class LedSettings : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 2;                                    // <Intensity (1 Byte) + Mode (1 Byte)>.

        /// <summary>
        /// SetFromPayload does not apply these bounds; Intensity holds whatever byte arrives, from
        /// 0 to 255.
        /// </summary>
        public const int LED_INTENSITY_MIN = 0;
        public const int LED_INTENSITY_MAX = 16;
        // ---------------------------

        public int Intensity { get; private set; }

        public int Mode { get; private set; }

        public LedSettings(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("LedSettings: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("LedSettings: invalid payload data length.");
            }

            Intensity = ExtractUInt8(data, ref index);
            // Mode is kept as a raw integer with no range check.
            Mode = ExtractUInt8(data, ref index);
        }
    }
}
