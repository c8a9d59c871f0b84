/*
 * Wraps one Message as event data; the constructor stores it, and outside code can only read it.
 */
using System;

namespace Brarolio.Core.Communication.Protocol
{
    public class MessageEventArgs : EventArgs
    {
        public Message Message { get; private set; }

        public MessageEventArgs(Message message)
        {
            Message = message;
        }
    }
}
