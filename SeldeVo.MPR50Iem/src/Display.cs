/*
 * Holds display settings decoded from a two-byte payload, contrast then low timeout, plus an off
 * timeout that only code inside the assembly can set. The constants give the allowed ranges and
 * steps.
 */
using Norberio.Protocol;

using ArgException = Norberio.Common.Exceptions.InvalidParamException;
using LenException = Norberio.Common.Exceptions.MsgPayloadSizeException;

namespace SeldeVo.MPR50Iem {
    public class Display : ISetFromPayload {
        internal const int PAYLOAD_SIZE = 2;

        /// <summary>
        /// These range constants describe allowed values only; nothing in this class clamps or
        /// scales the decoded bytes.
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
        /// <summary>
        /// SetFromPayload never writes this, so it stays 0 until other code in the assembly assigns
        /// it.
        /// </summary>
        public int OffTimeout { get; internal set; }
        
        #region ISetFromPayload
        public void SetFromPayload(byte[] data, int index) {
            if (data == null) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Display: null payload data.");
            }
            if (data.Length - index < PAYLOAD_SIZE) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Display: invalid payload data length.");
            }

            Contrast = data[index];
            // Each byte is stored as read, so a LowTimeout of 3 is kept even though it is below
            // LOW_TIMEOUT_MIN of 5.
            LowTimeout = data[index + 1];
        }
        #endregion
    }
}
