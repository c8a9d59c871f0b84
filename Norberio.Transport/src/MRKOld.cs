using System;
using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Old MRK over Ethernet (TCP). An MRKOldMsg is already a whole frame (address, command,
    /// payload, EOT), so it goes out as it is; received bytes are cut into frames by MRKOldPkt.
    /// </summary>
    public class MRKOld : TransportBase
    {
        private MRKOldPkt _pkt;

        public MRKOld(ConnectionData connData) :
            base(ConnectionData.ApplicationProtocol.OldMRK)
        {
            if (connData.LogicalPort == ConnectionData.LogicPort.Ethernet)
                _commMgr = new EthCommMgr(connData.Eth.RemoteIP, connData.Eth.LocalIP, connData.Eth.IpPort, EthCommMgr.IpProtocol.Tcp);
            else throw new Exception("MRKOld::Constructor(): invalid communication port!");

            InitCommMgr(connData);

            _pkt = new MRKOldPkt();
        }

        protected override bool HandleRxMsg(Msg msg)
        {
            bool rxEvent = false;
            lock (_lock)
            {
                int idx = 0;
                while (idx < msg.Size)
                {
                    MRKOldMsg mrkMsg = _pkt.Decode(msg.Data, msg.Size, ref idx);
                    if (mrkMsg != null)
                    {
                        rxEvent = true;
                        // RUN_RD frames come without being asked for and answer no command.
                        if (mrkMsg.IsResponse)
                        {
                            StopTimer();
                            _commMgr.ResponseReceived(mrkMsg);
                        }
                        RxMsgQueue[(int)MsgQueue.PriorityLevel.High].Put(mrkMsg);
                    }
                }
            }
            return rxEvent;
        }

        public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            _commMgr.SendMsg(msg, priority);
        }
    }
}
