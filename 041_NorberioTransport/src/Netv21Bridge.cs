using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Virtual connection to a device behind a bridge device, on the bridge device's CommMgr:
    /// each message goes out inside a NETv21 Net/Net_Bridge command, and bridged answers are
    /// unwrapped by Netv21BridgeDecoder. The link and its answer timing belong to the bridge
    /// device's own transport.
    /// </summary>
    public class Netv21Bridge : TransportBase
    {
        private NETv2Pkt _netv21;
        private Netv21BridgeDecoder _decoder;

        public Netv21Bridge(ConnectionData connData, CommMgr commMgr) :
            base(connData.AppProtocol)
        {
            _commMgr = commMgr;
            InitCommMgr(connData);

            _netv21 = new NETv2Pkt(ProtocolType.NETv21);
            _decoder = new Netv21BridgeDecoder();
        }

        /// <summary>
        /// The bridge device's transport sees every packet on the shared CommMgr and already
        /// resends and times out the bridged ones.
        /// </summary>
        protected override bool TimesResponses
        {
            get { return false; }
        }

        protected override bool HandleRxMsg(Msg msg)
        {
            bool rxEvent = false;
            lock (_lock)
            {
                int idx = 0;
                while (idx < msg.Size)
                {
                    Msg bridged = _decoder.Extract(_netv21.Decode(msg.Data, msg.Size, ref idx) as NETv21Msg);
                    if (bridged != null)
                    {
                        rxEvent = true;
                        // A virtual connection may be made without receive queues.
                        RxMsgQueue?[(int)MsgQueue.PriorityLevel.High].Put(bridged);
                    }
                }
            }
            return rxEvent;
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
