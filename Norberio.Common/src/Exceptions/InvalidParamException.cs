/*
 * Exception for an invalid parameter, carrying only a message text.
 */
using System;

namespace Norberio.Common.Exceptions
{
	public class InvalidParamException : Exception
	{
		public InvalidParamException(string msg) : base(msg) { }
	}
}
