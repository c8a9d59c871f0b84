/*
 * Decodes a three-byte microphone payload in order: mode, phase-inversion flag and PTT mode. A
 * null array or fewer than three bytes from index is rejected first.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MtpMth.Data
{
    public class MicSettings : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 3;

        public MicMode Mode { get; private set; }

        public bool IsPhaseInverted { get; private set; }

        public PttMode PttMode { get; private set; }

        public MicSettings(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("MicSettings: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("MicSettings: invalid payload data length.");
            }

            // Both enum fields are raw byte casts, so an unnamed value is stored as it is.
            Mode = (MicMode)ExtractUInt8(data, ref index);
            // Phase inversion is the only field here read with ExtractBool.
            IsPhaseInverted = ExtractBool(data, ref index);
            PttMode = (PttMode)ExtractUInt8(data, ref index);
        }
    }
}
