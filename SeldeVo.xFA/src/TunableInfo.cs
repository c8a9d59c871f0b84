using System;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// Tunable filter information.
    /// </summary>
    public class TunableInfo : ISetFromPayload
    {
        /// <summary>
        /// Three signed 16-bit words in this order: frequency, minimum, maximum.
        /// </summary>
        internal const int PAYLOAD_SIZE = 2 + 2 + 2; // bytes

        /// <summary>
        /// Frequency.
        /// </summary>
        public int Frequency { get; private set; }

        /// <summary>
        /// Minimum.
        /// </summary>
        public int Minimum { get; private set; }

        /// <summary>
        /// Maximum.
        /// </summary>
        public int Maximum { get; private set; }

        /// <summary>
        /// Builds tunable information from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "TunableInfo:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "TunableInfo:SetFromPayload -  invalid data length.");

            // Each word is read in host byte order and sign-extended, so 0xFFFF reads as -1.
            Frequency = BitConverter.ToInt16(data, index);
            Minimum = BitConverter.ToInt16(data, index += 2);
            Maximum = BitConverter.ToInt16(data, index += 2);
        }
    }
}
