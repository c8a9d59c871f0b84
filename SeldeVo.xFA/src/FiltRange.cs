using System;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// Filters range data.
    /// </summary>
    public class FiltRange : ISetFromPayload
    {
        /// <summary>
        /// Two signed 16-bit words, minimum then maximum, so a range occupies four bytes.
        /// </summary>
        internal const int PAYLOAD_SIZE = 2 + 2; // bytes

        /// <summary>
        /// Minimum.
        /// </summary>
        public int Minimum { get; private set; }

        /// <summary>
        /// Maximum.
        /// </summary>
        public int Maximum { get; private set; }

        /// <summary>
        /// Builds filter range information from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="Msgs.MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "FiltRange:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "FiltRange:SetFromPayload -  invalid data length.");

            // BitConverter follows the host byte order, so the words are read in the machine's
            // native order, and each value is sign-extended from 16 bits.
            Minimum = BitConverter.ToInt16(data, index);
            // The index moves on by two before the second read, so the maximum comes from bytes
            // 2..3 of the record.
            Maximum = BitConverter.ToInt16(data, index += 2);
        }
    }
}
