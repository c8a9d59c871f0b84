using System;
using Norberio.Protocol;

namespace SeldeVo
{
    /// <summary>
    /// Optical connector descriptions (OPT_CON): the sub-command is followed by the connector
    /// index; a user description adds its name and its attenuation in tenths of a dB, a selection
    /// whether the user description is used, as OpticalConnDescr decodes the replies.
    /// </summary>
    public partial class NetV2CmdSender
    {
        public void SendCmd_ReadOptConnectorFactory(int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_READ_FACTORY, (byte)index);

        public void SendCmd_ReadOptConnectorUser(int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_USER, (byte)index);

        public void SendCmd_WriteOptConnectorUser(int index, string name, int size, float attenuation)
        {
            int offset = 0;
            byte[] data = new byte[1 + size + sizeof(short)];
            AppendUInt8(data, ref offset, (byte)index);
            AppendString(data, ref offset, name, size);
            offset = 1 + size;
            AppendInt16(data, ref offset, (short)Math.Round(attenuation * 10));
            SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_USER, data);
        }

        public void SendCmd_ReadOptConnectorIndex(int index) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_SEL, (byte)index);

        public void SendCmd_WriteOptConnectorIndex(int index, bool user) => SendSubCmd(NETv2Msg.Cmd.OPT_CON, NETv2Msg.SubCmd.OPT_CON_SEL, (byte)index, ToByte(user));
    }
}
