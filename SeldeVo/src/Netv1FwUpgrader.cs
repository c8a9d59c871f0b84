/*
 * Runs a firmware upgrade over the NETv1 protocol by sending incoming replies to the base
 * FwUpgrader handlers and checking the echo of the last record written.
 */
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Firmware update in NETv1 protocol (old boards like D5200 etc...)
    /// </summary>
    public class Netv1FwUpgrader : FwUpgrader
    {
        public Netv1FwUpgrader(Processor processor) : base(processor)
        {
            if (processor == null)
                throw new System.Exception("Null processor passed to Netv1FwUpgrader constructor");
        }

        protected override bool CheckWriteLastRecord(Msg msg)
        {
            // A message that is not a NETv1Msg becomes null here and throws when its payload is
            // read.
            NETv1Msg rxMsg = msg as NETv1Msg;
            for (int i = 0; i < _lastRecord.DataLen; i++)
            {
                // Payload byte 0 is skipped; the echoed record data starts at offset 1 and must
                // match byte for byte.
                if (rxMsg.Payload[1 + i] != _lastRecord.Data[i])
                    return false;
            }

            return true;
        }

        public override void RxMsg(Msg msg)
        {
            // Replies are ignored unless an upgrade is running, and commands other than ERASE,
            // READ and WRITE are dropped.
            if (Running)
            {
                var rxMsg = msg as NETv1Msg;
                switch (rxMsg.Header.Command)
                {
                    // erase
                    case NETv1Msg.Cmd.ERASE:

                        HandleRxErase(true);
                        break;

                    // read
                    case NETv1Msg.Cmd.READ:

                        HandleRxRead(rxMsg);

                        break;

                    // write
                    case NETv1Msg.Cmd.WRITE:

                        HandleRxWrite(true);

                        break;
                }
            }
        }
    }
}
