using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// NETv2 commands of the MAT2xx antennas: ANTENNA, then the sub-command, the antenna index
    /// (0-based) and the values.
    /// </summary>
    public class CmdSender : NetV2CmdSender
    {
        public CmdSender(Sender sender, byte ad, WDevice.Endianness endianness)
            : base(sender, ad, endianness)
        {
        }

        public void SendCmd_ReadMatrix() => SendSubCmd(NETv2Msg.Cmd.ANTENNA, NETv2Msg.SubCmd.ANTENNA_MATRIX);

        /// <summary>
        /// A read sends no value: the unit answers with the index and its values.
        /// </summary>
        public void SendCmd_Antenna(NETv2Msg.SubCmd subCmd, int index, params byte[] values)
        {
            byte[] data = new byte[1 + values.Length];
            data[0] = (byte)index;
            values.CopyTo(data, 1);
            SendSubCmd(NETv2Msg.Cmd.ANTENNA, subCmd, data);
        }

        public void SendCmd_WriteAntennaName(int index, string name, int size)
        {
            int offset = 0;
            byte[] payload = new byte[2 + size];
            AppendUInt8(payload, ref offset, (byte)NETv2Msg.SubCmd.ANTENNA_NAME);
            AppendUInt8(payload, ref offset, (byte)index);
            AppendString(payload, ref offset, name, size);
            SendNetV2(NETv2Msg.Cmd.ANTENNA, payload);
        }
    }
}
