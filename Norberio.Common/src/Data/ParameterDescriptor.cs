/*
 * Describes device parameters as metadata objects and works out how many payload bytes each value
 * takes. The abstract base stores the name, group, access, address and text fields. Each subclass
 * constructor checks its own default or limits, then sets PayloadSize from the string length or
 * the data type. ParameterRange carries numeric limits, and SettingsData pairs a text value with a
 * number.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Norberio.Common.Data
{
	/// <summary>
	/// No check is made here; NumericParameterDescriptor verifies min against max before it builds
	/// one.
	/// </summary>
	public class ParameterRange<T> where T : struct
	{
		public T Minimum { get; private set; }
		public T Maximum { get; private set; }
		public T Step { get; private set; }
		public ParameterRange(T minimum, T maximum, T step)
		{
			Minimum = minimum;
			Maximum = maximum;
			Step = step;
		}
	}

	public class SettingsData
	{
		public string Value { get; private set; }
		public int NumericEnum { get; private set; }
		/// <summary>
		/// NumericEnum is -1 when the caller passes no number.
		/// </summary>
		public SettingsData(string value, int numericEnum = -1)
		{
			Value = value;
			NumericEnum = numericEnum;
		}
	}

	public abstract class ParameterDescriptor
	{
		public DataType Type { get; private set; }
		/// <summary>
		/// Stays Unknown for every descriptor except the enum one, which sets the integer type its
		/// values are stored in.
		/// </summary>
		public DataType EnumType { get; protected set; } = DataType.Unknown;
		public string Name { get; private set; }
		public string GroupName { get; private set; }
		public Access Access { get; private set; }
		public string Unit { get; private set; }
		public string Description { get; private set; }
		public string Label { get; private set; }
		public uint Address { get; private set; }
		public int PayloadSize { get; protected set; }

		/// <summary>
		/// Name and groupName are required and throw when null; a null unit, description or label
		/// becomes an empty string.
		/// </summary>
		public ParameterDescriptor(string name, string groupName, Access access, DataType type, uint address, string unit, string description = "", string label = "")
		{
			Type = type;
			Name = name ?? throw new ArgumentNullException("name");
			GroupName = groupName ?? throw new ArgumentNullException("groupName");
			Access = access;
			Address = address;
			Unit = unit ?? "";
			Description = description ?? "";
			Label = label ?? "";
		}
	}

	public class StringParameterDescriptor : ParameterDescriptor
	{
		public string Default { get; private set; }
		public int MaxLength { get; private set; }
		public int EffectiveMaxLength { get; private set; }
		public bool IsNullTerminated { get; private set; }
		public StringParameterDescriptor(string name, string groupName, Access access, uint address, string default_, int maxLength, bool isNullTerminated, string unit = "", string description = "", string label = "")
			: base(name, groupName, access, DataType.String, address, unit, description, label)
		{
			Default = default_ ?? "";
			if(maxLength<=0) throw new ArgumentOutOfRangeException("maxLength", "Max length must be positive.");
			MaxLength = maxLength;
			IsNullTerminated = isNullTerminated;
			// The terminator needs one more byte, so maxLength 16 with termination gives a payload
			// of 17 bytes, and 16 without it.
			EffectiveMaxLength = IsNullTerminated ? maxLength + 1 : maxLength;
			PayloadSize = EffectiveMaxLength;
		}
	}

	public class NumericParameterDescriptor<T> : ParameterDescriptor where T : struct, IComparable, IFormattable, IConvertible
	{
		public ParameterRange<double> Range { get; private set; }
		public double Default { get; private set; }
		public decimal Resolution { get; private set; }
		public int DecimalDigits { get; private set; }

		public NumericParameterDescriptor(string name, DataType type, string groupName, Access access, uint address, double default_, double min, double max, double step, decimal resolution, string unit = "", string description = "", string label = "")
			: base(name, groupName, access, type, address, unit, description, label)
		{
			// Both checks are inclusive: min 0, max 10 and default 10 pass, while default 10.5
			// throws.
			if(min.CompareTo(max) > 0)
				throw new ArgumentOutOfRangeException("min", "Min must be less or equal than max.");

			if ((default_.CompareTo(min) < 0) || (default_.CompareTo(max) > 0))
				throw new ArgumentOutOfRangeException("default", "Default must be between min and max.");

			Default = default_;
			Range = new ParameterRange<double>(min, max, step);
			Resolution = resolution;
			// Resolution 0.01 gives two digits, and resolution 1 gives none.
			DecimalDigits = CountDecimalDigits(resolution);

			// Type was set by the base constructor from the type argument, so a non-numeric type
			// such as String or Bool reaches the default branch and throws.
			switch (Type)
			{
				case DataType.UInt8:
				case DataType.Int8:
					PayloadSize = 1;
					break;
				case DataType.UInt16:
				case DataType.Int16:
					PayloadSize = 2;
					break;
				case DataType.UInt32:
				case DataType.Int32:
				case DataType.Float32:
					PayloadSize = 4;
					break;
				case DataType.Int64:
				case DataType.UInt64:
				case DataType.Float64:
					PayloadSize = 8;
					break;
				default:
					throw new ArgumentOutOfRangeException("type", "Invalid numeric type.");
			}
		}

		/// <summary>
		/// Formats the decimal in the invariant culture, skips up to and past the '.', and counts
		/// what is left. For example, 0.25 gives "0.25" and 2, 5 has no point and gives 0, and 0.10
		/// keeps its trailing zero and also gives 2.
		/// </summary>
		private static int CountDecimalDigits(decimal n)
		{
			return n.ToString(CultureInfo.InvariantCulture)
				.SkipWhile(c => c != '.')
				.Skip(1)
				.Count();
		}
	}

	public class BooleanParameterDescriptor : ParameterDescriptor
	{
		public bool Default { get; private set; }
		public BooleanParameterDescriptor(string name, string groupName, Access access, uint address, bool default_, string unit = "", string description = "", string label = "")
			: base(name, groupName, access, DataType.Bool, address, unit, description, label)
		{
			Default = default_;
			PayloadSize = 1;
		}
	}

	public class EnumParameterDescriptor<TEnum> : ParameterDescriptor where TEnum : Enum
	{
		public TEnum Enum { get; private set; }
		public TEnum Default { get; private set; }
		public EnumParameterDescriptor(string name, string groupName, Access access, uint address, TEnum default_, DataType enumType, string unit = "", string description = "", string label = "")
			: base(name, groupName, access, DataType.Enum, address, unit, description, label)
		{
			Default = default_;
			EnumType = enumType;
			// Only integer widths up to 32 bits are accepted for enum values; unlike the numeric
			// descriptor, 64-bit and floating types throw.
			switch(EnumType)
			{
				case DataType.UInt8:
				case DataType.Int8:
					PayloadSize = 1;
					break;
				case DataType.UInt16:
				case DataType.Int16:
					PayloadSize = 2;
					break;
				case DataType.UInt32:
				case DataType.Int32:
					PayloadSize = 4;
					break;
				default:
					throw new ArgumentOutOfRangeException("EnumType", "Invalid enum data type.");
			}
		}
	}
}
