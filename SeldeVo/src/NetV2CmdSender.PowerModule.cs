namespace SeldeVo
{
    /// <summary>
    /// Power module settings: the sub-command is followed by the parameter id and, on a write,
    /// its value, as the power module's UserSettings decodes the reply.
    /// </summary>
    public partial class NetV2CmdSender
    {
        public void SendCmd_ReadPowerModuleData(int param) => SendSubCmd(Norberio.Protocol.NETv2Msg.Cmd.POWER_MODULE, Norberio.Protocol.NETv2Msg.SubCmd.POWER_MODULE_DATA, (byte)param);

        public void SendCmd_WritePowerModuleData(int param, int value) => SendSubCmd(Norberio.Protocol.NETv2Msg.Cmd.POWER_MODULE, Norberio.Protocol.NETv2Msg.SubCmd.POWER_MODULE_DATA, (byte)param, (byte)value);
    }
}
