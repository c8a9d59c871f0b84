/*
 * Decodes the unit's main status byte into six flags. Bits 0x40 and 0x80 are ignored, and only the
 * first byte at index is read.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MCR42
{
    public class MainStatus : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 1;

        public bool BootFailed { get; private set; }
        public bool PanelLocked { get; internal set; }
        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }
        public bool BaseError { get; private set; }
        public bool AlimLowLevel { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null) throw new MsgPayloadSizeException("MainStatus: null payload data.");
            if ((data.Length - index) < PAYLOAD_SIZE) throw new MsgPayloadSizeException("MainStatus: invalid payload common data length.");

            byte flags = data[index];
            // For example, 0x22 sets PanelLocked and AlimLowLevel and clears the rest.
            BootFailed = ((flags & 0x01) != 0);
            PanelLocked = ((flags & 0x02) != 0);
            // Here errors use bit 0x04 and events use 0x08, the reverse of the order in RxStatus's
            // common flags.
            ErrorsPending = ((flags & 0x04) != 0);
            EventsPending = ((flags & 0x08) != 0);
            BaseError = ((flags & 0x10) != 0);
            AlimLowLevel = ((flags & 0x20) != 0);
        }

    }
}
