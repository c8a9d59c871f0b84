using Brarolio.Core.Communication.Protocol;

namespace Brarolio.Core.Communication.Framing
{
	/// <summary>
	/// Message framing interface
	/// </summary>
	public interface IFramer
	{
		/// <summary>
		/// Encodes the raw data 
		/// </summary>
		/// <param name="message">Message to be encoded</param>
		/// <returns>Encoded message</returns>
		Message Encode(Message message);

		/// <summary>
		/// Decodes the raw data based on specifications of the protocol
		/// </summary>
		/// <param name="data">Raw stream data</param>
		/// <param name="size">Size of message</param>
		/// <param name="start">First index from where to start decoding</param>
		/// <returns>Decoded message or null</returns>
		Message Decode(byte[] data, int size, ref int start);
	}
}
