/*
 * Numeric parameter whose values come from an Enum: the range is taken from the enum's keys with
 * resolution and step of 1, and payload decoding follows the enum's own DataSize rather than a
 * plain numeric type. Unlike the base decoder, the raw value is stored in NumericValue without
 * scaling by Resolution.
 */
using Brarolio.Core.Diagnostic;
using System;
using System.Linq;

namespace Brarolio.Core.DataList
{
    public class EnumParameter : NumericParameter
    {
        public Enum Enum { get; private set; }

        /// <summary>
        /// The base constructor runs first with an empty unit and the first and last keys of
        /// Enum.Values, in the order Values yields them, as physical minimum and maximum;
        /// resolution 1 makes CommunicationRange equal to that range.
        /// </summary>
        public EnumParameter(Enum @enum) : base(string.Empty, @enum.Values.Keys.First(), @enum.Values.Keys.Last(), 1, 1)
        {
            // Enum must be set before DataType, because the DataType setter casts this to
            // EnumParameter and reads Enum.DataSize to size the payload; swapping these two lines
            // would dereference a null Enum.
            Enum = @enum;
            DataType = DataType.Enum;
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            // Decodes only while DataType is still Enum; otherwise the buffer is ignored and Value
            // and NumericValue keep their previous values.
            if (DataType == DataType.Enum)
            {
                // Each case asserts that enough bytes remain from index, reads the integer in the
                // machine byte order BitConverter uses, and stores it unscaled in both Value and
                // NumericValue; for example a UInt16 size over bytes 03 00 on a little-endian host
                // gives 3.
                switch (Enum.DataSize)
                {
                    case DataType.Int8:
                        DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for uint8 type.");
                        Value = unchecked((sbyte)data[index]);
                        NumericValue = unchecked((sbyte)Value);
                        break;
                    case DataType.UInt8:
                        DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for int8 type.");
                        Value = data[index];
                        NumericValue = unchecked((byte)Value);
                        break;
                    case DataType.UInt16:
                        {
                            DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length for uint16 type.");
                            var v = BitConverter.ToUInt16(data, index);
                            Value = v;
                            NumericValue = unchecked((ushort)Value);
                        }
                        break;
                    case DataType.Int16:
                        {
                            DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length for int16 type.");
                            var v = BitConverter.ToInt16(data, index);
                            Value = v;
                            NumericValue = unchecked((short)Value);
                        }
                        break;
                    case DataType.Int32:
                        {
                            DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for int32 type.");
                            var v = BitConverter.ToInt32(data, index);
                            Value = v;
                            NumericValue = unchecked((int)Value);
                        }
                        break;
                    case DataType.UInt32:
                        {
                            DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for uint32 type.");
                            var v = BitConverter.ToUInt32(data, index);
                            Value = v;
                            NumericValue = unchecked((uint)Value);
                        }
                        break;
                    case DataType.Int64:
                        {
                            DebugAssert.Assert(data.Length - index >= 8, "Data list version: invalid response buffer length for int32 type.");
                            var v = BitConverter.ToInt64(data, index);
                            Value = v;
                            NumericValue = unchecked((long)Value);
                        }
                        break;
                    case DataType.UInt64:
                        {
                            DebugAssert.Assert(data.Length - index >= 8, "Data list version: invalid response buffer length for uint32 type.");
                            var v = BitConverter.ToUInt64(data, index);
                            Value = v;
                            NumericValue = unchecked((ulong)Value);
                        }
                        break;
                    default:
                        // A size outside the eight integer types only trips the assertion and
                        // leaves both values unchanged.
                        DebugAssert.Assert(false, "Unknown enum size.");
                        break;
                }
            }
        }
    }
}
