using System;
using System.Collections.Generic;
using Norberio.Common;

namespace SeldeVo.MCR54
{
    /// <summary>
    /// Unit configuration (System_Config reply): receiver, group and channel counts, PLL step, the
    /// RF bands and, when the reply holds them, the base unit and the supply source. Same layout as
    /// the MCR54-D's configuration.
    /// </summary>
    public class Config : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Three count bytes, a 16-bit PLL step and the band count; 12-byte band records follow.
        /// </summary>
        internal const int MIN_PAYLOAD_SIZE = 6;

        public int RxNum { get; private set; }
        public int GrNum { get; private set; }
        public int ChNum { get; private set; }
        public int PllStep { get; private set; }
        public int BandsNum { get; private set; }
        public List<FreqRangeBw> Ranges { get; } = new List<FreqRangeBw>();
        public BaseId BaseId { get; private set; }
        public SupplySource SupplySource { get; private set; }

        public Config(WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");

            RxNum = ExtractUInt8(data, ref index);
            GrNum = ExtractUInt8(data, ref index);
            ChNum = ExtractUInt8(data, ref index);
            PllStep = ExtractUInt16(data, ref index);

            BandsNum = ExtractUInt8(data, ref index);
            Ranges.Clear();
            for (int i = 0; i < BandsNum; i++)
            {
                FreqRangeBw fr = new FreqRangeBw(_endianness);
                fr.SetFromPayload(data, index);
                Ranges.Add(fr);
                index += 12;
            }

            // Base id and supply source follow the bands only in longer replies.
            if (index <= data.Length - 2)
            {
                BaseId = (BaseId)ExtractUInt8(data, ref index);
                SupplySource = (SupplySource)ExtractUInt8(data, ref index);
            }
        }
    }
}
