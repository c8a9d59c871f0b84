using Brarolio.Core.Communication.Protocol;
using System;

namespace Brarolio.Core.DataList
{
	/// <summary>
	/// DataList response interface
	/// </summary>
	public interface IDataListResponseHandler
	{
		/// <summary>
		/// Communication has been successfully opened
		/// </summary>
		event EventHandler CommunicationOpened;

		/// <summary>
		/// Communication has been successfully closed
		/// </summary>
		event EventHandler CommunicationClosed;

		/// <summary>
		/// Device log received event
		/// </summary>
		event EventHandler<DeviceLogEventArgs> DeviceLogReceived;

		/// <summary>
		/// Datalist holding all data
		/// </summary>
		DataList DataList { get; set; }

		/// <summary>
		/// Response has been received. Function for processing the response.
		/// </summary>
		void ResponseReceived(Message message);
	}
}
