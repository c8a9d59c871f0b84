/*
 * Declares the transport contract. ISender covers sending and protocol selection. ITransport adds
 * open, close and flush, a communication log, timeout and retry settings, message queues, and
 * events for sent, received and timed-out messages and for open and close.
 */
using System;
using System.ComponentModel;
using System.Threading;

using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
	public interface ISender
	{
		void Send(Msg msg, CommMgr.TxPriorityLevel priority);

		ConnectionData.TransportProtocol TransportProtocol { get; }

		ConnectionData.ApplicationProtocol AppProtocol { get; set; }

	}

	public interface ITransport : ISender, INotifyPropertyChanged
	{
		event Msg.EventHandler TxMsg;
		event Msg.EventHandler RxMsg;
		event Msg.EventHandler Timeout;
		event EventHandler Opened;
		event EventHandler Closed;

		bool Open();
		void Close();
		void Flush();

		void OpenCommunicationLog(string path);
		void CloseCommunicationLog();

		void SetEventTimeout(string eventHash, int timeout);
		void RestoreDefaultTimeout(int timeout);

		/// <summary>
		/// Receivers are handed an array of queues; UPKmini puts every decoded application message
		/// into the first one.
		/// </summary>
		MsgQueue[] RxMsgQueue { get; set; }

		MsgQueue TxMsgQueue { set; }

		int RespTimeout { get; set; }

		int MaxTries { get; set; }

		int TimeoutCount { get; }

	}
}
