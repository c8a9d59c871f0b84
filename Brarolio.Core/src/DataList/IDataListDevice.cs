using Brarolio.Core.Data;

namespace Brarolio.Core.DataList
{
	/// <summary>
	/// DataList interface
	/// </summary>
	public interface IDataListDevice
	{
		/// <summary>
		/// True if opening communication is required
		/// </summary>
		bool IsOpenRequired { get; }

		/// <summary>
		/// Target address
		/// </summary>
		byte Address { get; set; }

		/// <summary>
		/// Sends the open communication command
		/// </summary>
		/// <param name="password">Password</param>
		void SendCmd_Open(string password = "");

		/// <summary>
		/// Sends the close communication command
		/// </summary>
		void SendCmd_Close();

		/// <summary>
		/// Sends the ping command, i.e. just an ack response will be received
		/// </summary>
		void SendCmd_Ping(int timeout = 500, int attempts = 3);

		/// <summary>
		/// Sends the DataList version read command
		/// </summary>
		void SendCmd_DataListReadVer();

		/// <summary>
		/// Sends the read DataList parameter command
		/// </summary>
		void SendCmd_DataListReadData(Parameter parameter);

		/// <summary>
		/// Sends the write DataList parameter command with custom data
		/// </summary>
		void SendCmd_DataListWriteData(Parameter parameter, string value);

		/// <summary>
		/// Sends the write DataList parameter command with custom data
		/// </summary>
		void SendCmd_DataListWriteData(Parameter parameter, double value);

		/// <summary>
		/// Sends the write DataList parameter command with custom data
		/// </summary>
		void SendCmd_DataListWriteData(Parameter parameter, byte[] data);

		/// <summary>
		/// Sends the read DataList notification command
		/// </summary>
		void SendCmd_DataListReadNotify();

		/// <summary>
		/// Sends the notify command
		/// </summary>
		/// <param name="enabled">True if notification is enabled, false if disabled</param>
		void SendCmd_DataListWriteNotify(bool enabled);
	}
}
