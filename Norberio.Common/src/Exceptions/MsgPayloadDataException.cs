/*
 * Exception for bad message payload data, carrying only a message text.
 */
using System;

namespace Norberio.Common.Exceptions
{
	public class MsgPayloadDataException : Exception
	{
		public MsgPayloadDataException(string msg) : base(msg) { }
	}
}
