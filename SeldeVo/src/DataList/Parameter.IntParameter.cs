/*
 * Decodes an integer data list parameter from a payload. SetFromPayload picks the width and
 * signedness from Type, reads the raw number at the given index and scales it by Resolution into
 * Value. Value's setter raises a property change so bound views update. The Resolution of 1.0 set
 * in the constructor passes raw values through until the data list sets another.
 */
using System;
using Norberio.Common;

namespace SeldeVo.DataList
{
    /// <summary>
    /// Integer parameter of 8 to 64 bits; Value is the payload value times Resolution.
    /// EnumId names the enum that gives its value names, -1 for none.
    /// </summary>
    /// <seealso cref="NumericParameter" />
    public class IntParameter : NumericParameter
    {
        private double _value;
        public double Value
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

        public int EnumId { get; internal set; } = -1;

        public IntParameter()
        {
            Resolution = 1.0;
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data.Length - index >= ProtcolDataSize, "Data list ver: invalid response buffer length for integer type.");
            double raw;
            switch (Type)
            {
                case DataType.Int8: raw = (sbyte)data[index]; break;
                case DataType.UInt8: raw = data[index]; break;
                // BitConverter reads in the machine's byte order, which is little-endian on the
                // usual platforms.
                case DataType.Int16: raw = BitConverter.ToInt16(data, index); break;
                case DataType.UInt16: raw = BitConverter.ToUInt16(data, index); break;
                case DataType.Int32: raw = BitConverter.ToInt32(data, index); break;
                case DataType.UInt32: raw = BitConverter.ToUInt32(data, index); break;
                case DataType.Int64: raw = BitConverter.ToInt64(data, index); break;
                case DataType.UInt64: raw = BitConverter.ToUInt64(data, index); break;
                default: throw new InvalidOperationException(string.Format("Data list type {0} is no integer type.", Type));
            }
            // Example: Int16 raw 255 with Resolution 0.1 gives Value 25.5; the test only skips a
            // multiplication that would give the same result.
            Value = (Resolution != 1.0) ? raw * Resolution : raw;
        }
    }
}
