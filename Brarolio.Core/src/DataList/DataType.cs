namespace Brarolio.Core.DataList
{
	/// <summary>
	/// Parameter data type
	/// </summary>
	public enum DataType
	{
		/// <summary>
		/// -1 keeps Unknown apart from Bool at 0.
		/// </summary>
		Unknown = -1,
		/// <summary>
		/// Boolean data type
		/// </summary>
		Bool = 0,
		/// <summary>
		/// New style enum - old style enum could also be 2byte UInt8 or 4byre UInt32
		/// </summary>
		Enum,
		/// <summary>
		/// 1 byte integer
		/// </summary>
		UInt8,
		/// <summary>
		/// 1 byte integer
		/// </summary>
		Int8,
		/// <summary>
		/// 2 byte integer
		/// </summary>
		UInt16,
		/// <summary>
		/// 2 byte integer
		/// </summary>
		Int16,
		/// <summary>
		/// 4 byte integer
		/// </summary>
		UInt32,
		/// <summary>
		/// 4 byte integer
		/// </summary>
		Int32,
		/// <summary>
		/// 8 byte integer
		/// </summary>
		Int64,
		/// <summary>
		/// 8 byte integer
		/// </summary>
		UInt64,
		/// <summary>
		/// 4 byte floating-point number
		/// </summary>
		Float32,
		/// <summary>
		/// 8 byte floating-point number
		/// </summary>
		Float64,
		/// <summary>
		/// ASCII string
		/// </summary>
		String,
		/// <summary>
		/// Array
		/// </summary>
		Binary,
		/// <summary>
		/// Array and BitMask follow Binary as 14 and 15; adding members before them shifts those
		/// values.
		/// </summary>
		Array,
		BitMask,
	}
}
