namespace Brarolio.Core.Communication
{
	/// <summary>
	/// Message type
	/// </summary>
	public enum MessageType
	{
		/// <summary>
		/// Unknown message type
		/// </summary>
		Unknown,
		/// <summary>
		/// Message received is a response to the message sent
		/// </summary>
		Response,
		/// <summary>
		/// Message received is an event from the communication device
		/// </summary>
		Event
	}
}
