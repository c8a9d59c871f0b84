/*
 * Exception for a message payload of the wrong size, carrying only a message text.
 */
using System;

namespace Norberio.Common.Exceptions
{
	public class MsgPayloadSizeException : Exception
	{
		public MsgPayloadSizeException(string msg) : base(msg) { }
	}
}
