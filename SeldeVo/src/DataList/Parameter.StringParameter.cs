using System;
using System.Text;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Text parameter of a fixed payload length; MaxLength leaves room for the terminator when one
    /// is required.
    /// </summary>
    /// <seealso cref="Parameter" />
    public class StringParameter : Parameter
    {
        private string _value = "";
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public int MaxLength { get; private set; }

        public StringParameter(int length, bool isNullTerminated)
        {
            ProtcolDataSize = length;
            MaxLength = isNullTerminated ? length - 1 : length;
        }

        /// <summary>
        /// Reads up to the first NUL byte, the payload length or the end of the buffer.
        /// </summary>
        public override void SetFromPayload(byte[] data, int index)
        {
            int count = Math.Min(ProtcolDataSize, data.Length - index);
            int end = Array.IndexOf(data, (byte)0, index, count);
            Value = Encoding.ASCII.GetString(data, index, (end < 0 ? count : end - index));
        }
    }
}
