using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Commands for a power line device reached through its master: each PL message (channel,
    /// device index, command, status 0, data) travels as raw net bytes of the master's sender.
    /// </summary>
    public partial class PldOnNetV2CmdSender : AppMsgSender
    {
        private readonly IPlmCmdSender _plmSender;
        private readonly byte _channel;
        private readonly byte _index;

        /// <summary>
        /// PL headers are built in host (little endian) order.
        /// </summary>
        public PldOnNetV2CmdSender(IPlmCmdSender plmSender, byte channel, byte index)
            : base(null, WDevice.Endianness.Little)
        {
            _plmSender = plmSender;
            _channel = channel;
            _index = index;
        }

        private byte[] PlPayload(PLMsg.Cmd cmd, params byte[] data)
        {
            int offset = 0;
            byte[] payload = new byte[4 + data.Length];
            AppendUInt8(payload, ref offset, _channel);
            AppendUInt8(payload, ref offset, _index);
            AppendUInt8(payload, ref offset, (byte)cmd);
            AppendUInt8(payload, ref offset, 0);
            AppendBuffer(payload, ref offset, data);
            return payload;
        }

        private void SendPl(PLMsg.Cmd cmd, params byte[] data)
        {
            _plmSender?.SendCmd_NetRaw(PlPayload(cmd, data));
        }

        public void SendCmd_ReadWho() => SendPl(PLMsg.Cmd.WHO);

        public void SendCmd_ReadBlVer() => SendPl(PLMsg.Cmd.BOOTVER);

        public void SendCmd_ReadStatus() => SendPl(PLMsg.Cmd.STATUS);

        public void SendCmd_ReadStatus(CommMgr.TxPriorityLevel priority)
        {
            _plmSender?.SendCmd_NetRaw(PlPayload(PLMsg.Cmd.STATUS), priority);
        }

        public void SendCmd_ReadEvents() => SendPl(PLMsg.Cmd.EVENTS);

        public void SendCmd_ReadErrors() => SendPl(PLMsg.Cmd.ERRORS);

        public void SendCmd_SaveParam() => SendPl(PLMsg.Cmd.SAVE);

        /// <summary>
        /// Blinks for sec seconds; 0 stops blinking.
        /// </summary>
        public void SendCmd_Blink(int sec) => SendPl(PLMsg.Cmd.BLINK, (byte)sec);

        public void SendCmd_Reset(bool launch_bl) => SendPl(PLMsg.Cmd.BL, (byte)PLMsg.SubCmd.BL__RESET, (byte)(launch_bl ? 1 : 0));
    }
}
