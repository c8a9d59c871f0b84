using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// Filter gain information.
    /// </summary>
    public class GainInfo : ISetFromPayload
    {
        /// <summary>
        /// Three single bytes: current value, minimum, maximum.
        /// </summary>
        internal const int PAYLOAD_SIZE = 1 + 1 + 1; // bytes

        /// <summary>
        /// Current value.
        /// </summary>
        public int Value { get; private set; }

        /// <summary>
        /// Minimum value.
        /// </summary>
        public int Minimum { get; private set; }

        /// <summary>
        /// Maximum value.
        /// </summary>
        public int Maximum { get; private set; }

        /// <summary>
        /// Builds gain information from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "GainInfo:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "GainInfo:SetFromPayload -  invalid data length.");

            // Each byte is read as signed, so 0xE8 gives -24, which matches a -24..24 gain range.
            Value = (sbyte)data[index++];
            Minimum = (sbyte)data[index++];
            Maximum = (sbyte)data[index];
        }
    }
}
