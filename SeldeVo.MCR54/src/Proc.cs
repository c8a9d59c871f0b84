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
    public class Proc : Processor, IDataListSupported
    {
        private const string DATA_LIST_RESOURCE = "SeldeVo.MCR54.DL.dl_mcr54.xml";

        /// <summary>
        /// RF squelch threshold in dBuV by squelch level 0 to 14; level 0 is off.
        /// </summary>
        internal static readonly int[] SQUELCH_DBUV_TAB = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        /// <summary>
        /// SQUELCH_DBUV_TAB as text, by the same level: level 0 reads "OFF", the others the dBuV value.
        /// </summary>
        public static readonly string[] SQUELCH_DBUV_STRING_TAB = SQUELCH_DBUV_TAB.Select((v, i) => i == 0 ? "OFF" : string.Format("{0:F1}", v)).ToArray();

        /// <summary>
        /// Noise squelch in dB by level 0 to 4; level 0 is off.
        /// </summary>
        internal static readonly int[] NOISE_SQUELCH_DB_TAB = { 0, 6, 12, 18, 24 };

        /// <summary>
        /// Data list ids of the receiver tuning parameters.
        /// </summary>
        public const int uid_Tuning_Rx_Name = (int)DataListId.DL_RX_NAME;
        public const int uid_Tuning_Rx_GroupId = (int)DataListId.DL_RX_GROUP;
        public const int uid_Tuning_Rx_ChannelId = (int)DataListId.DL_RX_CHANNEL;
        public const int uid_Tuning_Rx_TunedFreq = (int)DataListId.DL_RX_FREQ;
        // layout not in the code: compander status and level take the free receiver ids 1049 and 1050, the metadata flag the free unit id 529
        public const int uid_Compander_Tx_Status = 1049;
        public const int uid_Compander_Tx_AnalogLevelMax = 1050;
        public const int uid_Rx_MetaData = 529;

        /// <summary>
        /// Unit data list ids: supply voltages (VBAT .. RF 1V8) and the board ids (ids as the MCR54-D's).
        /// </summary>
        private const int VOLT_VBAT = 519;
        private const int VOLT_RF_1V8 = 526;
        private const int RF_BOARD_ID = 513;
        private const int BASE_BOARD_ID = 515;
        private const int BASE_BOARD_SERIAL = 516;
        private const int PANEL_BOARD_ID = 517;

        public DataList.DataList DataList { get; private set; }
        public Parameters Parameters { get; private set; } = new Parameters();
        public List<Receiver> Receivers { get; } = new List<Receiver>();
        public Config Config { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public ID RfBoardId { get; } = new ID();
        public ID PanelBoardId { get; } = new ID();
        public ID BaseBoardId { get; } = new ID();
        public Serial BaseBoardSerial { get; } = new Serial();
        /// <summary>
        /// No reply of this version carries it, so it stays null.
        /// </summary>
        public Version BlueToothVersion { get; private set; }
        public int SyncGroup => 100;

        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0, 1, 2, 3, 4 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MCR54)
        {
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            DataList = new DataList.DataList(WDevice.Device.MCR54);
            try
            {
                var dl = GetType().Assembly.GetManifestResourceStream(DATA_LIST_RESOURCE);
                if (dl != null)
                    DataList.LoadFromXml(dl, OnBinaryParameter);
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
                else if (netMsg.Header.Group == (byte)NETv21Msg.Group.System && netMsg.Header.Command == (byte)NETv21Msg.Command.System_Error)
                {
                    if (netMsg.PayloadSize >= 1)
                        Errors.SetFromPayload(netMsg.Payload, 0);
                }
                else if (netMsg.Header.Group == (byte)NETv21Msg.Group.System && netMsg.Header.Command == (byte)NETv21Msg.Command.System_AppVer)
                {
                    // The main firmware version, which firmware upgrade and channel-memory writes check.
                    _verMain = Version.CreateFromPayload(false, netMsg.Payload, 0, _device.DeviceModel, true, Version.GetFormatFromSize(netMsg.PayloadSize, 1));
                }
                else if (netMsg.Header.Group == (byte)NETv21Msg.Group.System && netMsg.Header.Command == (byte)NETv21Msg.Command.System_Config)
                {
                    Config.SetFromPayload(netMsg.Payload, 0);
                }
                else if (netMsg.Header.Group == (byte)NETv21Msg.Group.Control && netMsg.Header.Command == (byte)NETv21Msg.Command.Control_Autostatus)
                {
                    if (netMsg.PayloadSize >= AutoStatus.PAYLOAD_SIZE)
                        AutoStatus.SetFromPayload(netMsg.Payload, 0);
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
                    SendCmd_ReadConfig();
                    SendCmd_ReadStatusExt();
                    foreach (var p in Parameters.Values.Where(p => p.IsSupportedByTarget(_device.ProductVer)))
                        SendCmd_DataListReadData(p);
                    foreach (var rx in Receivers.Where(r => r.Parameters != null))
                        rx.Browse();
                    break;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        // layout not in the code: board ids (binary parameters) hold the NETv2 ID layout, the base serial the 10-byte serial
        private void OnBinaryParameter(object sender, SetFromPayloadEventEventArgs e)
        {
            switch (((Parameter)sender).ID)
            {
                case RF_BOARD_ID:
                    RfBoardId.SetFromNetv2Payload(e.Data, e.Index);
                    break;
                case BASE_BOARD_ID:
                    BaseBoardId.SetFromNetv2Payload(e.Data, e.Index);
                    break;
                case PANEL_BOARD_ID:
                    PanelBoardId.SetFromNetv2Payload(e.Data, e.Index);
                    break;
                case BASE_BOARD_SERIAL:
                    BaseBoardSerial.SetFromPayload(e.Data, e.Index);
                    break;
            }
        }

        /// <summary>
        /// Reads the unit's supply voltages (VBAT .. RF 1V8) that its data list holds.
        /// </summary>
        public void ReadAllVoltages()
        {
            for (int id = VOLT_VBAT; id <= VOLT_RF_1V8; id++)
            {
                if (Parameters.ContainsKey(id))
                    SendCmd_DataListReadData(Parameters[id]);
            }
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV21CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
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

        public void SendCmd_DataListWriteData(Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter) => _sender.SendCmd_DataListReadData(parameter);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        /// <summary>
        /// Sends an activation code to the unit, which checks it (as the MCR54-D's).
        /// </summary>
        public void SendCmd_WriteActCodeSet(byte[] code) => ((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);

        // layout not in the code: the unit's presets are NETv2.1 presets of type User, named by up to 16 characters (as the MTP61's)
        public void SendCmd_PresetLoad(int index) => ((NetV21CmdSender)_sender).SendCmd_PresetLoad((int)PresetType.User, index);

        public void SendCmd_PresetSave(int index, string name) => ((NetV21CmdSender)_sender).SendCmd_PresetSave((int)PresetType.User, index, name, 16);
    }
}
