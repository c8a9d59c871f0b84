/*
 * Decodes one filter flags record: the low five bits of the first byte become flags, and the whole
 * five-byte record must be present.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
namespace SeldeVo.BFLx2
{
    public class FilterFlags : ISetFromPayload
    {
        internal const int PAYLOAD_SIZE = 0x05;

        public bool IsValid { get; private set; }
        public bool IsVisible { get; private set; }
        public bool IsTunable { get; private set; }
        public bool IsSaw { get; private set; }
        public bool IsIfbMode { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            // For example, a 7-byte array with index 3 leaves 4 bytes, fewer than 5, so it throws
            // even though only one byte is read.
            if (data.Length - index < PAYLOAD_SIZE) throw new ArgumentOutOfRangeException("Invalid payload size for FilterFlags");

            Byte b = data[index];

            IsValid = ((b & 0x01) != 0);
            IsVisible = ((b & 0x02) != 0);
            IsTunable = ((b & 0x04) != 0);
            IsSaw = ((b & 0x08) != 0);
            IsIfbMode = ((b & 0x10) != 0);
        }
    }
}
