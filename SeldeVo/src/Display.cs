/*
 * Decodes display settings from device payloads into two models. Display reads the timeout and
 * then the contrast from a payload of exactly two bytes. DisplayExt reads the contrast and then
 * the low timeout from a payload of at least two bytes, and takes the off timeout through a
 * separate method in steps of 10 seconds. Its constants give the ranges and steps that callers
 * work within.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class Display : DeviceData, ISetFromPayload
    {
        protected const int PAYLOAD_SIZE = 2;

        public int Timeout { get; set; }

        public int Contrast { get; set; }

        public Display(WDevice.Endianness endianness) 
            : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Display: null payload data.");
            }

            // Exactly two bytes must remain after index, so longer payloads are rejected here,
            // unlike in DisplayExt.
            if (data.Length - index != PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Display: invalid payload data length.");
            }

            Timeout = data[index];
            Contrast = data[index + 1];
        }
    }

    public class DisplayExt : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 2;

        /// <summary>
        /// The off timeout travels in units of 10 seconds, so 0 to 120 seconds correspond to wire
        /// values 0 to 12.
        /// </summary>
        public const int OFF_TIMEOUT_UNIT_SEC = 10;
        public const int OFF_TIMEOUT_SEC_MIN = 0;
        public const int OFF_TIMEOUT_SEC_MAX = 120;

        public const int LOW_TIMEOUT_MIN = 5;
        public const int LOW_TIMEOUT_MAX = 60;
        public const int LOW_TIMEOUT_STEP = 5;

        public const int CONTRAST_MIN = 0;
        public const int CONTRAST_MAX = 5;
        public const int CONTRAST_STEP = 1;

        public int Contrast { get; private set; }

        public int LowTimeout { get; private set; }

        public int OffTimeout { get; internal set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Display: null payload data.");
            }

            // At least two bytes must remain after index; any further bytes are ignored.
            if (data.Length - index < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Display: invalid payload data length.");
            }

            // Contrast comes first here, the reverse of the order Display uses.
            Contrast = data[index];
            LowTimeout = data[index + 1];
        }

        public void SetOffTimeoutFromPayload(byte[] data, int index)
        {
            // Example: a byte of 6 gives an OffTimeout of 60 seconds.
            OffTimeout = data[index] * OFF_TIMEOUT_UNIT_SEC;
        }
    }
}
