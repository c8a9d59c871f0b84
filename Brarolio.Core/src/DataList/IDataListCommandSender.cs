using Brarolio.Core.Communication.Physical;

namespace Brarolio.Core.DataList
{
	/// <summary>
	/// DataList command sender interface
	/// </summary>
	public interface IDataListCommandSender : IDataListDevice
	{
		/// <summary>
		/// Communication timeout in ms
		/// </summary>
		int CommunicationTimeout { get; set; }

		/// <summary>
		/// Message sender
		/// </summary>
		IMessageSender MessageSender { get; set; }
	}
}
