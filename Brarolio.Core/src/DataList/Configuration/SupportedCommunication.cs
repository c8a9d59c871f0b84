using System;

namespace Brarolio.Core.DataList.Configuration
{
	/// <summary>
	/// Defines supported communications
	/// </summary>
	[Flags]
	public enum SupportedCommunication
	{
		/// <summary>
		/// Unknown is 0, so it can't be tested with HasFlag, which is always true for it.
		/// </summary>
		Unknown = 0,
		Serial  = (1 << 0),
	}
}
