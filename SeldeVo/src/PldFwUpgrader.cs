/*
 * Runs the shared firmware upgrade over PL messages: bootloader erase, read and write replies go
 * to the base class handlers, with erase and write always treated as successful.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo
{
    public class PldFwUpgrader : FwUpgrader
    {
        public PldFwUpgrader(Processor device)
            : base(device)
        {
            if (device == null)
                throw new Exception("Null device passed to Netv2FwUpgrader constructor");
        }

        protected override bool CheckWriteLastRecord(Msg msg)
        {
            // A write is confirmed when the payload, from byte 1 onward, repeats every byte of the
            // last record sent.
            PLMsg m = msg as PLMsg;
            for (int i = 0; i < _lastRecord.DataLen; i++)
            {
                if (m.Payload[1 + i] != _lastRecord.Data[i])
                    return false;
            }
            return true;
        }

        #region IMsgReceiver overrides
        public override void RxMsg(Msg msg)
        {
            // Nothing is handled unless an upgrade is running, and commands other than BL are
            // dropped.
            if (!Running) return;

            PLMsg m = msg as PLMsg;

            if (m.Header.Command == PLMsg.Cmd.BL)
            {
                switch (m.SubCommand)
                {
                    case PLMsg.SubCmd.BL__ERASE:
                         HandleRxErase(true);
                        break;
                    case PLMsg.SubCmd.BL__READ:
                        HandleRxRead(m);
                        break;
                    case PLMsg.SubCmd.BL__WRITE:
                        HandleRxWrite(true); // there is no ack for write operations in "out" messages
                        break;
                }
            }
        }
        #endregion
    }
}
