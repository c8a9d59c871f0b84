/*
 * Decodes a 4-byte payload into a minimum and a maximum frequency and throws on null or short
 * data. Unlike FixedFilters, it applies no range check, so any pair of values is stored.
 */
using Norberio;
using static Norberio.Physical.CommMgr;
using static SeldeVo.WDevice;

namespace SeldeVo.MFL
{
    using Common = Norberio.Common;

    public class InternalFilter : DeviceData, ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 4;

        public int MinFreq { get; internal set; }
        public int MaxFreq { get; internal set; }

        public InternalFilter(Endianness endianness) : base(endianness)
        {

        }


        public void SetFromPayload(byte[] data, int index)
        {
            // i1エンド
            if (data == null) throw new Common.Exceptions.MsgPayloadSizeException("MainStatus: null payload data.");
            if ((data.Length - index) < PAYLOAD_SIZE) throw new Common.Exceptions.MsgPayloadSizeException("MainStatus: invalid payload data length.");

            // Both fields are read through the same index variable passed by ref, MinFreq first
            // and MaxFreq second.
            this.MinFreq = ExtractUInt16(data, ref index);
            this.MaxFreq = ExtractUInt16(data, ref index);
        }
    }
}
