namespace Brarolio.Core.DataList.Configuration
{
	/// <summary>
	/// Supported protocols
	/// </summary>
	public enum SupportedProtocol
	{
		/// <summary>
		/// Unknown is the default value 0.
		/// </summary>
		Unknown,
		Scp,
		Netv21
	}
}
