using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    /// <summary>
    /// Filters information.
    /// </summary>
    public class FiltersInfo : ISetFromPayload
    {
        public const int FIXED_FILTERS_NUM = 9;
        /// <summary>
        /// Tunable, SAW and nine fixed ranges of four bytes each give 11 * 4 = 44 bytes.
        /// </summary>
        public const int PAYLOAD_SIZE = FiltRange.PAYLOAD_SIZE * (FIXED_FILTERS_NUM + 2); // bytes

        /// <summary>
        /// Continuous tunable filters information.
        /// </summary>
        public FiltRange Tunable { get; private set; }

        /// <summary>
        /// SAW filters information.
        /// </summary>
        public FiltRange Saw { get; private set; }

        /// <summary>
        /// Fixed filters information.
        /// </summary>
        public FiltRange[] Fixed { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FiltersInfo()
        {
            // Every range object exists from construction, so callers can read all eleven before
            // any payload arrives and get zeros until then.
            Tunable = new FiltRange();
            Saw = new FiltRange();
            Fixed = new FiltRange[FIXED_FILTERS_NUM];
            for (int i = 0; i < FIXED_FILTERS_NUM; i++)
                Fixed[i] = new FiltRange();
        }

        /// <summary>
        /// Builds filters information from provided payload data.
        /// </summary>
        /// <param name="data">payload data.</param>
        /// <param name="index">offset of the payload data.</param>
        /// <exception cref="MsgPayloadSizeException"/>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert((data != null), "FiltersInfo:SetFromPayload -  null data.");
            DebugAssert.Assert((data.Length - index >= PAYLOAD_SIZE), "FiltersInfo:SetFromPayload -  invalid data length.");

            // The wire order is tunable range, SAW range, then the nine fixed ranges; changing the
            // order here would swap the meaning of the values.
            Tunable.SetFromPayload(data, index);
            index += FiltRange.PAYLOAD_SIZE;

            Saw.SetFromPayload(data, index);
            index += FiltRange.PAYLOAD_SIZE;

            // Fixed[i] takes the i-th fixed record, starting at byte 8 of the payload, so Fixed[8]
            // starts at byte 40.
            for (int i = 0; i < FIXED_FILTERS_NUM; i++)
            {
                Fixed[i].SetFromPayload(data, index);
                index += FiltRange.PAYLOAD_SIZE;
            }
        }
    }
}
