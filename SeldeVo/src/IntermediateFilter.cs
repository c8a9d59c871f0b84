/*
 * Reads a one-byte filter mode, narrow or wide, from a device payload at a given index, and keeps
 * a static list pairing each mode with its display text.
 */
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class IntermediateFilter : DeviceData, ISetFromPayload
    {
        private const int PAYLOAD_SIZE = 1;

        public enum Mode
        {
            Narrow = 0x00,
            Wide = 0x01,
            /// <summary>
            /// Count sits after the last mode, so it equals the number of modes, two.
            /// </summary>
            Count,
        };

        public Mode Value { get; private set; }

        public IntermediateFilter(WDevice.Endianness endianness) : base(endianness) { }

        public static ParamEnumViewItems Items;
        static IntermediateFilter()
        {
            Items = new ParamEnumViewItems();
            Items.Add(new ParamEnumViewItem() { Text = "Narrow band", Value = (int)IntermediateFilter.Mode.Narrow });
            Items.Add(new ParamEnumViewItem() { Text = "Wide band", Value = (int)IntermediateFilter.Mode.Wide });
        }

        public void SetFromPayload(byte[] data, int index)
        {
            Value = (Mode)ExtractUInt8(data, ref index);
        }
    }
}
