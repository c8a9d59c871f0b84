/*
 * Decodes a three-byte lock payload. The first byte is a flag byte whose bits 0 to 5 lock
 * individual menus; it is followed by one byte of locked channel-memory groups and one byte of
 * hidden groups. The two group bytes are written into one-element arrays created in the
 * constructor. The array references therefore stay the same across updates, and anyone holding
 * them sees the new values.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.MtpMth.Data;

namespace SeldeVo.MtpMth.Data
{
    public class LockSettings : DeviceData, ILockSettings, ISetFromPayload
    {
        #region Class attribute.
        // ---------------------------
        // Binding Class<->Protocol.
        internal const int PAYLOAD_SIZE = 3;                                     // 1 Byte flags + 2 * 8-bit per group for CH mask.

        public bool IsTuningMenuLocked { get; private set; }
        public bool IsAudioMenuLocked { get; private set; }
        public bool IsRFPowerMenuLocked { get; private set; }
        public bool IsBatteryMenuLocked { get; private set; }
        public bool IsMicMenuLocked { get; private set; }
        public bool IsLedMenuLocked { get; private set; }

        public byte[] ChMemGroupLocked { get; private set; }
        public byte[] ChMemGroupHidden { get; private set; }
        #endregion // Class attribute.
        #region Class methodes.
        public LockSettings(WDevice.Endianness endianness) : base(endianness)
        {
            ChMemGroupLocked = new byte[1];
            ChMemGroupHidden = new byte[1];
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("LockSettings: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("LockSettings: invalid payload data length.");
            }


            byte val = ExtractUInt8(data, ref index);

            // Bits 6 and 7 are ignored; for example, 0x05 locks only the tuning and RF power
            // menus.
            IsTuningMenuLocked  = (val & (1 << 0)) != 0;
            IsAudioMenuLocked   = (val & (1 << 1)) != 0;
            IsRFPowerMenuLocked = (val & (1 << 2)) != 0;
            IsBatteryMenuLocked = (val & (1 << 3)) != 0;
            IsMicMenuLocked     = (val & (1 << 4)) != 0;
            IsLedMenuLocked     = (val & (1 << 5)) != 0;

            // The group bytes are copied as they are, without decoding individual bits.
            ChMemGroupLocked[0] = ExtractUInt8(data, ref index);
            ChMemGroupHidden[0] = ExtractUInt8(data, ref index);
        }
        #endregion // Class methodes.
    }
}
