namespace Brarolio.Core.Data
{
	/// <summary>
	/// Endianness
	/// </summary>
	public enum Endianness
	{
		/// <summary>
		/// Little endian, i.e. the least significant value in the sequence is stored first
		/// </summary>
		Little,
		/// <summary>
		/// Big endian, i.e. the most significant value in the sequence is stored first
		/// </summary>
		Big
	}
}
