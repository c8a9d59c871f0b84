/*
 * Bit-mask parameters for the data list. BitMaskData reads each "bit_mask" XML element into a
 * BitMask describing its width and named bits. A BitMaskParameter built from a BitMask creates one
 * BitParameter per described bit. When a payload arrives, it decodes the unsigned integer of that
 * width and sets every child bit's Value from the matching bit of the result.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Brarolio.Core.DataList
{
    /// <summary>
    /// Description of one named bit inside a mask: its bit index and whether it is read-only.
    /// </summary>
    public class BitMaskBit
    {
        public string Name;
        public int Position;
        public bool IsReadOnly;
        public BitMaskBit() { }
    }

    public class BitMask
    {
        public string Name { get; private set; }
        public int ID { get; private set; }
        public List<BitMaskBit> Bits { get; private set; }
        public DataType DataSize { get; private set; }

        public BitMask()
        {
            Bits = new List<BitMaskBit>();
        }

        /// <summary>
        /// The "id" and "name" attributes must be present; a missing one makes Attribute return
        /// null, and reading Value then throws, as does int.Parse on a non-numeric id.
        /// </summary>
        public void Load(XElement root)
        {
            ID = int.Parse(root.Attribute("id").Value);
            Name = root.Attribute("name").Value;
            string dataSize = string.Empty;
            XmlParser.GetAttribute(root, "data_size", ref dataSize);
            DataType dt;
            // With no data_size the mask defaults to 8 bits; a given size must be one of the four
            // unsigned integer types or loading throws.
            if (string.IsNullOrEmpty(dataSize))
            {
                dt = DataType.UInt8;
            }
            else
            {
                dt = Parameter.GetType(dataSize);
                switch (dt)
                {
                    case DataType.UInt8:
                    case DataType.UInt16:
                    case DataType.UInt32:
                    case DataType.UInt64:
                        break;
                    default:
                        throw new Exception(string.Format("Invalid bit mask parameter data size: {0}.", dt));
                }
            }

            DataSize = dt;
            var nodes = root.Elements("bit");
            foreach (var node in nodes)
            {
                int pos = -1;
                XmlParser.GetAttribute(node, "pos", ref pos, true );
                // Bit positions must be unique within a mask; a second bit at an existing position
                // throws before it is added.
                if (Bits.FindIndex(x => x.Position == pos) >= 0)
                    throw new Exception(string.Format("Duplicated bit position {0} in bit mask parameter.", pos));
                string accessTx = string.Empty;
                XmlParser.GetAttribute(node, "access", ref accessTx, true);
                Access access = Parameter.GetAccess(accessTx);
                string name = string.Empty;
                XmlParser.GetAttribute(node, "name", ref name, true);
                // A bit is read-only when its access value has no W flag.
                Bits.Add(new BitMaskBit() { Position = pos, Name = name, IsReadOnly = ((access & Access.W) == 0) });
            }
        }

    }

    public class BitMaskData: List<BitMask> 
    {
        public BitMaskData()
        {
        }

        /// <summary>
        /// Adds one BitMask per "bit_mask" child element in document order; an invalid element
        /// throws and stops the rest from loading.
        /// </summary>
        public void Load(XElement root)
        {
            var nodes = root.Elements("bit_mask");
            foreach (var node in nodes)
            {
                var bitMask = new BitMask();
                bitMask.Load(node);
                Add(bitMask);
            }
        }
    }

    /// <summary>
    /// One bit of a parent bit-mask parameter, raising property change when its Value changes; only
    /// the assembly can set Value.
    /// </summary>
    public class BitParameter: ModelBase
    {
        public bool Value
        {
            get
            {
                return _value;
            }
            internal set
            {
                Set(ref _value, value);
            }
        }

        public BitMaskBit BitDescriptor
        {
            get;
            private set;
        }

        public BitMaskParameter ParentParameter
        {
            get;
            private set;
        }

        public BitParameter(BitMaskParameter parameter, BitMaskBit bitDescriptor)
        {
            BitDescriptor = bitDescriptor;
            ParentParameter = parameter;
        }

        private bool _value;
    }

    public class BitMaskParameter : NumericParameter
    {
        /// <summary>
        /// Largest value of each unsigned width, passed to the base constructor as the parameter's
        /// maximum.
        /// </summary>
        static Dictionary<DataType, double> _maximum = new Dictionary<DataType, double>()
        {
            {DataType.UInt8, 255},
            {DataType.UInt16, 65535},
            {DataType.UInt32, 4294967295},
            {DataType.UInt64, 18446744073709551615},
        };

        public List<BitParameter> Bits
        {
            get;
            private set;
        }

        public BitMask BitMask;

        /// <summary>
        /// Base is set to 16, and Bits follows BitMask.Bits order, one BitParameter per descriptor.
        /// </summary>
        public BitMaskParameter(BitMask bitMask)
            : base(string.Empty, 0, GetMaximum(bitMask.DataSize), 1, 1,10)
        {
            BitMask = bitMask;
            Base = 16;
            Bits = new List<BitParameter>();
            foreach (var bit in bitMask.Bits)
            {
                Bits.Add(new BitParameter(this, bit));
            }
        }

        /// <summary>
        /// Only the four unsigned widths are in the table; any other size throws.
        /// </summary>
        private static double GetMaximum(DataType size)
        {
            if( _maximum.ContainsKey(size))
                return _maximum[size];

            throw new Exception(string.Format("Invalid bit mask data size {0}.",size));
        }

        public override void SetFromPayload(byte[] data, int index)
        {
            // The payload is decoded only when DataType is BitMask; otherwise the bits below are
            // refreshed from the current NumericValue.
            if (DataType == DataType.BitMask)
            {
                switch (BitMask.DataSize)
                {
                    case DataType.UInt8:
                        DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for int8 type.");
                        Value = data[index];
                        NumericValue = (byte)Value;
                        break;
                    case DataType.UInt16:
                        DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length for uint16 type.");
                        // BitConverter reads the bytes in the machine's byte order, so on a
                        // little-endian host bytes 0x34 0x12 give 0x1234.
                        Value = BitConverter.ToUInt16(data, index);
                        NumericValue = (UInt16)Value;
                        break;
                    case DataType.UInt32:
                        DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for uint32 type.");
                        Value = BitConverter.ToUInt32(data, index);
                        NumericValue = (UInt32)Value;
                        break;
                    case DataType.UInt64:
                        DebugAssert.Assert(data.Length - index >= 8, "Data list version: invalid response buffer length for uint32 type.");
                        Value = BitConverter.ToUInt64(data, index);
                        NumericValue = (UInt64)Value;
                        break;
                    default:
                        DebugAssert.Assert(false, "Unknown enum size.");
                        break;
                }
            }

            // Each bit takes the value's bit at its position: for NumericValue 5 (binary 101),
            // bits at positions 0 and 2 become true and position 1 becomes false.
            ulong value = (ulong)NumericValue;
            foreach (var bit in Bits)
            {
                bit.Value = ((((long)value) & (1L << bit.BitDescriptor.Position)) != 0);
            }
        }

    }
}
