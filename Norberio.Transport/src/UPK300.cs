using System;
using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// UPK300 on the SiLabs USB pipe: each application message goes to the unit inside an IR
    /// packet (UPK300Pkt), and the unit hands back the device's answer the same way.
    /// </summary>
    public class UPK300 : TransportBase
    {
        public UPK300(ConnectionData connData) :
            base(connData.AppProtocol)
        {
            if (connData.LogicalPort == ConnectionData.LogicPort.UPK300)
                _commMgr = new SilabsCommMgr(connData.Silabs.DeviceIndex);
            else throw new Exception("UPK300::Constructor(): invalid communication port!");

            connData.TransProtocol = ConnectionData.TransportProtocol.UPK300;
            InitCommMgr(connData);
        }

        protected override bool HandleRxMsg(Msg msg)
        {
            bool rxEvent = false;
            lock (_lock)
            {
                int idx = 0;
                while (idx < msg.Size)
                {
                    // The payload is read in the format AppProtocol names; a discovery that falls
                    // back to NETv1 switches AppProtocol first. A chunk that holds no whole packet
                    // is dropped.
                    Msg appMsg;
                    if (AppProtocol == ConnectionData.ApplicationProtocol.NETv1)
                        appMsg = UPK300Pkt.DecodeNetv1(msg.Data, msg.Size, ref idx);
                    else
                        appMsg = UPK300Pkt.DecodeNetv2(msg.Data, msg.Size, ref idx);
                    if (appMsg != null)
                    {
                        rxEvent = true;
                        StopTimer();
                        _commMgr.ResponseReceived(appMsg);
                        RxMsgQueue[(int)MsgQueue.PriorityLevel.High].Put(appMsg);
                    }
                }
            }
            return rxEvent;
        }

        public override void Send(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            UPK300Pkt pkt = UPK300Pkt.Encode(msg);
            pkt.ResponseRequired = msg.ResponseRequired;
            _commMgr.SendMsg(pkt, priority);
        }
    }
}
