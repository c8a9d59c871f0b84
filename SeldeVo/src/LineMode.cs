/*
 * Decodes a receiver's line output mode from one payload byte at the given index, rejecting a null
 * or too short buffer with MsgPayloadSizeException.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    /// <summary>
    /// Line output mode of a receiver (LINE_MODE reply, one byte): analog or digital.
    /// </summary>
    public class LineMode : ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        /// <summary>
        /// Short names and their aliases share codes 0 and 1; any other byte is kept as an unnamed
        /// value.
        /// </summary>
        public enum Mode
        {
            AN = 0,
            ANALOG_LINE_MODE = AN,
            DIG = 1,
            DIG_LINE_MODE = DIG,
        }

        public Mode Value { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("LineMode: null payload data.");
            }
            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("LineMode: invalid payload data length.");
            }

            Value = (Mode)data[index];
        }
    }
}
