using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.DataList;
using static Norberio.Physical.CommMgr;
using Parameter = SeldeVo.DataList.Parameter;

namespace SeldeVo.MCR54
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MCR54: the device answers on address 0 and each of its four receivers
    /// on its own address (1 to 4). Device and receiver settings are data list parameters, described
    /// by the embedded data list; receiver settings are the indexed parameters of domain 0.
    /// </summary>
    public class Proc : Processor
    {
        private const string DATA_LIST_RESOURCE = "SeldeVo.MCR54.DL.dl_mcr54.xml";

        /// <summary>
        /// RF squelch threshold in dBuV by squelch level 0 to 14; level 0 is off.
        /// </summary>
        internal static readonly int[] SQUELCH_DBUV_TAB = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        /// <summary>
        /// Noise squelch in dB by level 0 to 4; level 0 is off.
        /// </summary>
        internal static readonly int[] NOISE_SQUELCH_DB_TAB = { 0, 6, 12, 18, 24 };

        public DataList.DataList DataList { get; private set; }
        public Parameters Parameters { get; private set; } = new Parameters();
        public List<Receiver> Receivers { get; } = new List<Receiver>();

        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0, 1, 2, 3, 4 }, null, WDevice.Endianness.Little, WDevice.Device.MCR54)
        {
            DataList = new DataList.DataList(WDevice.Device.MCR54);
            try
            {
                var dl = GetType().Assembly.GetManifestResourceStream(DATA_LIST_RESOURCE);
                if (dl != null)
                    DataList.LoadFromXml(dl, null);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, "");
            }
            Domain main;
            DataList.Domains.TryGetValue(0, out main);
            if (main != null)
                Parameters = main.Parameters;

            for (int i = 0; i < (int)Rx.RX_NUM; i++)
            {
                var rx = new Receiver(this, (Rx)i, _ad[i + 1], _endianness);
                Parameters rxParameters;
                // A receiver's parameters are there only when the data list was loaded.
                if (main != null && main.ChParameters.TryGetValue(i, out rxParameters))
                    rx.SetParameters(rxParameters);
                Receivers.Add(rx);
            }
        }

        public override Sender Sender
        {
            set
            {
                _sender = (value == null) ? null : new NetV21CmdSender(value, _ad[0], _endianness);
                DataList.Sender = _sender;
                foreach (var rx in Receivers)
                    rx.Sender = (value == null) ? null : new NetV21CmdSender(value, rx.Address, _endianness);
            }
        }

        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        /// <summary>
        /// Receiver replies go to their receiver. Device replies: the extended status holds the
        /// status blocks of all receivers one after the other, data list replies update the
        /// parameter they address; the rest goes to the base processor.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv21Msg;
            if (netMsg == null || !NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return false;

            var rx = Receivers.FirstOrDefault(r => r.Address == netMsg.Header.Source);
            if (rx != null)
            {
                if (netMsg.Header.Group == (byte)NETv21Msg.Group.DataList)
                    return DecodeDataList(netMsg, rx);
                return rx.HandleRxMsg(netMsg);
            }

            bool handled = true;
            try
            {
                if (netMsg.Header.Group == (byte)NETv21Msg.Group.System && netMsg.Header.Command == (byte)NETv21Msg.Command.System_Status_Ext)
                {
                    int index = 0;
                    foreach (var r in Receivers)
                    {
                        if (index >= netMsg.PayloadSize)
                            break;
                        index += r.SetStatus(netMsg.Payload, index, true);
                    }
                }
                else if (netMsg.Header.Group == (byte)NETv21Msg.Group.DataList)
                {
                    return DecodeDataList(netMsg, null);
                }
                else
                {
                    return base.HandleRxMsg(netMsg);
                }
                OnDataChanged((NETv21Msg.Group)netMsg.Header.Group, (NETv21Msg.Command)netMsg.Header.Command);
            }
            catch (MsgPayloadSizeException ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, ex);
            }
            return handled;
        }

        private bool DecodeDataList(NETv21Msg msg, Receiver rx)
        {
            switch ((NETv21Msg.Command)msg.Header.Command)
            {
                case NETv21Msg.Command.DataList_Ver:
                    DataList.Ver_SetFromPayload(msg.Payload, 0);
                    break;
                case NETv21Msg.Command.DataList_Data:
                    if (DataList.Data_SetFromPayload(msg.Payload, 0) == null)
                        return false;
                    break;
                default:
                    return false;
            }
            if (rx != null)
                rx.FireDataChangedEvent(NETv21Msg.Group.DataList, (NETv21Msg.Command)msg.Header.Command);
            else
                OnDataChanged(NETv21Msg.Group.DataList, (NETv21Msg.Command)msg.Header.Command);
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
                    foreach (var rx in Receivers.Where(r => r.Parameters != null))
                        rx.BrowseIdentify();
                    break;
                default:
                    SendCmd_ReadStatusExt();
                    foreach (var p in Parameters.Values.Where(p => p.IsSupportedByTarget(_device.ProductVer)))
                        SendCmd_DataListReadData(p);
                    foreach (var rx in Receivers.Where(r => r.Parameters != null))
                        rx.Browse();
                    break;
            }
        }

        public void SendCmd_ReadStatusExt()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(TxPriorityLevel.Low);
        }

        public void SendCmd_DataListReadData(Parameter parameter)
        {
            _sender.SendCmd_DataListReadData(parameter);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }
    }
}
