/*
 * Decodes a status payload's flag byte into four booleans. The length check requires two bytes,
 * but only the first byte is read.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.Data
{
    public class Status : DeviceData, ISetFromPayload
    {
        // ---------------------------
        // Mapping Class <-> Protocol.
        // ---------------------------
        internal const int PAYLOAD_SIZE = 2;
        // ---------------------------

        public bool IsPllLocked { get; private set; }

        public bool IsRfActive { get; private set; }

        public bool IsDisplayOn { get; private set; }

        public bool IsModEditable { get; private set; }

        public Status(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Status: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Status: invalid payload data length.");
            }

            #region Flags
            // Flag bit 0 : PLL lock
            // Flag bit 1 : RF ON
            // Flag bit 2 : Display power saving mode     
            byte val = ExtractUInt8(data, ref index);
            // For example, 0x03 sets IsPllLocked and IsRfActive and leaves the other two false;
            // bits 4 to 7 are ignored.
            IsPllLocked = (val & (1<<0)) != 0;
            IsRfActive = (val & (1 << 1)) != 0;
            IsDisplayOn = (val & (1 << 2)) != 0;
            // Bit 3 sets IsModEditable.
            IsModEditable = (val & (1 << 3)) != 0;
            #endregion // Flags
        }
    }
}
