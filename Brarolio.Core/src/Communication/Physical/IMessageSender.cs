using Brarolio.Core.Communication.Protocol;

namespace Brarolio.Core.Communication.Physical
{
	/// <summary>
	/// Message sender
	/// </summary>
	public interface IMessageSender
	{
		/// <summary>
		/// Sends a message with the given priority to the communication layer for transmition
		/// </summary>
		/// <param name="message">Message to be sent</param>
		/// <param name="level">Tx priority level</param>
		void SendMessage(Message message, TxPriorityLevel level = TxPriorityLevel.Medium);

		/// <summary>
		/// Sends a message with the highest priority to the communication layer for transmition. Transmition queue will be 
		/// skipped and a message will be sent as soon as possible.
		/// </summary>
		/// <param name="message">Message to be sent</param>
		void SendMessageNoQueue(Message message);
	}
}
