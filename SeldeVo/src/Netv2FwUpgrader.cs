/*
 * Runs the NETv2 form of the shared firmware upgrade: bootloader replies are routed to the base
 * class's erase, read and write handlers, and a written record is confirmed by comparing the data
 * the device echoes back.
 */
using System;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo
{
    public class Netv2FwUpgrader : FwUpgrader
    {
        public Netv2FwUpgrader(Processor device)
            : base(device)
        {
            if (device == null)
                throw new Exception("Null device passed to Netv2FwUpgrader constructor");
        }

        protected override bool CheckWriteLastRecord(Msg msg)
        {
            // Write replies hold the echoed record data from payload byte 1 onward; every byte up
            // to the last record's length must match.
            NETv2Msg m = msg as NETv2Msg;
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
            // Replies that arrive while no upgrade is running are dropped, and other commands and
            // subcommands are ignored.
            if (!Running) return;

            NETv2Msg m = msg as NETv2Msg;

            if (m.Command == NETv2Msg.Cmd.BOOTLOADER)
            {
                switch (m.SubCommand)
                {
                    case NETv2Msg.SubCmd.BL_ERASE:
                        HandleRxErase(m.ResponseCode == NETv2Msg.RespCode.OK);
                        break;
                    case NETv2Msg.SubCmd.BL_READ:
                        HandleRxRead(m);
                        break;
                    case NETv2Msg.SubCmd.BL_WRITE:
                        HandleRxWrite(m.ResponseCode == NETv2Msg.RespCode.OK);
                        break;
                }
            }
        }
        #endregion
    }
}
