/*
 * Decodes the device's five-byte audio settings payload into read-only properties. SetFromPayload
 * rejects a null array or fewer than five bytes from index. It then reads the bytes in order, each
 * Extract call advancing index: gain, high-pass filter, a flag byte, a compander byte, and a byte
 * that packs the low-pass filter and modulation bandwidth.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class AudioSettings : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 5;

        public int Gain { get; private set; }

        public int MaxInLevel { get; private set; }

        public int HpFilter { get; private set; }

        public bool IsInputLevelShowed { get; private set; }

        public bool IsLimiterActive { get; private set; }

        public bool IsCompanderEncJnc { get; private set; }

        public LowPassFilter LowPassFilter { get; private set; }

        public ModulationBandwidth ModulationBandwidth { get; private set; }

        public AudioSettings(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("AudioSettings: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("AudioSettings: invalid payload data length.");
            }

            // Gain is read with ExtractInt8, while every other field here uses ExtractUInt8.
            Gain = ExtractInt8(data, ref index);
            HpFilter = ExtractUInt8(data, ref index);

            // Bitfields...
            byte mask = ExtractUInt8(data, ref index);
            // Only bits 0 and 1 of this byte are used; the other bits are ignored.
            IsInputLevelShowed = (mask & 0x01) != 0;
            IsLimiterActive = (mask & 0x02) != 0;

            // Compander setting.
            mask = ExtractUInt8(data, ref index);
            // Any nonzero byte turns the compander flag on.
            IsCompanderEncJnc = (mask != 0);

            // LPF/Modulation bandwidth setting.
            mask = ExtractUInt8(data, ref index);
            // For example, 0x13 gives LowPassFilter 3 and ModulationBandwidth 1; bit 3 and bits 5
            // to 7 are dropped.
            LowPassFilter = (LowPassFilter)(mask & 0x07);    // LPF:        bit0-2.
            ModulationBandwidth = (ModulationBandwidth)((mask & 0x10) >> 4);       // Mod. BW:    bit4.
        }
    }
}
