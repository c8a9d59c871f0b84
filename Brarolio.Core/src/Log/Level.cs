using System;

namespace Brarolio.Core.Log
{
	/// <summary>
	/// Log levels in descending order, ordered bitwise for easy filtering
	/// </summary>
	[Flags]
	public enum Level
	{
		/// <summary>
		/// None level
		/// </summary>
		None		= 0,
		/// <summary>
		/// Verbose is the noisiest level, rarely (if ever) enabled for a production app.
		/// </summary>
		Verbose     = (1 << 0),
		/// <summary>
		/// Info.
		/// </summary>
		Info        = (1 << 1),
		/// <summary>
		/// Debug is used for internal system events that are not necessarily 
		/// observable from the outside, but useful when determining how something
		/// happened.
		/// </summary>
		Debug       = (1 << 2),
		/// <summary>
		/// Warnings describe events that are unexpected from the point of view of 
		/// the code, but which the code can handled
		/// </summary>
		Warning     = (1 << 3),
		/// <summary>
		/// Errors are unexpected, and indicate that the code has been unable to 
		/// perform a task, or the user or application has requested an invalid function.
		/// </summary>
		Error       = (1 << 4),
		/// <summary>
		/// Critical are errors that are unrecoverable within the app, and which *may* 
		/// be caused by bad user input. Critical errors indicate that a retry at a higher 
		/// level may be successful. E.g. an input value causes a math overflow creating a 
		/// critical error.
		/// </summary>
		Critical    = (1 << 5),
		/// <summary>
		/// All levels enabled
		/// </summary>
		All			= (Verbose | Info | Debug | Warning | Error | Critical),
	};
}
