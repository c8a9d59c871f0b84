/*
 * Builds the read and write requests for MPR50 in-ear/IFB receiver audio and panel settings and
 * hands them to SendNetV2, or to SendSubCmd when the command has a sub-command. A write uses the
 * same command and sub-command as its read and appends the value bytes after any selector such as
 * band or mode.
 */
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Audio and panel settings of the MPR50 in-ear/IFB receivers. Commands without sub-commands
    /// carry the value alone; with a sub-command, the value follows it (see NETv2Msg.SubCommand).
    /// </summary>
    public partial class NetV2CmdSender
    {
        public void SendCmd_ReadPwrLimit() => SendSubCmd(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_SELECT);

        /// <summary>
        /// Sends the sub-command, then the value byte. An int above 255 keeps only its low 8 bits.
        /// </summary>
        public void SendCmd_WritePwrLimit(int value) => SendSubCmd(NETv2Msg.Cmd.PWR_LIMIT, NETv2Msg.SubCmd.PWR_LIMIT_SELECT, (byte)value);

        public void SendCmd_ReadVolBoost() => SendNetV2(NETv2Msg.Cmd.VOL_BOOST);

        /// <summary>
        /// VOL_BOOST has no sub-command, so the single value byte is the whole payload. The read
        /// sends no payload at all.
        /// </summary>
        public void SendCmd_WriteVolBoost(int value) => SendNetV2(NETv2Msg.Cmd.VOL_BOOST, new byte[] { (byte)value });

        /// <summary>
        /// Gain of one band of a two-band equalizer: band, then the gain as 16 bits.
        /// </summary>
        public void SendCmd_ReadEq(int band) => SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BAND, (byte)band);

        public void SendCmd_WriteEq(int band, int value)
        {
            int index = 0;
            // Three bytes: the band, then the 16-bit gain. SendSubCmd puts EQ_BAND in front,
            // giving 4 bytes in total. A gain outside the short range wraps, so 40000 is sent as
            // -25536. The three-argument WriteEq in the main sender adds a param byte after the
            // band.
            byte[] data = new byte[1 + sizeof(short)];
            AppendUInt8(data, ref index, (byte)band);
            AppendInt16(data, ref index, (short)value);
            SendSubCmd(NETv2Msg.Cmd.EQ, NETv2Msg.SubCmd.EQ_BAND, data);
        }

        public void SendCmd_ReadMix() => SendNetV2(NETv2Msg.Cmd.MIX);

        /// <summary>
        /// Uses the same MIX command as SendCmd_ReadMix, with one value byte.
        /// </summary>
        public void SendCmd_WriteVolMix(int value) => SendNetV2(NETv2Msg.Cmd.MIX, new byte[] { (byte)value });

        public void SendCmd_ReadOutMode() => SendNetV2(NETv2Msg.Cmd.OUT_MODE);

        public void SendCmd_WriteOutMode(int value) => SendNetV2(NETv2Msg.Cmd.OUT_MODE, new byte[] { (byte)value });

        public void SendCmd_ReadBalance() => SendNetV2(NETv2Msg.Cmd.BALANCE);

        /// <summary>
        /// Two's complement byte: a balance of -5 is sent as 0xFB.
        /// </summary>
        public void SendCmd_WriteBalance(int value) => SendNetV2(NETv2Msg.Cmd.BALANCE, new byte[] { (byte)(sbyte)value });

        public void SendCmd_ReadOutLoad() => SendNetV2(NETv2Msg.Cmd.OUT_LOAD);

        public void SendCmd_WriteOutLoad(int value) => SendNetV2(NETv2Msg.Cmd.OUT_LOAD, new byte[] { (byte)value });

        public void SendCmd_ReadHPJack() => SendNetV2(NETv2Msg.Cmd.HEAD_JACK);

        public void SendCmd_WriteHPJack(int value) => SendNetV2(NETv2Msg.Cmd.HEAD_JACK, new byte[] { (byte)value });

        public void SendCmd_ReadIemIfbOpMode() => SendSubCmd(NETv2Msg.Cmd.IEM_IFB_PARAM, NETv2Msg.SubCmd.OP_MODE);

        public void SendCmd_WriteIemIfbOpMode(int mode) => SendSubCmd(NETv2Msg.Cmd.IEM_IFB_PARAM, NETv2Msg.SubCmd.OP_MODE, (byte)mode);

        /// <summary>
        /// The read also carries the mode byte; the write adds the value after it.
        /// </summary>
        public void SendCmd_ReadPanelCfgQuickMenu2(byte mode) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_QUICK_MENU2, mode);

        public void SendCmd_WritePanelCfgQuickMenu2(byte mode, byte value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_QUICK_MENU2, mode, value);

        public void SendCmd_ReadPanelCfgLedTop() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_TOP_LED);

        public void SendCmd_WritePanelLedTop(byte value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_TOP_LED, value);

        public void SendCmd_ReadPanelCfgVolLock() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK);

        /// <summary>
        /// Both volumes are signed bytes in dB, maximum first.
        /// </summary>
        public void SendCmd_WritePanelCfgVolLock(int maxVolume, int fixedVolume) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK, (byte)(sbyte)maxVolume, (byte)(sbyte)fixedVolume);

        public void SendCmd_ReadPanelCfgShowVol() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_SHOW_VOL);

        /// <summary>
        /// ToByte encodes show as 1 and hiding as 0.
        /// </summary>
        public void SendCmd_WritePanelCfgShowVol(bool show) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_SHOW_VOL, ToByte(show));

        public void SendCmd_ReadPanelCfgLockVolMode() => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK_MODE);

        public void SendCmd_WritePanelCfgLockVolMode(int value) => SendSubCmd(NETv2Msg.Cmd.PANEL_CFG, NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK_MODE, (byte)value);

        public void SendCmd_ReadMonoOut() => SendSubCmd(NETv2Msg.Cmd.AUDIO, NETv2Msg.SubCmd.AUDIO_MONO_OUT);

        public void SendCmd_WriteMonoOut(byte value) => SendSubCmd(NETv2Msg.Cmd.AUDIO, NETv2Msg.SubCmd.AUDIO_MONO_OUT, value);
    }
}
