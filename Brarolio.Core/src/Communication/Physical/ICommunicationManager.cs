using Brarolio.Core.Communication.Protocol;
using Brarolio.Core.Data;
using System;

namespace Brarolio.Core.Communication.Physical
{
	/// <summary>
	/// Defines methods and properties of communication layer.
	/// </summary>
	public interface ICommunicationManager
	{
		/// <summary>
		/// Communication layer name, i.e. serial port name, TCP server name etc. Only for display.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// True if communication is opened or false if not
		/// </summary>
		bool IsOpened { get; }

		/// <summary>
		/// The communication has been opened
		/// </summary>
		event EventHandler CommunicationOpened;

		/// <summary>
		/// The communication has been closed
		/// </summary>
		event EventHandler CommunicationClosed;

		/// <summary>
		/// Transmit error
		/// </summary>
		event EventHandler<ExceptionEventArgs> TransmitError;

		/// <summary>
		/// Fired when data has been received
		/// </summary>
		event EventHandler<TimeStampMessageEventArgs> DataReceived;

		/// <summary>
		/// Fired when message has been sent
		/// </summary>
		event EventHandler<TimeStampMessageEventArgs> MessageSent;

		/// <summary>
		/// Fired when communication timeout occured, i.e. no response to message was received.
		/// </summary>
		event EventHandler<TimeStampMessageEventArgs> CommnicationTimeout;

		/// <summary>
		/// Opens the communication layer
		/// </summary>
		bool Open();

		/// <summary>
		/// Closes the communication layer
		/// </summary>
		bool Close();

		/// <summary>
		/// Flush Tx and Rx IO buffers
		/// </summary>
		void Flush();

		/// <summary>
		/// Gets the number of pending messages in Tx priority queue
		/// </summary>
		int GetTxPendingMessages(TxPriorityLevel level);

		/// <summary>
		/// Sends a message to communication layer
		/// </summary>
		void SendMessage(Message message, TxPriorityLevel priority = TxPriorityLevel.Medium);

		/// <summary>
		/// Sends a message to communication layer without queuing
		/// </summary>
		void SendMessageNoQueue(Message message);

		/// <summary>
		/// Message response has been received
		/// </summary>
		void ResponseReceived();
	}
}
