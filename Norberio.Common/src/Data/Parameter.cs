/*
 * Turns device payload bytes into typed, observable parameter objects. The static
 * Parameter.SetFromPayload reads a 4-byte address and finds the matching IParameter in a
 * dictionary. It then steps past the address and hands the same offset to that parameter's typed
 * override. Each override reads one value through a bounds-checked Extract helper, which moves the
 * shared offset forward. Assigning Value marks the parameter valid and notifies subscribers, and
 * SaveToSettings writes valid, writable values out as XML elements. A small lock-guarded queue and
 * the access, data-type and interface declarations sit alongside.
 */
namespace Norberio.Common.Data;

using global::Log.Core;
using ReactiveUI;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Norberio.Common.Extensions;


/// <summary>
/// Holds the descriptor-derived identity and access flags that every typed parameter shares, plus
/// the static decoding helpers.
/// </summary>
public abstract class Parameter : ReactiveObject
{
	public ParameterDescriptor Descriptor { get; private set; }
	public string Name => Descriptor.Name;
	public uint Address => Descriptor.Address;
	public string QualifiedName
	{
		get;
	}
	public string DeviceName { get; set; }
	public bool IsReadable
	{
		get;
	}
	public bool IsWritable
	{
		get;
	}

	/// <summary>
	/// Becomes true on the first Value assignment in Parameter&lt;T&gt;; SaveToSettings skips
	/// parameters that are still invalid.
	/// </summary>
	public bool IsValid
	{
		get;
		protected set;
	}


	protected Parameter(ParameterDescriptor descriptor)
	{
		// Descriptor must be assigned first, because every following line reads from it.
		Descriptor = descriptor ?? throw new NullReferenceException("Null ParameterDescription");
		// Group "Motor" and name "Speed" give "Motor.Speed", the name used in log and error
		// messages.
		QualifiedName = Descriptor.GroupName + "." + Descriptor.Name;
		// Access R gives readable only, W gives writable only, and RW gives both.
		IsReadable = Descriptor.Access == Access.RW || Descriptor.Access == Access.R;
		IsWritable = Descriptor.Access == Access.RW || Descriptor.Access == Access.W;
	}

	public static IParameter GetParameterFromAddress(Dictionary<uint, IParameter> parameters, uint address)
	{
		if (parameters.ContainsKey(address))
		{
			return parameters[address];
		}

		return null;
	}


	/// <summary>
	/// Example with offset 0: bytes 0..3 hold the address; offset becomes 4; a UInt16 parameter
	/// reads bytes 4..5 and leaves offset at 6, returning 2. The return value counts only the value
	/// bytes, not the 4 address bytes.
	/// </summary>
	public static int SetFromPayload(Dictionary<uint, IParameter> parameters, byte[] data, ref int offset)
	{
		uint address = BitConverter.ToUInt32(data, offset);
		IParameter parameter = GetParameterFromAddress(parameters, address);

		try
		{
			if (parameter != null)
			{
				// A known but unreadable parameter falls through to return 0, leaving offset on
				// the address.
				if (parameter.IsReadable)
				{
					offset += 4;
					return parameter.SetFromPayload(data, ref offset);
				}
			}
			else
			{
				LogWrapper.LogMessage(LogEventLevel.Warning, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS,
					"Can't find parameter for address: 0x{ad:l}.", address);
				// This exception is caught just below and rethrown unchanged, since parameter is
				// null there.
				throw new Exception($"Can't find parameters for address: 0x{address:X08}.");
			}
		}
		catch (Exception ex)
		{
			if (parameter != null)
			{
				// Wraps failures from a known parameter so the message names the parameter whose
				// decoding failed.
				throw new Exception($"{parameter.QualifiedName}: failed to get value from payload.", ex);
			}
			else
			{
				throw ex;
			}

		}

		return 0;
	}

	/// <summary>
	/// Every Extract helper follows the same contract: throw if fewer than the needed bytes remain
	/// after offset, otherwise read them, advance offset by that count and return it. When a helper
	/// throws, offset stays unchanged.
	/// </summary>
	protected static int ExtractBool(byte[] data, ref int offset, out bool value)
	{
		value = false;

		if (data.Length - offset < 1)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract bool.");
		}

		value = data[offset] != 0;
		offset += 1;

		return 1;
	}

	protected static int ExtractUint8(byte[] data, ref int offset, out byte value)
	{
		value = 0;

		if (data.Length - offset < 1)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract uint8.");
		}

		value = data[offset];
		offset += 1;

		return 1;
	}

	protected static int ExtractInt8(byte[] data, ref int offset, out sbyte value)
	{
		value = 0;

		if (data.Length - offset < 1)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract int8.");
		}

		value = (sbyte)data[offset];
		offset += 1;

		return 1;
	}

	protected static int ExtractUint16(byte[] data, ref int offset, out ushort value)
	{
		value = 0;

		if (data.Length - offset < 2)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract uint16.");
		}

		// BitConverter reads in the machine's byte order, which is little-endian on common
		// platforms, so bytes 0x34 0x12 read as 0x1234.
		value = BitConverter.ToUInt16(data, offset);
		offset += 2;

		return 2;
	}

	protected static int ExtractInt16(byte[] data, ref int offset, out short value)
	{
		value = 0;

		if (data.Length - offset < 2)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract int16.");
		}

		value = BitConverter.ToInt16(data, offset);
		offset += 2;

		return 2;
	}

	protected static int ExtractUint32(byte[] data, ref int offset, out uint value)
	{
		value = 0;

		if (data.Length - offset < 4)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract uint32.");
		}

		value = BitConverter.ToUInt32(data, offset);
		offset += 4;

		return 4;
	}

	protected static int ExtractInt32(byte[] data, ref int offset, out int value)
	{
		value = 0;

		if (data.Length - offset < 4)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract int32.");
		}

		value = BitConverter.ToInt32(data, offset);
		offset += 4;

		return 4;
	}

	protected static int ExtractUint64(byte[] data, ref int offset, out ulong value)
	{
		value = 0;

		if (data.Length - offset < 8)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract uint64.");
		}

		value = BitConverter.ToUInt64(data, offset);
		offset += 8;

		return 8;
	}

	protected static int ExtractInt64(byte[] data, ref int offset, out long value)
	{
		value = 0;

		if (data.Length - offset < 8)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract int64.");
		}

		value = BitConverter.ToInt64(data, offset);
		offset += 8;

		return 8;
	}


	protected static int ExtractFloat(byte[] data, ref int offset, out float value)
	{
		value = 0;

		if (data.Length - offset < 4)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract float.");
		}

		value = BitConverter.ToSingle(data, offset);
		offset += 4;

		return 4;
	}

	protected static int ExtractDouble(byte[] data, ref int offset, out double value)
	{
		value = 0;

		if (data.Length - offset < 8)
		{
			throw new ArgumentOutOfRangeException("data", "Not enough data to extract double.");
		}

		value = BitConverter.ToDouble(data, offset);
		offset += 8;

		return 8;
	}
}

/// <summary>
/// Adds the typed, observable Value and XML saving on top of the shared descriptor state.
/// </summary>
public abstract class Parameter<T> : Parameter, IParameter<T>
{
	private T _value;
	public T Value
	{
		get => _value;
		// IsValid is set even when the new value equals the old one, but RaiseAndSetIfChanged
		// notifies only on an actual change.
		set {
			IsValid = true;
			this.RaiseAndSetIfChanged(ref _value, value);
		}
	}

	/// <summary>
	/// WhenAnyValue emits the current Value on subscription and then each later change.
	/// </summary>
	public IObservable<T> WhenValueChanged
	{
		get { return this.WhenAnyValue(x => x.Value); }
	}
		



	protected Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{
	}


	/// <summary>
	/// The default reads nothing and returns 0; the typed subclasses override it to consume their
	/// value.
	/// </summary>
	public virtual int SetFromPayload(byte[] data, ref int offset)
	{
		return 0;
	}

	protected void LogReadParameter()
	{
		LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Devices, LogEvents.Devices.SETTINGS,
			"{Device:l}: read parameter {Name:l} = {Value}.",
			DeviceName, QualifiedName, Value);
	}


	/// <summary>
	/// Only valid, writable values are saved. An exception while building the element, such as the
	/// one XAttribute throws for a null Value, means root gets no element for this parameter.
	/// </summary>
	public void SaveToSettings(System.Xml.Linq.XElement root)
	{
		if (IsValid && IsWritable)
		{
			try
			{
				var xmlParam = new System.Xml.Linq.XElement("Parameter");

				// Address 0x1A is written as "0x0000001A".
				xmlParam.Add(new System.Xml.Linq.XAttribute(SettingsTag.ADDRESS, $"0x{Address:X8}"));
				xmlParam.Add(new System.Xml.Linq.XAttribute(SettingsTag.GROUP_NAME, Descriptor.GroupName));
				xmlParam.Add(new System.Xml.Linq.XAttribute(SettingsTag.NAME, Name));
				xmlParam.Add(new System.Xml.Linq.XAttribute(SettingsTag.VALUE, Value));

				// Enum values get a second attribute holding their number alongside the name
				// written as Value.
				if (Value is Enum valueEnum)
				{
					xmlParam.Add(new System.Xml.Linq.XAttribute(SettingsTag.NUMERIC_VALUE, valueEnum.EnumToInt()));
				}

				root.Add(xmlParam);
			}
			catch (Exception)
			{
			}
		}
	}



	private static class SettingsTag
	{
		public const string PARAMETER = "Parameter";
		public const string ADDRESS = "Address";
		public const string GROUP_NAME = "GroupName";
		public const string NAME = "Name";
		public const string VALUE = "Value";
		public const string NUMERIC_VALUE = "NumericValue";
	}
}

public class StringParameter : Parameter<string>
{
	public StringParameter(ParameterDescriptor descriptor) : base(descriptor)
	{
	}

	/// <summary>
	/// Each byte becomes one char with the same code (0 to 255), reading stops at the first NUL,
	/// and whitespace is trimmed. For example, 'A','B',' ',0,'x' gives "AB".
	/// </summary>
	public override int SetFromPayload(byte[] data, ref int offset)
	{
		string stringValue = "";
		char character;

		int dataRemaining = data.Length - offset;

		for (int i = 0; i < dataRemaining; i++)
		{
			character = (char)data[offset + i];

			if (character == '\0')
			{
				break;
			}

			stringValue += character;
		}

		Value = stringValue.Trim();
		// Offset moves to the end of the data even when a NUL ended the text early, so a string
		// consumes the rest of the payload while returning 0.
		offset += dataRemaining;

		LogReadParameter();
		return 0;
	}
}

public class BoolParameter : Parameter<bool>
{
	public BoolParameter(ParameterDescriptor descriptor) : base(descriptor)
	{
	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractBool(data, ref offset, out bool value);

		Value = value;

		LogReadParameter();
		return ret;
	}
}

public abstract class NumericParameter<T> : Parameter<T>
{
	public NumericParameter(ParameterDescriptor descriptor) : base(descriptor)
	{
	}
}

public class EnumParameter<T> : NumericParameter<T>
where T : Enum
{
    public EnumParameter(ParameterDescriptor descriptor) : base(descriptor)
    {
    }

    /// <summary>
    /// The wire width comes from Descriptor.EnumType, not from T. The raw integer is converted to
    /// T, so an enum of any underlying type can travel in a narrower field.
    /// </summary>
    public override int SetFromPayload(byte[] data, ref int offset)
    {
        int ret;

        // Example: EnumType UInt16 with bytes 0x03 0x00 reads 3, sets Value to the T member with
        // value 3, and returns 2.
        switch (Descriptor.EnumType)
        {
            case DataType.UInt8:
                ret = ExtractUint8(data, ref offset, out byte value_uint8);
                Value = (T)Enum.ToObject(typeof(T), value_uint8);
                break;

            case DataType.Int8:
                ret = ExtractInt8(data, ref offset, out sbyte value_int8);
                Value = (T)Enum.ToObject(typeof(T), value_int8);
                break;

            case DataType.UInt16:
                ret = ExtractUint16(data, ref offset, out ushort value_uint16);
                Value = (T)Enum.ToObject(typeof(T), value_uint16);
                break;

            case DataType.Int16:
                ret = ExtractInt16(data, ref offset, out short value_int16);
                Value = (T)Enum.ToObject(typeof(T), value_int16);
                break;

            case DataType.UInt32:
                ret = ExtractUint32(data, ref offset, out uint value_uint32);
                Value = (T)Enum.ToObject(typeof(T), value_uint32);
                break;

            case DataType.Int32:
                ret = ExtractInt32(data, ref offset, out int value_int32);
                Value = (T)Enum.ToObject(typeof(T), value_int32);
                break;

            // Any other width throws before Value or offset changes.
            default:
                throw new ArgumentOutOfRangeException(nameof(Descriptor.EnumType), "Invalid enum data type.");
        }

        LogReadParameter();

        return ret;
    }

}



public class UInt8Parameter : NumericParameter<byte>
{
	public UInt8Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	/// <summary>
	/// The fixed-width classes from here on all decode with the matching Extract helper, assign
	/// Value, log it and return the bytes consumed: 1, 2, 4 or 8.
	/// </summary>
	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractUint8(data, ref offset, out byte value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class Int8Parameter : NumericParameter<sbyte>
{
	public Int8Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractInt8(data, ref offset, out sbyte value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class UInt16Parameter : NumericParameter<ushort>
{
	public UInt16Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractUint16(data, ref offset, out ushort value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class Int16Parameter : NumericParameter<short>
{
	public Int16Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractInt16(data, ref offset, out short value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class UInt32Parameter : NumericParameter<uint>
{
	public UInt32Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractUint32(data, ref offset, out uint value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class Int32Parameter : NumericParameter<int>
{
	public Int32Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractInt32(data, ref offset, out int value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class UInt64Parameter : NumericParameter<ulong>
{
	public UInt64Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractUint64(data, ref offset, out ulong value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class Int64Parameter : NumericParameter<long>
{
	public Int64Parameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractInt64(data, ref offset, out long value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

public class FloatParameter : NumericParameter<float>
{
	public FloatParameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	/// <summary>
	/// The four bytes are read as an IEEE 754 single-precision float.
	/// </summary>
	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractFloat(data, ref offset, out float value);
		Value = value;

		LogReadParameter();

		return ret;
	}
}

public class DoubleParameter : NumericParameter<double>
{
	public DoubleParameter(ParameterDescriptor descriptor) : base(descriptor)
	{

	}

	public override int SetFromPayload(byte[] data, ref int offset)
	{
		int ret = ExtractDouble(data, ref offset, out double value);
		Value = value;

		LogReadParameter();
		return ret;
	}
}

/// <summary>
/// A single lock object guards every operation, so each call sees the queue in a consistent state.
/// </summary>
public class ThreadSafeQueue<T>
{
    private Queue<T> _queue;
    private object _lock = new();
    public ThreadSafeQueue()
    {
        _queue = new Queue<T>();
    }

    public void Put(T item)
    {
        lock (_lock)
        {
            _queue.Enqueue(item);
        }
    }

    /// <summary>
    /// An empty queue returns default(T), so a stored default value cannot be told apart from an
    /// empty queue.
    /// </summary>
    public T Get()
    {
        lock (_lock)
        {
            if (_queue.Count > 0)
            {
                return _queue.Dequeue();
            }
            else
            {
                return default(T);
            }
        }
    }

    public void Flush()
    {
        lock (_lock)
        {
            _queue.Clear();
        }
    }

    /// <summary>
    /// The count is a snapshot taken under the lock and can change as soon as the lock is released.
    /// </summary>
    public int Count
    {
        get 
        {
            int count;
            lock (_lock)
            {
                count = _queue.Count;
            }
            return count;
        }
    }
}

public enum Access
{
	R, W, RW
}

/// <summary>
/// The numeric codes identify value types; EnumParameter accepts only the six integer widths from
/// UInt8 to Int32 as EnumType.
/// </summary>
public enum DataType
{
	Unknown = -1,
	Bool = 0, //0x00
	Enum = 1, //0x01
	UInt8 = 2, //0x02
	Int8 = 3, //0x03
	UInt16 = 4, //0x04
	Int16 = 5, //0x05
	UInt32 = 6, //0x06
	Int32 = 7, //0x07
	Int64 = 8, //0x08
	UInt64 = 9, //0x09
	Float32 = 10, //0x0A
	Float64 = 11, //0x0B
	String = 12, //0x0C
	Binary = 13, //0x0D
	Array = 14, //0x0E
	BitMask = 15, //0x0F
}

public enum SettingsLevel
{
	Basic, Advanced
}

public interface IParameter
{
	ParameterDescriptor Descriptor { get; }
	string Name { get; }
	string QualifiedName { get; }
	string DeviceName { get; set; }
	uint Address { get; }
	bool IsReadable { get; }
	bool IsWritable { get; }
	bool IsValid { get; }

	/// <summary>
	/// Implementations read from offset, advance it past what they consumed, and return a byte
	/// count.
	/// </summary>
	int SetFromPayload(byte[] data, ref int offset);
	void SaveToSettings(System.Xml.Linq.XElement root);
}

public interface IParameterCommandSender
{
	void SendCmd_WriteParameter<T>(IParameter parameter, T value);
	void SendCmd_WriteSettingsParameter(IParameter parameter, SettingsData settingsData);
	void SendCmd_ReadParameter(IParameter parameter);
}

public interface IParameter<T> : IParameter
{
	T Value { get; set; }
}
