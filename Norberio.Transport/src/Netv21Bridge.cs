using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Virtual connection to a device behind a bridge device, on the bridge device's CommMgr: each
    /// message goes out inside a NETv21 Net/Net_Bridge command. The link, its events and the timing
    /// of its answers belong to the bridge device's own transport, so this one only sends.
    /// </summary>
    public class Netv21Bridge : TransportBase
    {
        public Netv21Bridge(ConnectionData connData, CommMgr commMgr) :
            base(connData.AppProtocol)
        {
            _commMgr = commMgr;
            TransportProtocol = connData.TransProtocol;
            RespTimeout = connData.RespTimeout;
        }

        /// <summary>
        /// Not subscribed: answers come in on the bridge device's transport, and the far device's
        /// processor unwraps them with Netv21BridgeDecoder.
        /// </summary>
        protected override bool HandleRxMsg(Msg msg)
        {
            return false;
        }

        /// <summary>
        /// The bridge device opens the link; this only reports whether it is open.
        /// </summary>
        public override bool Open()
        {
            return _commMgr.IsOpen;
        }

        /// <summary>
        /// The link stays open for the bridge device.
        /// </summary>
        public override void Close()
        {
        }

        public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            // ConnectionData holds no address of the bridge device, so the wrapper goes to the
            // broadcast address.
            NETv2Pkt pkt = NETv2Pkt.Encode(NETv21Msg.Create(NETv21Msg.Group.Net, NETv21Msg.Command.Net_Bridge, NetMsg.BROADCAST_AD, msg.Data), ProtocolType.NETv21);
            pkt.ResponseRequired = msg.ResponseRequired;
            _commMgr.SendMsg(pkt, priority);
        }
    }
}
