using System;
using System.Text;
using Norberio.Physical;
using Norberio.Protocol;
using SeldeVo.DataList;
using Parameter = SeldeVo.DataList.Parameter;

namespace SeldeVo
{
    /// <summary>
    /// Node and data list commands of a power line device (the ones Processor and the device's
    /// data list send through AppMsgSender).
    /// </summary>
    public partial class PldOnNetV2CmdSender
    {
        public override void SendCmd_Open(string psw) => SendPl(PLMsg.Cmd.OPEN, Encoding.ASCII.GetBytes(psw ?? ""));

        public override void SendCmd_Close() => SendPl(PLMsg.Cmd.CLOSE);

        public override void SendCmd_ReadID() => SendPl(PLMsg.Cmd.ID);

        public override void SendCmd_ReadSerial(CommMgr.TxPriorityLevel priority = CommMgr.TxPriorityLevel.Medium)
        {
            _plmSender?.SendCmd_NetRaw(PlPayload(PLMsg.Cmd.SERIAL), priority);
        }

        public override void SendCmd_ReadAppVer() => SendPl(PLMsg.Cmd.APPVER);

        public override void SendCmd_DataListReadVer() => SendPl(PLMsg.Cmd.DATA_LIST, (byte)PLMsg.SubCmd.DATA_LIST__VER);

        public override void SendCmd_DataListReadData(Parameter parameter) => SendDataListData(parameter.Address, new byte[0]);

        /// <summary>
        /// The ASCII value is cut or zero-padded to the parameter size.
        /// </summary>
        public override void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            byte[] data = new byte[parameter.ProtcolDataSize];
            byte[] ascii = Encoding.ASCII.GetBytes(value);
            Array.Copy(ascii, data, Math.Min(ascii.Length, data.Length));
            SendDataListData(parameter.Address, data);
        }

        /// <summary>
        /// The value goes out in protocol units (scaled by the parameter resolution), in the
        /// parameter size, low byte first.
        /// </summary>
        public override void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            double protocolValue = ((NumericParameter)parameter).GetProtocolValue(value);
            byte[] bytes = (parameter.Type == DataType.Float32)
                ? BitConverter.GetBytes((float)protocolValue)
                : BitConverter.GetBytes((long)protocolValue);
            byte[] data = new byte[parameter.ProtcolDataSize];
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
            SendDataListData(parameter.Address, data);
        }

        private void SendDataListData(uint address, byte[] value)
        {
            byte[] data = new byte[1 + 4 + value.Length];
            int offset = 0;
            AppendUInt8(data, ref offset, (byte)PLMsg.SubCmd.DATA_LIST__DATA);
            AppendUInt32(data, ref offset, address);
            AppendBuffer(data, ref offset, value);
            SendPl(PLMsg.Cmd.DATA_LIST, data);
        }
    }
}
