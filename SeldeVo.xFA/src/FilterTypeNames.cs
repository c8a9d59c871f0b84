using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// Filter type names.
    /// </summary>
    public class FilterTypeNames : ISetFromPayload
    {
        /// <summary>
        /// The three names share 30 bytes, and each one is terminated or padded by zero bytes.
        /// </summary>
        internal const int PAYLOAD_SIZE = 30; // bytes

        /// <summary>
        /// Tunable filter id name.
        /// </summary>
        public string TunableName { get; private set; }

        /// <summary>
        /// Narrow band filter id name.
        /// </summary>
        public string NarrowBandName { get; private set; }

        /// <summary>
        /// Wide band filter id name.
        /// </summary>
        public string WideBandName { get; private set; }

        /// <summary>
        /// Builds filter type names buffer from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "GainInfo:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "GainInfo:SetFromPayload -  invalid data length.");

            // The names are read one after another, each starting wherever the previous one
            // stopped, so their order on the wire is fixed.
            TunableName = ExtractString(data, ref index);
            NarrowBandName = ExtractString(data, ref index);
            WideBandName = ExtractString(data, ref index);
        }

        /// Gets string into provided buffer.
        /// \param[in]     data   buffer address.
        /// \param[in,out] index  buffer index.
        /// \return filter type name
        private string ExtractString(byte[] data, ref int index)
        {
            // Leading zero bytes are skipped first, so the padding between names is consumed
            // before each name is read.
            string returnStr = "";

            // The scan has no limit at PAYLOAD_SIZE, so it stops at a zero byte or at the end of
            // the array.
            while (index < data.Length && data[index] == 0)
                index++;

            // Each byte becomes one char, so only single-byte character values come through
            // unchanged.
            while (index < data.Length && data[index] != 0)
                returnStr += ((char)data[index++]).ToString();

            return returnStr.Trim();
        }
    }
}
