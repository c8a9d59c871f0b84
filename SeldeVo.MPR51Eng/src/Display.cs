/*
 * Holds a display's contrast and low timeout, decoded from a two-byte payload. The public
 * constants give the ranges and steps for contrast and timeouts; the off timeout is not part of
 * the payload and is set only through its internal setter.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    public class Display : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 2;

        public const int OFF_TIMEOUT_UNIT_SEC = 10;
        public const int OFF_TIMEOUT_SEC_MIN = 0;
        public const int OFF_TIMEOUT_SEC_MAX = 120;
        public const int LOW_TIMEOUT_MIN = 5;
        public const int LOW_TIMEOUT_MAX = 60;
        public const int LOW_TIMEOUT_STEP = 5;

        public const int CONTRAST_MIN = 0;
        public const int CONTRAST_MAX = 5;
        public const int CONTRAST_STEP = 1;

        public int Contrast
        {
            get;
            private set;
        }

        public int LowTimeout
        {
            get;
            private set;
        }

        public int OffTimeout
        {
            get;
            internal set;
        }

        /// <summary>
        /// Needs at least PAYLOAD_SIZE bytes from index: the first is the contrast and the second
        /// the low timeout. Both are stored unsigned (0 to 255) as received. A null array or a
        /// shorter remainder throws MsgPayloadSizeException and leaves both properties unchanged.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Display: null payload data.");
            }

            if ((data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Display: invalid payload data length.");
            }

            Contrast = data[index + 0];
            LowTimeout = data[index + 1];
        }
    }
}
