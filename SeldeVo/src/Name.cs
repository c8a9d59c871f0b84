/*
 * Decodes a fixed-width text field from a payload into a printable string, storing each
 * intermediate and final result through ModelBase.Set.
 */
using System;
using Norberio.Common;
using Norberio.Common.Data;
using Brarolio.Core.Data;
using Norberio.Common.Exceptions;

namespace SeldeVo
{
    public class Name : ModelBase, ISetFromPayload
    {
        private string _value;

        public string Value
        {
            get { return _value; }
            set { Set(ref _value, value); }
        }

        public Name(int size)
        {
            Size = size;
            Value = "";
        }

        public int Size { get; set; }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Name: null payload data.");
            }

            // All Size bytes must be present, even when a zero byte ends the text earlier.
            if (data.Length - index < Size)
            {
                throw new MsgPayloadSizeException("Name: invalid payload data length.");
            }

            Value = "";

            for (int i = 0; i < Size; i++)
            {
                var c = (char) data[index + i];
                if (c == 0)
                {
                    break;
                }

                // Bytes outside printable ASCII 32 to 126 become spaces. With input 'A', 'B',
                // 0x07, ' ', 0, the loop builds "AB  " and trimming yields "AB".
                if (c < 32 || c > 126)
                {
                    c = ' ';
                }

                Value += c;
            }

            Value = Value.TrimEnd(new[] {' '});
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
