namespace Brarolio.Core.Log
{
	/// <summary>
	/// Log does not use any time stamps by default. 
	/// When a timestamp is used and the 'Time' format is set - the log will indicate the full time of day 
	/// ('HH:mm:ss.fff') in front of each log line. The log class also measures the time from application start 
	/// or from the point of log 'Open', and can also include this in a 'TimeIncremental' format timestamp. 
	/// In this mode, the increment since the last log line is calculated, and displayed in seconds and milliseconds. 
	/// </summary>
	public enum TimeStamps
	{
		/// <summary>
		/// None is 0, so it is the default value of this enum.
		/// </summary>
		None,
		/// <summary>
		/// Time prints the time of day as HH:mm:ss.fff before each line.
		/// </summary>
		Time,
		/// <summary>
		/// Incremental shows the time since the previous log line in seconds and milliseconds.
		/// </summary>
		Incremental
	}
}
