using System;
using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Device reached straight over serial, Ethernet (TCP) or SiLabs USB: every application
    /// message goes out byte-stuffed in a NETv2Pkt, in the NETv2 or NETv21 format that AppProtocol
    /// names at the time.
    /// </summary>
    public class NETv2 : TransportBase
    {
        private NETv2Pkt _pkt;

        public NETv2(ConnectionData connData, ConnectionData.ApplicationProtocol appProtocol) :
            base(appProtocol)
        {
            switch (connData.LogicalPort)
            {
                case ConnectionData.LogicPort.Serial:
                    _commMgr = new SerialCommMgr(connData.Serial.Name, connData.Serial.BaudRate);
                    break;
                case ConnectionData.LogicPort.Ethernet:
                    _commMgr = new EthCommMgr(connData.Eth.RemoteIP, connData.Eth.LocalIP, connData.Eth.IpPort, EthCommMgr.IpProtocol.Tcp);
                    break;
                case ConnectionData.LogicPort.SiUSB:
                    _commMgr = new SilabsCommMgr(connData.Silabs.DeviceIndex);
                    break;
                default:
                    throw new Exception("NETv2::Constructor(): invalid communication port!");
            }

            connData.TransProtocol = ConnectionData.TransportProtocol.NETV2;
            InitCommMgr(connData);

            _pkt = new NETv2Pkt(PktProtocol);
        }

        /// <summary>
        /// The processor may switch AppProtocol between NETv2 and NETv21 on an open link, so the
        /// packet format is read from it on every send and receive.
        /// </summary>
        private ProtocolType PktProtocol
        {
            get
            {
                return AppProtocol == ConnectionData.ApplicationProtocol.NETv21 ? ProtocolType.NETv21 : ProtocolType.NETv2;
            }
        }

        protected override bool HandleRxMsg(Msg msg)
        {
            bool rxEvent = false;
            lock (_lock)
            {
                _pkt.ProtocolType = PktProtocol;
                int idx = 0;
                while (idx < msg.Size)
                {
                    // One read may hold several packets, or only part of one; the decoder keeps a
                    // split packet until its end arrives.
                    NetMsg netMsg = _pkt.Decode(msg.Data, msg.Size, ref idx);
                    if (netMsg != null)
                    {
                        rxEvent = true;
                        if (netMsg.IsCmdAck)
                        {
                            // A late answer to an earlier command leaves the timer of the last
                            // one running.
                            if (_commMgr.LastSentMsg == null || netMsg.IsRelatedTo(_commMgr.LastSentMsg))
                                StopTimer();
                            _commMgr.ResponseReceived(netMsg);
                        }
                        // Events the device sends on its own go to the Medium queue, which the
                        // connection manager may flush; answers go to High.
                        RxMsgQueue[(int)(netMsg.IsEvent ? MsgQueue.PriorityLevel.Medium : MsgQueue.PriorityLevel.High)].Put(netMsg);
                    }
                }
            }
            return rxEvent;
        }

        protected override string CommandHashOf(Msg msg)
        {
            // A decoder of its own, as NETv2Msg.IsRelatedTo does, so the receive state is kept.
            int idx = 0;
            return new NETv2Pkt(PktProtocol).Decode(msg.Data, msg.Size, ref idx)?.CommandHash;
        }

        public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            NETv2Pkt pkt = NETv2Pkt.Encode(msg.Data, PktProtocol);
            pkt.ResponseRequired = msg.ResponseRequired;
            _commMgr.SendMsg(pkt, priority);
        }
    }
}
