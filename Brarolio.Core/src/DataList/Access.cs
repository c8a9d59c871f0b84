using System;

namespace Brarolio.Core.DataList
{
	/// <summary>
	/// Parameter access
	/// </summary>
	[Flags]
	public enum Access
	{
		/// <summary>
		/// RW equals R | W, so a HasFlag(R) test is true for both R and RW.
		/// </summary>
		R = 0x1,
		W = 0x2,
		RW = 0x3
	}
}
