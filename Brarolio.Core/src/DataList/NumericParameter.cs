/*
 * Describes a numeric data-list parameter that converts between a physical value and the raw
 * number carried in a payload, where the physical value equals the raw value times Resolution. The
 * constructor derives CommunicationRange from PhysicalRange, the DataType setter derives the
 * payload byte count, SetFromPayload decodes a buffer into Value and the scaled NumericValue, and
 * GetProtocolValue and DefaultValueDataListFormat convert in the other direction. GetStringFormat
 * picks a display format from Step, Base and type. Enum and bit-mask subclasses reuse this class,
 * and some branches cast this to them.
 */
using Brarolio.Core.Data;
using Brarolio.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brarolio.Core.DataList
{
    public class NumericParameter : Parameter
    {
        /// <summary>
        /// Allowed resolutions, each mapped to its text with the decimal point written as an
        /// underscore; lookups use exact double equality, so a value produced by arithmetic can
        /// miss a key that prints the same.
        /// </summary>
        private static Dictionary<double, string> _resolutions = new Dictionary<double, string>
        {
            { 0.000001, "0_000001" },
            { 0.001, "0_001" },
            { 0.01, "0_01" },
            { 0.025, "0_025" },
            { 0.1, "0_1" },
            { 0.25, "0_25" },
            { 0.5, "0_5" },
            { 1, "1" },
            { 2, "2" },
            { 5, "5" },
            { 10, "10" },
            { 100, "100" },
            { 1000, "1000" }
        };

        /// <summary>
        /// Backing field for NumericValue, written only through the base class's Set.
        /// </summary>
        private double _numericValue;

        /// <summary>
        /// Physical range in raw protocol units: each bound divided by Resolution and rounded to a
        /// whole number, e.g. 0 to 25.5 with resolution 0.1 gives 0 to 255.
        /// </summary>
        public Range<double> CommunicationRange { get; internal set; }

        public Range<double> PhysicalRange { get; internal set; }

        /// <summary>
        /// Physical value: the decoded raw value times Resolution in this class, but unscaled in
        /// EnumParameter.
        /// </summary>
        public double NumericValue
        {
            get { return _numericValue; }
            protected set { Set(ref _numericValue, value); }
        }

        public double Resolution { get; internal set; }

        public double Step { get; internal set; }

        public int Base { get; protected set; }

        /// <summary>
        /// Setting the type also fixes _payloadDataSize, the byte width of the value in a payload;
        /// for example a Bool takes 1 byte and a Float32 takes 4.
        /// </summary>
        public override DataType DataType
        {
            get { return base.DataType; }
            internal set
            {
                base.DataType = value;
                var handledType = DataType;
                switch (handledType)
                {
                    case DataType.Bool:
                    case DataType.UInt8:
                    case DataType.Int8:
                        _payloadDataSize = 1;
                        break;
                    case DataType.UInt16:
                    case DataType.Int16:
                        _payloadDataSize = 2;
                        break;
                    case DataType.UInt32:
                    case DataType.Int32:
                    case DataType.Float32:
                        _payloadDataSize = 4;
                        break;
                    case DataType.Int64:
                    case DataType.UInt64:
                    case DataType.Float64:
                        _payloadDataSize = 8;
                        break;
                    // Enum and BitMask take their width from the subclass's own DataSize, so these
                    // casts throw unless this is that subclass, and its Enum or BitMask must
                    // already be assigned; an unmatched inner size leaves _payloadDataSize as it
                    // was.
                    case DataType.Enum:
                        switch (((EnumParameter)this).Enum.DataSize)
                        {
                            case DataType.UInt8:
                            case DataType.Int8:
                                _payloadDataSize = 1;
                                break;
                            case DataType.UInt16:
                            case DataType.Int16:
                                _payloadDataSize = 2;
                                break;
                            case DataType.UInt32:
                            case DataType.Int32:
                                _payloadDataSize = 4;
                                break;
                            case DataType.Int64:
                            case DataType.UInt64:
                                _payloadDataSize = 8;
                                break;
                        }
                        break;
                    case DataType.BitMask:
                        switch (((BitMaskParameter)this).BitMask.DataSize)
                        {
                            case DataType.UInt8:
                                _payloadDataSize = 1;
                                break;
                            case DataType.UInt16:
                                _payloadDataSize = 2;
                                break;
                            case DataType.UInt32:
                                _payloadDataSize = 4;
                                break;
                            case DataType.UInt64:
                                _payloadDataSize = 8;
                                break;
                        }
                        break;
                    // Any other type only trips the assertion and keeps the previous payload size.
                    default:
                        DebugAssert.Assert(false, "Data list type not handled to calculate protocol size.");
                        break;
                }
            }
        }

        /// <summary>
        /// Rounding uses Math.Round's default midpoint-to-even rule, so minimum -0.75 with
        /// resolution 0.5 gives -1.5 and then -2; with resolution exactly 1 the bounds are copied
        /// without rounding.
        /// </summary>
        public NumericParameter(string unit, double minimum, double maximum, double resolution,
            double step, int @base = 10)
        {
            Unit = unit;
            PhysicalRange = new Range<double>{ Minimum = minimum, Maximum = maximum };
            Resolution = resolution;
            Step = step;
            CommunicationRange = new Range<double>
            {
                Minimum = (resolution != 1) ? Math.Round(minimum/resolution, 0) : minimum,
                Maximum = (resolution != 1) ? Math.Round(maximum/resolution, 0) : maximum
            };
            Base = @base;
            // RangeDescription shows the physical bounds and unit, e.g. "[0 .. 100] V", with the
            // numbers formatted in the current culture.
            RangeDescription = string.Format("[{0} .. {1}] {2}", PhysicalRange.Minimum, PhysicalRange.Maximum, unit);
        }

        /// <summary>
        /// Lowest value each plain numeric type can hold, as a double; Bool, Enum, BitMask and any
        /// other type throw. -2^63 is exactly representable as a double.
        /// </summary>
        public static double GetMinimumTypeValue(DataType type)
        {
            switch (type)
            {
                case DataType.Int8:
                    return -128.0;
                case DataType.UInt8:
                    return 0;
                case DataType.UInt16:
                    return 0;
                case DataType.Int16:
                    return -32768.0;
                case DataType.Int32:
                    return -2147483648.0;
                case DataType.UInt32:
                    return 0;
                case DataType.Int64:
                    return  -9223372036854775808;
                case DataType.UInt64:
                    return 0;
                case DataType.Float32:
                    return float.MinValue;
                case DataType.Float64:
                    return  double.MinValue;
                default:
                    throw new Exception($"GetMinimumTypeValue for invalid data type {type}.");
            }
        }

        /// <summary>
        /// Highest value per type as a double; the two 64-bit maxima cannot be held exactly and
        /// become 2^63 and 2^64 once converted.
        /// </summary>
        public static double GetMaximumTypeValue(DataType type)
        {
            switch (type)
            {
                case DataType.Int8:
                    return 127.0;
                case DataType.UInt8:
                    return 255.0;
                case DataType.UInt16:
                    return 65535.0;
                case DataType.Int16:
                    return 32767.0;
                case DataType.Int32:
                    return  2147483647.0;
                case DataType.UInt32:
                    return 4294967295.0;
                case DataType.Int64:
                    return  9223372036854775807;
                case DataType.UInt64:
                    return 18446744073709551615;
                case DataType.Float32:
                    return float.MaxValue;
                case DataType.Float64:
                    return double.MaxValue;
                default:
                    throw new Exception($"GetMaximumTypeValue for invalid data type {type}.");
            }
        }

        /// <summary>
        /// True only for a resolution that exactly equals one of the table's keys.
        /// </summary>
        public static bool IsResolutionValid(double resolution)
        {
            return _resolutions.ContainsKey(resolution);
        }

        /// <summary>
        /// Text for the current Resolution, e.g. 0.25 gives "0_25"; a Resolution outside the table
        /// throws KeyNotFoundException, which IsResolutionValid can rule out beforehand.
        /// </summary>
        public string GetDataListResolution()
        {
            return _resolutions[Resolution];
        }

        /// <summary>
        /// Converts a physical value to raw protocol units by dividing by Resolution in decimal
        /// arithmetic and rounding half to even, e.g. 12.34 at 0.01 gives 1234, and 0.125 at 0.25
        /// gives 0.5 and then 0. The cast to decimal throws OverflowException for NaN, infinities
        /// or magnitudes beyond decimal's range.
        /// </summary>
        public decimal GetProtocolValue(double value)
        {
            decimal ret = unchecked((decimal) value);
            // A resolution of exactly 1 returns the value unrounded, so fractions survive.
            if (Resolution != 1)
            {
                ret = Math.Round(unchecked((decimal) value/(decimal) Resolution), 0);
            }
            return ret;
        }

        /// <summary>
        /// Parses the string DefaultValue and returns it in raw protocol units through
        /// GetProtocolValue; a null or empty default throws.
        /// </summary>
        public decimal DefaultValueDataListFormat
        {
            get
            {
                decimal rangeValue;
                if (DefaultValue != null)
                {
                    if (DefaultValue is string && string.IsNullOrEmpty((string)DefaultValue))
                    {
                        throw new Exception("Parameter " + DomainName + "." + GroupName + "." + Name + ": default value can't be null.");
                    }

                    try
                    {
                        // HEX or integer values
                        if (((string)DefaultValue).StartsWith("0x"))
                        {
                            var cmdValue = Int64.Parse(((string)DefaultValue).Remove(0, 2), NumberStyles.HexNumber);
                            rangeValue = GetProtocolValue(cmdValue);
                        }
                        // Float values
                        else
                        {
                            rangeValue = GetProtocolValue(Double.Parse((string)DefaultValue, CultureInfo.InvariantCulture));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A non-string DefaultValue fails the cast above and, like any parse
                        // error, is rethrown wrapped with the parameter name and the original
                        // exception as inner exception.
                        throw new Exception("Error occurred creating default value for parameter " + GroupName + "." + Name + ".", ex);
                    }
                }
                else
                {
                    throw new Exception("Parameter " + GroupName + "." + Name + ": dafault value can't be null.");
                }
                return rangeValue;
            }
        }

        /// <summary>
        /// Decodes the payload at index by DataType, storing the raw number in Value and raw times
        /// Resolution in NumericValue; e.g. UInt16 bytes 10 27 on a little-endian host give 10000,
        /// and at resolution 0.01 a NumericValue of 100. Bool, Enum and BitMask have no case here,
        /// so those types leave both values unchanged.
        /// </summary>
        public override void SetFromPayload(byte[] data, int index)
        {
            DataType handledType = DataType;
            switch (handledType)
            {
                case DataType.Int8:
                    DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for uint8 type.");
                    Value = unchecked((sbyte)data[index]);
                    NumericValue = unchecked((sbyte)Value)*Resolution;
                    break;
                case DataType.UInt8:
                    DebugAssert.Assert(data.Length - index >= 1, "Data list version: invalid response buffer length for int8 type.");
                    Value = data[index];
                    NumericValue = unchecked((byte)Value)*Resolution;
                    break;
                case DataType.UInt16:
                {
                    DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length for uint16 type.");
                    var v = BitConverter.ToUInt16(data, index);
                    Value = v;
                    NumericValue = unchecked((ushort)Value)*Resolution;
                }
                    break;
                case DataType.Int16:
                {
                    DebugAssert.Assert(data.Length - index >= 2, "Data list version: invalid response buffer length for int16 type.");
                    var v = BitConverter.ToInt16(data, index);
                    Value = v;
                    NumericValue = unchecked((short)Value)*Resolution;
                }
                    break;
                case DataType.Int32:
                {
                    DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for int32 type.");
                    var v = BitConverter.ToInt32(data, index);
                    Value = v;
                    NumericValue = unchecked((int)Value)*Resolution;
                }
                    break;
                case DataType.UInt32:
                {
                    DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for uint32 type.");
                    var v = BitConverter.ToUInt32(data, index);
                    Value = v;
                    NumericValue = unchecked((uint)Value)*Resolution;
                }
                    break;
                case DataType.Int64:
                {
                    DebugAssert.Assert(data.Length- index >= 8, "Data list version: invalid response buffer length for Int64 type.");
                    var v = BitConverter.ToInt64(data, index);
                    Value = v;
                    NumericValue = unchecked((Int64)Value)*Resolution;
                }
                    break;
                case DataType.UInt64:
                {
                    DebugAssert.Assert(data.Length - index >= 8, "Data list version: invalid response buffer length for UInt64 type.");
                    var v = BitConverter.ToUInt64(data, index);
                    Value = v;
                    NumericValue = unchecked((UInt64)Value)*Resolution;
                }
                    break;
                // Float types are scaled as well, so a Float32 of 1.5 at resolution 0.1 gives a
                // NumericValue of about 0.15.
                case DataType.Float32:
                {
                    DebugAssert.Assert(data.Length - index >= 4, "Data list version: invalid response buffer length for Float32 type.");
                    var v = BitConverter.ToSingle(data, index);
                    Value = v;
                    NumericValue = unchecked((float) Value)*Resolution;
                }
                    break;
                case DataType.Float64:
                {
                    DebugAssert.Assert(data.Length - index >= 8, "Data list version: invalid response buffer length for Float64 type.");
                    var v = BitConverter.ToDouble(data, index);
                    Value = v;
                    NumericValue = unchecked((double) Value)*Resolution;
                }
                    break;
            }
        }

        public string GetStringFormat()
        {
            string format;
            if (Step != 1)
            {
                // The decimal places come from the step: step 0.01 gives log10(100) = 2, so "F2";
                // step 0.25 gives ceil(0.6) = 1, so "F1". A step above 1 gives zero places.
                format = string.Format("F{0}", Math.Max(0, (int)Math.Ceiling(Math.Log10(1/Step)))); // Based on step calculate decimal counts
            }
            else
            {
                // With a step of exactly 1 the format comes from Base: base 10 and any base other
                // than 16 give the empty general format.
                switch (Base)
                {
                    case 10:
                        format = "";
                        break;
                    // Hex formats pad to two digits per payload byte, so an Int16 shows four
                    // digits; Float, Bool and Enum types fall through to the empty format.
                    case 16:
                        switch (DataType)
                        {
                            case DataType.UInt8:
                            case DataType.Int8:
                                format = "X2";
                                break;
                            case DataType.UInt16:
                            case DataType.Int16:
                                format = "X4";
                                break;
                            case DataType.UInt32:
                            case DataType.Int32:
                                format = "X8";
                                break;
                            case DataType.Int64:
                            case DataType.UInt64:
                                format = "X16";
                                break;
                            // A bit mask takes its width from the mask's DataSize; an unmatched
                            // size gives "X" with no padding.
                            case DataType.BitMask:
                                switch (((BitMaskParameter) this).BitMask.DataSize)
                                {
                                    case DataType.UInt8:
                                    case DataType.Int8:
                                        format = "X2";
                                        break;
                                    case DataType.UInt16:
                                    case DataType.Int16:
                                        format = "X4";
                                        break;
                                    case DataType.UInt32:
                                    case DataType.Int32:
                                        format = "X8";
                                        break;
                                    case DataType.Int64:
                                    case DataType.UInt64:
                                        format = "X16";
                                        break;
                                    default:
                                        format = "X";
                                        break;
                                }
                                break;
                            default:
                                format = "";
                                break;
                        }
                        break;
                    default:
                        format = "";
                        break;
                }

            }
            return format;
        }

        /// <summary>
        /// Resets only NumericValue to 0; Value is left untouched.
        /// </summary>
        public override void ForceDefaultValue()
        {
            NumericValue = 0;
        }
    }
}
