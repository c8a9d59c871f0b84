using System;

namespace Brarolio.Core.Log
{
	/// <summary>
	/// Logger interface
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Checks if log level is enabled for specified domain
		/// </summary>
		/// <param name="domain">Logging level specific domain</param>
		/// <param name="level">Logging level</param>
		/// <returns>True if enabled</returns>
		bool IsLevelEnabled(string domain, Level level);

		/// <summary>
		/// Sets the log level
		/// </summary>
		/// <param name="domain">Domain to set the level to</param>
		/// <param name="level">Logging level</param>
		/// <param name="enable">True if the level is to be enabled, false if to be disabled</param>
		void EnableLogLevel(string domain, Level level, bool enable);

		/// <summary>
		/// Add domain
		/// </summary>
		/// <param name="domain">Domain name</param>
		/// <param name="levels">Enabled log levels of domain</param>
		void AddDomain(string domain, Level levels = Level.All);

		/// <summary>
		/// Opens the logger
		/// </summary>
		/// <param name="path">The path to logger files</param>
		/// <param name="name">Log file name</param>
		/// <param name="app">App name</param>
		void Open(string path, string name, string app = "");

		/// <summary>
		/// Closes the logger
		/// </summary>
		void Close();

		/// <summary>
		/// Flushes output
		/// </summary>
		void Flush();

		/// <summary>
		/// Log a message at a certain level
		/// </summary>
		void Log(string domain, Level level, string message);

		/// <summary>
		/// Logs an exception at a certain level
		/// </summary>
		void Log(string domain, Level level, Exception ex, string message = "");

		/// <summary>
		/// Logs a the message and data at a certain level
		/// </summary>
		/// <param name="level">Level</param>
		/// <param name="message">Message</param>
		/// <param name="data">Array of data</param>
		/// <param name="size">Size of the data</param>
		void Log(string domain, Level level, string message, byte[] data, int size);
	}
}
