using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// xFA device status flags.
    /// </summary>
    public class Status : ISetFromPayload
    {
        public enum LedColor
        {
            Off   = 0,
            Red   = 1,
            Orange= 2,
            Blue  = 3,
            Green = 4
        }

        /// <summary>
        /// The whole status fits in a single byte.
        /// </summary>
        private const int PAYLOAD_SIZE    = 1;

        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }
        public bool AlarmDcIn { get; internal set; }
        public bool AlarmDcOut { get; internal set; }
        public bool DisplayBlinking { get; internal set; }
        public LedColor Led { get; private set; }

        /// <summary>
        /// Builds status flags from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "Status:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "Status:SetFromPayload -  invalid data length.");

            // bit 0: Events pending
            // bit 1: Errors pending
            // bit 2: ALM DC IN
            // bit 3: ALM DC OUT
            // bit 4: Display Blinking
            // Bit 5..7: Led Color
            //              0 OFF
            //              1 Red
            //              2 Orange
            //              3 Blue
            //              4 Green
            byte statusByte = data[index];
            // Each flag is one bit of the status byte; bit 0 set means events are pending.
            EventsPending = (statusByte & (1 << 0)) != 0;
            ErrorsPending = (statusByte & (1 << 1)) != 0;
            AlarmDcIn = (statusByte & (1 << 2)) != 0;
            AlarmDcOut = (statusByte & (1 << 3)) != 0;
            DisplayBlinking = (statusByte & (1 << 4)) != 0;

            // The top three bits give the colour, so 0x80 >> 5 = 4 gives Green; the values 5 to 7
            // fall outside the named colours.
            Led = (LedColor)(statusByte >> 5);
        }
    }
}
