/*
 * Message event arguments that also record the local time at which the arguments object was
 * constructed.
 */
using Brarolio.Core.Data;
using System;

namespace Brarolio.Core.Communication.Protocol
{
  public class TimeStampMessageEventArgs : MessageEventArgs
  {
    public DateTime TimeStamp { get; private set; }

    public TimeStampMessageEventArgs(Message message) : base(message)
    {
      TimeStamp = DateTime.Now;
    }
  }
}
