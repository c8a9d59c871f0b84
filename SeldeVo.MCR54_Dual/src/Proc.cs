/*
 * Drives a two-receiver unit over NETv2.1. The constructor builds the status objects, one Receiver
 * per receiver index, and the parameter sets from an embedded data list; the Sender setter then
 * gives the unit and each receiver its own command sender. HandleRxMsg routes each positive reply
 * to the receiver whose address sent it, or else through DecodeRxMsg, which updates the status,
 * configuration, data list and channel memory objects, and then to the base processor if the reply
 * is still unhandled. ExecBrowse queues the read commands, and the BrowseCompleted handler writes
 * a stored show back once. Channel memory calls forward to a manager that exists only after the
 * first configuration reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using SeldeVo.DataList;
using static Norberio.Physical.CommMgr;
using Parameter = SeldeVo.DataList.Parameter;

namespace SeldeVo.MCR54_Dual
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MCR54-D (NETv2.1): the unit answers on address 0 and its two receivers
    /// on addresses 1 and 2. Unit and receiver settings are data list parameters of the user domain
    /// (receiver settings by receiver index); the extended status holds the unit status and then the
    /// status block of each receiver. As a bridge, the unit hands the answers of the device reached
    /// through it to that device's processor.
    /// </summary>
    public class Proc : Processor, IFwUpdateDevice, IChMemMgr, IChMemProcessor, IDataListSupported, IRemoteScanDevice
    {
        /// <summary>
        /// LoadDataList takes the first manifest resource whose name starts with this prefix and
        /// ends in ".xml", in the order the assembly lists them.
        /// </summary>
        private const string DATA_LIST_RESOURCE_PREFIX = "SeldeVo.MCR54_Dual.DL.";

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
        /// Unit settings of a stored show, by their XML tag (see MCR54_Dual.StoreOnShow).
        /// </summary>
        private static readonly Dictionary<string, int> ShowSettingIds = new Dictionary<string, int>
        {
            { MCR54_Dual.XmlTags.DPY_BR, DataId.UserBasic.Common.DPY_BR },
            { MCR54_Dual.XmlTags.DPY_LOW_TIMEOUT, DataId.UserBasic.Common.DPY_LOW_TIMEOUT },
            { MCR54_Dual.XmlTags.DPY_OFF_TIMEOUT, DataId.UserBasic.Common.DPY_OFF_TIMEOUT },
            { MCR54_Dual.XmlTags.LED_MODE, DataId.UserBasic.Common.LED_MODE },
            { MCR54_Dual.XmlTags.PANEL_LOCKED, DataId.UserBasic.Common.PANEL_LOCKED },
            { MCR54_Dual.XmlTags.HP_VOL, DataId.UserBasic.Common.HP_VOL },
            { MCR54_Dual.XmlTags.HP_SIG_SEL, DataId.UserBasic.Common.HP_SIG_SEL },
            { MCR54_Dual.XmlTags.HP_RX_SEL, DataId.UserBasic.Common.HP_RX_SEL },
            { MCR54_Dual.XmlTags.CAMERA_SIGNALLING_AUDIO, DataId.UserBasic.Common.CAMERA_SIGNALLING_AUDIO },
            { MCR54_Dual.XmlTags.CAMERA_SIGNALLING_TX_BATT_LOW, DataId.UserBasic.Common.CAMERA_SIGNALLING_TX_BATT_LOW },
            { MCR54_Dual.XmlTags.CAL_TONE_FREQ, DataId.UserBasic.Common.CAL_TONE_FREQ },
            { MCR54_Dual.XmlTags.LOCAL_SCAN_MODE, DataId.UserBasic.Common.LOCAL_SCAN_MODE },
            { MCR54_Dual.XmlTags.CAL_TONE_LEVEL, DataId.UserBasic.Common.CAL_TONE_LEVEL },
            { MCR54_Dual.XmlTags.SONY2_OUT_ATT, DataId.UserBasic.Common.SONY2_OUT_ATT },
            { MCR54_Dual.XmlTags.SONY_OUT_ATT, DataId.UserBasic.Common.SONY_OUT_ATT },
            { MCR54_Dual.XmlTags.BASE1_SEL, DataId.UserBasic.Common.BASE1_SEL },
            { MCR54_Dual.XmlTags.TOP_SEL, DataId.UserBasic.Common.TOP_SEL },
        };

        /// <summary>
        /// Receiver settings of a stored show, by their XML tag.
        /// </summary>
        private static readonly Dictionary<string, int> ShowRxSettingIds = new Dictionary<string, int>
        {
            { MCR54_Dual.XmlTags.RX_NAME, DataId.UserBasic.Channeled.RX_NAME },
            { MCR54_Dual.XmlTags.PWR_ON, DataId.UserBasic.Channeled.PWR_ON },
            { MCR54_Dual.XmlTags.GROUP, DataId.UserBasic.Channeled.GROUP },
            { MCR54_Dual.XmlTags.CHANNEL, DataId.UserBasic.Channeled.CHANNEL },
            { MCR54_Dual.XmlTags.SQ_INDEX, DataId.UserBasic.Channeled.SQ_INDEX },
            { MCR54_Dual.XmlTags.TSQ_SEL, DataId.UserBasic.Channeled.TSQ_SEL },
            { MCR54_Dual.XmlTags.NOISE_SQ, DataId.UserBasic.Channeled.NOISE_SQ },
            { MCR54_Dual.XmlTags.SQ_ON_DELAY, DataId.UserBasic.Channeled.SQ_ON_DELAY },
            { MCR54_Dual.XmlTags.TSQ_ON_DELAY, DataId.UserBasic.Channeled.TSQ_ON_DELAY },
            { MCR54_Dual.XmlTags.RX_BAND, DataId.UserBasic.Channeled.RX_BAND },
            { MCR54_Dual.XmlTags.COMPANDER, DataId.UserBasic.Channeled.COMPANDER },
            { MCR54_Dual.XmlTags.TX_BATTERY_MONITOR, DataId.UserBasic.Channeled.TX_BATTERY_MONITOR },
            { MCR54_Dual.XmlTags.DIVERSITY_MODE, DataId.UserBasic.Channeled.DIVERSITY_MODE },
        };

        /// <summary>
        /// Bootloader replies go here while it is running, whether they are positive or negative.
        /// </summary>
        private readonly Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Unwraps the inner reply carried by a Net_Bridge message.
        /// </summary>
        private readonly Netv21BridgeDecoder _bridgeDecoder = new Netv21BridgeDecoder();
        /// <summary>
        /// Stays null until the first System_Config reply creates it; later configuration replies
        /// reuse it.
        /// </summary>
        private ChMemMgr _chMemWrManager;

        /// <summary>
        /// Replaced in LoadDataList, which creates a new DataList before any loading can fail, so
        /// it is set once the constructor returns.
        /// </summary>
        public DataList.DataList DataList { get; private set; }
        /// <summary>
        /// User domain parameters of the unit, keyed by DataId.UserBasic.Common id.
        /// </summary>
        public Parameters Parameters { get; private set; } = new Parameters();
        /// <summary>
        /// Receiver i sits at position i; Channels and TunableChannels build a new list over it on
        /// each call.
        /// </summary>
        public Receivers Receivers { get; } = new Receivers();

        /// <summary>
        /// Configuration of each compander (TSQ support, audio bands), shared by all processors.
        /// </summary>
        public static Dictionary<NR, NRConfig> Companders => _nrData;

        /// <summary>
        /// Companders the unit offers: the values of the receivers' compander parameter, from the data list.
        /// </summary>
        public EnabledNR EnabledNR
        {
            // Builds a new EnabledNR on each read. It stays empty when the user domain, the
            // compander parameter or its enum is absent; otherwise it holds each enum key cast to
            // NR.
            get
            {
                var enabled = new EnabledNR();
                Domain user;
                DataList.Domains.TryGetValue(DataId.UserBasic.DOMAIN_ID, out user);
                var compander = user?.ChParameters.Values.Where(p => p.ContainsKey(DataId.UserBasic.Channeled.COMPANDER))
                    .Select(p => p[DataId.UserBasic.Channeled.COMPANDER] as IntParameter).FirstOrDefault();
                if (compander != null && DataList.Enums.ContainsKey(compander.EnumId))
                    enabled.NoiseReduction.AddRange(DataList.Enums[compander.EnumId].Values.Keys.Select(k => (NR)k));
                return enabled;
            }
        }

        // layout not in the code: the compander a bandwidth change falls back to is ENS (it serves both bands)
        public NR DefaultCompander => NR.D_DSP_ENS;

        public MainStatus Status { get; private set; }
        public Config Config { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        /// <summary>
        /// Settings of a stored show, written back to the unit when the next browse completes.
        /// </summary>
        public XElement ShowSettings { get; set; }

        /// <summary>
        /// Receivers are added before LoadDataList because that method hands each existing receiver
        /// its parameter set. With the two steps swapped, the receivers would never get parameters
        /// and browsing would skip them.
        /// </summary>
        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0, 1, 2 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MCR54_Dual)
        {
            Status = new MainStatus(_endianness);
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            _upgrader = new Netv21FwUpgrader(this);

            // Receiver i takes the entry i + 1 of _ad, which leaves entry 0 for the unit itself.
            for (int i = 0; i < (int)Rx.RX_NUM; i++)
                Receivers.Add(new Receiver(this, (Rx)i, _ad[i + 1], _endianness));
            LoadDataList();
            BrowseCompleted += (s, e) => RestoreSettingsFromShow();
        }

        /// <summary>
        /// Loads the embedded data list definition, if the assembly holds one.
        /// </summary>
        private void LoadDataList()
        {
            // After a missing resource or a failed load, the user domain is absent: Parameters
            // keeps its empty default and no receiver gets SetParameters.
            DataList = new DataList.DataList(WDevice.Device.MCR54_Dual);
            var asm = GetType().Assembly;
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(DATA_LIST_RESOURCE_PREFIX) && n.EndsWith(".xml"));
            try
            {
                if (resName != null)
                    DataList.LoadFromXml(asm.GetManifestResourceStream(resName), null);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so construction carries on without a
                // data list.
                Log.TraceException(ex, "MCR54-D: failed to load data list.");
            }

            Domain user;
            DataList.Domains.TryGetValue(DataId.UserBasic.DOMAIN_ID, out user);
            if (user != null)
                Parameters = user.Parameters;
            foreach (var rx in Receivers)
            {
                Parameters rxParameters = null;
                // A receiver's parameters are there only when the data list was loaded.
                user?.ChParameters.TryGetValue((int)rx.RxIndex, out rxParameters);
                if (rxParameters != null)
                    rx.SetParameters(rxParameters);
            }
        }

        public override Sender Sender
        {
            set
            {
                // The unit's sender goes to entry 0 of _ad and each receiver gets a separate
                // sender at its own address; DataList shares the unit's. A null value clears every
                // one of them.
                _sender = (value == null) ? null : new NetV21CmdSender(value, _ad[0], _endianness);
                DataList.Sender = _sender;
                foreach (var rx in Receivers)
                    rx.Sender = (value == null) ? null : new NetV21CmdSender(value, rx.Address, _endianness);
            }
        }

        /// <summary>
        /// A new list on each read; changing it does not change Receivers.
        /// </summary>
        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        public IFwUpdater FwUpdateManager => _upgrader;

        #region receive messages

        /// <summary>
        /// The negative-response check comes before routing by source address, so error replies
        /// from a receiver are reported by the unit and never reach that receiver.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv21Msg;
            if (netMsg == null)
                return false;

            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode))
            {
                // While a firmware upgrade runs, negative bootloader replies belong to the upgrade
                // and count as handled.
                if (netMsg.Header.Group == (byte)NETv21Msg.Group.Bootloader && _upgrader.Running)
                {
                    _upgrader.RxMsg(netMsg);
                    return true;
                }
                OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                return false;
            }

            // Replies of a receiver go to that receiver.
            var rx = Receivers.FirstOrDefault(r => r.Address == netMsg.Header.Source);
            if (rx != null)
                return rx.HandleRxMsg(netMsg);

            bool handled = false;
            try
            {
                bool raiseEvt;
                // Unit-specific decoding is tried first and the base processor's handling second.
                handled = DecodeRxMsg(netMsg, out raiseEvt);
                if (!handled)
                    handled = base.HandleRxMsg(netMsg);

                // An unhandled reply is reported as an error; a handled one raises the
                // data-changed event unless DecodeRxMsg cleared raiseEvt.
                if (!handled)
                    OnErrorResponse(netMsg, Msg.ParseError.UNHANDLED_CMD, null);
                else if (raiseEvt)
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

        private bool DecodeRxMsg(NETv21Msg msg, out bool raiseEvt)
        {
            // Only three paths clear this flag: receiver data-list replies, replies the channel
            // memory manager consumes, and bridged replies.
            raiseEvt = true;
            var command = (NETv21Msg.Command)msg.Header.Command;

            switch ((NETv21Msg.Group)msg.Header.Group)
            {
                case NETv21Msg.Group.System:
                    switch (command)
                    {
                        case NETv21Msg.Command.System_Status:
                            SetMainStatus(msg.Payload);
                            return true;
                        case NETv21Msg.Command.System_Status_Ext:
                            SetMainStatus(msg.Payload);
                            // One status block per receiver, each as long as its scan mode makes it.
                            int index = MainStatus.PAYLOAD_SIZE;
                            foreach (var r in Receivers)
                            {
                                if (index >= msg.PayloadSize)
                                    break;
                                index += r.SetStatus(msg.Payload, index, true);
                            }
                            return true;
                        case NETv21Msg.Command.System_AppVer:
                            // Every version reply recomputes bridge support by comparing the unit
                            // firmware against the device's minimum version.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MCR54_Dual, true, Version.GetFormatFromSize(msg.PayloadSize, 1));
                            var device = (MCR54_Dual)_device;
                            device.IsBridgeModeSupported = _verMain >= device.MinimumFwVersion;
                            return true;
                        case NETv21Msg.Command.System_Error:
                            // Error replies are still counted as handled when they are ignored
                            // because the bootloader runs or the payload is empty.
                            if (!_node.Who.IsBLRunning && msg.PayloadSize >= 1)
                                Errors.SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.System_Event:
                            Events.SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.System_Config:
                            Config.SetFromPayload(msg.Payload, 0);
                            // The channel memory takes its size and frequency limits from the config.
                            if (_chMemWrManager == null)
                                _chMemWrManager = new ChMemMgr(this, Config.GrNum, Config.ChNum, 250, _endianness, SyncGroup);
                            // Min and Max would throw on an empty range list, so validation data
                            // is set only when ranges exist.
                            if (Config.Ranges.Count > 0)
                                _chMemWrManager.ValidationData = new ChMem.ValidationData(Config.Ranges.Min(r => r.Min), Config.Ranges.Max(r => r.Max), Config.PllStep, Config.Ranges.Cast<FreqRange>().ToList());
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.Control:
                    if (command != NETv21Msg.Command.Control_Autostatus)
                        return false;
                    // A shorter autostatus payload is ignored but still counts as handled.
                    if (msg.PayloadSize >= AutoStatus.PAYLOAD_SIZE)
                        AutoStatus.SetFromPayload(msg.Payload, 0);
                    return true;

                case NETv21Msg.Group.DataList:
                    return DecodeDataList(msg, out raiseEvt);

                case NETv21Msg.Group.ChannelMemory:
                    // Replies the channel memory manager consumes raise no data change.
                    raiseEvt = _chMemWrManager == null || !_chMemWrManager.RxMsg(msg);
                    return true;

                case NETv21Msg.Group.Net:
                    switch (command)
                    {
                        case NETv21Msg.Command.Net_Bridge:
                            // The answer of the device behind the bridge goes to that device.
                            raiseEvt = false;
                            var bridged = _bridgeDecoder.Extract(msg);
                            var remote = ((MCR54_Dual)_device).RemoteDevice;
                            // A reply that cannot be extracted, or that has no remote processor to
                            // go to, is dropped but still counts as handled.
                            if (bridged != null && remote?.MainProcessor != null)
                                remote.MainProcessor.HandleRxMsg(bridged);
                            return true;
                        case NETv21Msg.Command.Net_Bridge_Enable:
                            if (msg.PayloadSize < 1)
                                throw new MsgPayloadSizeException("Bridge enable: invalid payload data length.");
                            ((MCR54_Dual)_device).BridgeEnableMode = (BridgeEnableMode)msg.Payload[0];
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.Bootloader:
                    // Outside an upgrade, bootloader replies are left for the base processor.
                    if (!_upgrader.Running)
                        return false;
                    _upgrader.RxMsg(msg);
                    return true;
            }
            return false;
        }

        private void SetMainStatus(byte[] payload)
        {
            // Status is decoded first because the pending flags it sets decide which follow-up
            // reads are sent.
            Status.SetFromPayload(payload, 0);
            if (Status.ErrorsPending)
                SendCmd_ReadErrors();
            if (Status.EventsPending)
                SendCmd_ReadEvents();
        }

        /// <summary>
        /// A data reply updates the parameter it addresses; a receiver parameter notifies its
        /// receiver instead of the unit.
        /// </summary>
        private bool DecodeDataList(NETv21Msg msg, out bool raiseEvt)
        {
            raiseEvt = true;
            switch ((NETv21Msg.Command)msg.Header.Command)
            {
                case NETv21Msg.Command.DataList_Ver:
                    DataList.Ver_SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv21Msg.Command.DataList_Data:
                    // An unknown parameter gives null, which makes the reply unhandled and
                    // reported as an error.
                    Parameter parameter = DataList.Data_SetFromPayload(msg.Payload, 0);
                    if (parameter == null)
                        return false;
                    // An Index from 0 to Receivers.Count - 1 marks a receiver parameter. Any other
                    // index is treated as the unit's, which raises the unit's data-changed event.
                    if (parameter.Index >= 0 && parameter.Index < Receivers.Count)
                    {
                        raiseEvt = false;
                        Receivers[parameter.Index].FireDataChangedEvent(NETv21Msg.Group.DataList, NETv21Msg.Command.DataList_Data);
                    }
                    return true;
            }
            return false;
        }

        #endregion

        protected override void ExecBrowse()
        {
            // FwUpgrade and ChMemAccess send nothing beyond the base browse, and Identify browses
            // only the receivers that have parameters. Every mode ends with a Who read.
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
                    SendCmd_ReadAutoStatus();
                    SendCmd_ReadBridgeEnable();
                    // Only parameters supported by the firmware version read so far are requested.
                    foreach (var p in Parameters.Values.Where(p => p.IsSupportedByTarget(_verMain)))
                        SendCmd_DataListReadData(p);
                    foreach (var rx in Receivers.Where(r => r.Parameters != null))
                        rx.Browse();
                    break;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Writes the settings of the stored show back to the unit and its receivers, once.
        /// </summary>
        private void RestoreSettingsFromShow()
        {
            // The field is cleared before anything is sent, so each assignment is restored at most
            // once, even if a later browse completes.
            XElement show = ShowSettings;
            ShowSettings = null;
            if (show == null)
                return;

            foreach (XElement e in show.Elements())
            {
                int id;
                // Tags missing from the map or from the loaded parameters are skipped. The
                // explicit int conversion of an XElement throws FormatException for a value that
                // is not an integer.
                if (ShowSettingIds.TryGetValue(e.Name.LocalName, out id) && Parameters.ContainsKey(id))
                    SendCmd_DataListWriteData(Parameters[id], (double)(int)e);
            }

            // Without a receivers element, only unit settings are restored.
            var xReceivers = show.Element(MCR54_Dual.XmlTags.RECEIVERS);
            if (xReceivers == null)
                return;
            // Receivers are matched by the position of their RECEIVER elements. Extra elements are
            // ignored, and a receiver without parameters still uses up its position because
            // rxIndex advances before the check.
            int rxIndex = 0;
            foreach (XElement xRx in xReceivers.Elements(MCR54_Dual.XmlTags.RECEIVER))
            {
                if (rxIndex >= Receivers.Count)
                    break;
                var rx = Receivers[rxIndex++];
                if (rx.Parameters == null)
                    continue;
                foreach (XElement e in xRx.Elements())
                {
                    int id;
                    if (!ShowRxSettingIds.TryGetValue(e.Name.LocalName, out id) || !rx.Parameters.ContainsKey(id))
                        continue;
                    if (id == DataId.UserBasic.Channeled.RX_NAME)
                        SendCmd_DataListWriteData(rx.Parameters[id], (string)e);
                    else
                        SendCmd_DataListWriteData(rx.Parameters[id], (double)(int)e);
                }
            }
        }

        #region send commands

        /// <summary>
        /// The Sender setter stores only a NetV21CmdSender or null, which is what these casts rely
        /// on.
        /// </summary>
        public void SendCmd_ReadConfig() => ((NetV21CmdSender)_sender).SendCmd_ReadConfig();

        /// <summary>
        /// The extended status read is queued at low priority.
        /// </summary>
        public void SendCmd_ReadStatusExt() => ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(TxPriorityLevel.Low);

        public void SendCmd_ReadErrors() => ((NetV21CmdSender)_sender).SendCmd_ReadErrors();

        public void SendCmd_ReadEvents() => ((NetV21CmdSender)_sender).SendCmd_ReadEvents();

        public void SendCmd_ReadAutoStatus() => ((NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();

        public void SendCmd_WriteAutoStatus(bool enabled, int ms) => ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);

        public void SendCmd_ReadBridgeEnable() => ((NetV21CmdSender)_sender).SendCmd_ReadBridgeEnable();

        public void SendCmd_WriteBridgeEnable(BridgeEnableMode mode) => ((NetV21CmdSender)_sender).SendCmd_WriteBridgeEnable((int)mode);

        public void SendCmd_DataListReadData(Parameter parameter) => _sender.SendCmd_DataListReadData(parameter);

        /// <summary>
        /// Reads the unit's supply voltages (VOLT_VBAT .. VOLT_RF_1V8) that its data list holds.
        /// </summary>
        public void ReadAllVoltages()
        {
            // Walks ids 519 to 526 by number, so this sends up to eight reads, one for each id the
            // data list holds.
            for (int id = DataId.UserBasic.Common.VOLT_VBAT; id <= DataId.UserBasic.Common.VOLT_RF_1V8; id++)
            {
                if (Parameters.ContainsKey(id))
                    SendCmd_DataListReadData(Parameters[id]);
            }
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter) => _sender.SendCmd_DataListReadData(parameter);

        /// <summary>
        /// These overloads take the other Parameter type and pass it to the same sender without a
        /// cast.
        /// </summary>
        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        public void SendCmd_WriteActCodeSet(byte[] code) => ((NetV21CmdSender)_sender).SendCmd_WriteActCodeSet(code);

        public override void SaveAllParameters() => ((NetV21CmdSender)_sender).SendCmd_SaveAllParams();

        #endregion

        #region IChMemMgr
        /// <summary>
        /// The manager these events attach to exists only after a configuration reply has arrived,
        /// so subscribe after that.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }

        public event ActivityDoneEventHandler WrDone
        {
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        public event EventHandler Failed
        {
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        /// <summary>
        /// Reads and writes of channel memory have the same precondition as the events above.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool All = true) => _chMemWrManager.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => _chMemWrManager.WriteChMem(file, All);
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) => _chMemWrManager.WriteChChNamesExp(chNamesExp);
        public bool ReadChMem(string file, bool All = true) => _chMemWrManager.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => _chMemWrManager.ReadChMem(All);
        public bool ReadChNamesExp() => _chMemWrManager.ReadChNamesExp();
        public bool ReadChNamesExp(int firstCh, int nChannels) => _chMemWrManager.ReadChNamesExp(firstCh, nChannels);

        /// <summary>
        /// These members tolerate a missing manager, giving null or false before the first
        /// configuration reply.
        /// </summary>
        public ChMem ChMem => _chMemWrManager?.ChMem;
        public bool Running => _chMemWrManager != null && _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager != null && _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager != null && _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager?.ValidationData;
        /// <summary>
        /// The same value is passed to the ChMemMgr constructor when the manager is created.
        /// </summary>
        public int SyncGroup => 100;
        #endregion

        #region IChMemProcessor
        public List<ITunableChannel> TunableChannels => Receivers.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr) => ((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);

        public void SendCmd_ReadGrHeader(int gr) => ((NetV21CmdSender)_sender).SendCmd_ReadGrHeader(gr);

        public void SendCmd_ReadCh(int gr, int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadCh(gr, ch);

        /// <summary>
        /// The channel argument is not used; the whole group gr is requested.
        /// </summary>
        public void SendCmd_ReadNCh(int gr, int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadGrFull(gr);

        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq) => ((NetV21CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);

        public void SendCmd_ReadChNameExp(int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadChNameExp(ch);

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr) => ((NetV21CmdSender)_sender).SendCmd_WriteChNameExp(ch, name, nr);

        /// <summary>
        /// new hides the base member and forwards the call to base.OnActivity.
        /// </summary>
        public new void OnActivity(int percentage, string msg) => base.OnActivity(percentage, msg);
        #endregion

        #region IRemoteScanDevice

        /// <summary>
        /// The bands of the unit, as its configuration gives them (empty until it is read).
        /// </summary>
        public RemoteScanRanges RemoteScanRanges
        {
            // Builds a new collection on each read, sorted by ascending lower frequency.
            get
            {
                var ranges = new RemoteScanRanges();
                foreach (FreqRange range in Config.Ranges.OrderBy(r => r.Min))
                    ranges.Add(new RemoteScanRange { MinFreqHz = range.Min, MaxFreqHz = range.Max });
                return ranges;
            }
        }

        /// <summary>
        /// Rebuilds the range list from Config on each call.
        /// </summary>
        public bool IsFreqInRange(int freqHz) => RemoteScanRanges.IsFreqInRange(freqHz);

        /// <summary>
        /// layout not in the code: 5, as the MPR60Iem on NETv21.
        /// </summary>
        public int MinScanEvalTime => 5;

        /// <summary>
        /// The unit's scan readings come with its statuses, as the MPR60Iem's.
        /// </summary>
        public bool IsAutoStatusRequired => false;

        /// <summary>
        /// One scan channel per receiver.
        /// </summary>
        public int ScanChannelsNum => Receivers.Count;

        public List<RemoteScanRange> PredefinedSanRanges => null;

        public List<int> ScanSteps => null;

        public bool IsScanSupported => true;

        #endregion
    }
}
