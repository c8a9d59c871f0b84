using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPR52Eng
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MPR52 engineering receiver (NETv2, big-endian): the device answers on
    /// address 0 and its two receivers on addresses 1 and 2. The device status holds the status
    /// blocks of both receivers, one after the other.
    /// </summary>
    public class TIProc : Processor
    {
        public static string[] SQUELCH_TAB = {
            "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" };

        /// <summary>
        /// Squelch level by index of SQUELCH_TAB; "OFF" is -10.
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        public ID RfBoardID { get; private set; } = new ID();
        public Receivers Receivers { get; } = new Receivers();

        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1, 2 }, null, WDevice.Endianness.Big, WDevice.Device.MPR52ENG)
        {
            for (int i = 0; i < (int)RX.RX_NUM; i++)
                Receivers.Add(new Rx(this, _ad[i + 1], (RX)i));
        }

        public override Sender Sender
        {
            set
            {
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                foreach (var rx in Receivers)
                    rx.Sender = (value == null) ? null : new NetV2CmdSender(value, rx.Address, _endianness);
            }
        }

        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            if (netMsg == null)
                return false;

            var rx = Receivers.FirstOrDefault(r => r.Address == netMsg.Header.Source);
            if (rx != null)
                return rx.HandleRxMsg(netMsg);

            if (netMsg.Header.Source != _ad[0] || netMsg.Command != NETv2Msg.Cmd.STATUS || !NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return base.HandleRxMsg(netMsg);

            try
            {
                int index = 0;
                foreach (var r in Receivers)
                    index += r.SetStatus(netMsg.Payload, index, true);
                // Scan samples carry the RSSI of both receivers and go out through the first one.
                if (Receivers[0].Status.Common.IsScanData)
                    Receivers[0].OnNewScanData(Receivers[0].Status.Common.Rssi, Receivers[1].Status.Common.Rssi, Receivers[0].Status.Scan.Freq);
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }
            catch (MsgPayloadSizeException e)
            {
                Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
            }
            return true;
        }

        protected override void ExecBrowse()
        {
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var rx in Receivers)
                        rx.BrowseIdentify();
                    break;
                default:
                    SendCmd_ReadStatus();
                    foreach (var rx in Receivers)
                        rx.Browse();
                    break;
            }
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }
    }
}
