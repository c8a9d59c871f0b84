using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// What a processor sends through: each message goes to the transport (or remote sender) it
    /// was made with, at Medium priority unless another is given.
    /// </summary>
    public class Sender
    {
        private readonly ISender _sender;

        public Sender(ISender sender)
        {
            _sender = sender;
        }

        public void Send(Msg msg)
        {
            Send(msg, CommMgr.TxPriorityLevel.Medium);
        }

        public void Send(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            _sender.Send(msg, priority);
        }

        public ConnectionData.TransportProtocol TransportProtocol
        {
            get { return _sender.TransportProtocol; }
        }

        public ConnectionData.ApplicationProtocol AppProtocol
        {
            get { return _sender.AppProtocol; }
            set { _sender.AppProtocol = value; }
        }
    }
}
