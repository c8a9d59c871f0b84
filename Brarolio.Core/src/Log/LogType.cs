namespace Brarolio.Core.Log
{
	/// <summary>
	/// Type of log
	/// </summary>
	public enum LogType
	{
		/// <summary>
		/// This list differs from the flags in Level; these are plain sequential values, not bits.
		/// </summary>
		Info,
		Warning,
		Alarm,
		Error,
		Debug
	}
}
