/*
 * Models the MRK980 main processor, which speaks NETv2.1 at address 0, as the single entry point
 * for the unit's messages. The constructor creates the status, config and preset objects and one
 * Receiver per Rx value, then loads an embedded data list that hands each receiver its own
 * parameter sets. HandleRxMsg accepts only NETv21 messages: negative bootloader replies go to the
 * upgrader while it runs, and positive replies are decoded by group and command in DecodeRxMsg,
 * with the base class as fallback. The first System_Config reply creates the channel memory
 * manager that the IChMemMgr members forward to. Every SendCmd member uses the NetV21CmdSender
 * built by the Sender setter, so Sender must be set first.
 */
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

namespace SeldeVo.MRK980
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MRK980 (NETv2.1, address 0). Unit and receiver settings are data list
    /// parameters: the user domain holds the unit ids and, per receiver index, the receiver ids; the
    /// service domain holds the receivers' service ids. The extended status carries the unit status
    /// and then the status of each receiver. As a bridge, the unit also hands the answers of the
    /// device reached through it to that device's processor.
    /// </summary>
    public class Proc : Processor, IFwUpdateDevice, IChMemMgr, IChMemProcessor, IDataListSupported
    {
        /// <summary>
        /// Resource name prefix; LoadDataList takes the first manifest resource that starts with it
        /// and ends in ".xml".
        /// </summary>
        private const string DATA_LIST_RESOURCE_PREFIX = "SeldeVo.MRK980.DL.";

        /// <summary>
        /// Receives bootloader-group replies, both positive and negative, but only while its
        /// Running flag is set.
        /// </summary>
        private readonly Netv21FwUpgrader _upgrader;
        /// <summary>
        /// Unwraps Net_Bridge replies into messages that are passed to the remote device's main
        /// processor.
        /// </summary>
        private readonly Netv21BridgeDecoder _bridgeDecoder = new Netv21BridgeDecoder();
        /// <summary>
        /// Null until the first System_Config reply is decoded. ChMem, Running,
        /// IsChNameExpSupported, IsChCompanderSupported and ChMemValidationData check for null, but
        /// the read and write methods and the RdDone, WrDone and Failed accessors call it directly,
        /// so they need a config reply first.
        /// </summary>
        private ChMemMgr _chMemWrManager;

        /// <summary>
        /// Always set by LoadDataList, even when no resource is found; its Sender is replaced
        /// whenever this processor's Sender is set.
        /// </summary>
        public DataList.DataList DataList { get; private set; }
        /// <summary>
        /// User domain parameters of the unit, keyed by DataId.UserBasic id.
        /// </summary>
        public Parameters Parameters { get; private set; } = new Parameters();
        /// <summary>
        /// Service domain parameters of the unit.
        /// </summary>
        public Parameters ServiceParameters { get; private set; } = new Parameters();
        /// <summary>
        /// Filled in the constructor with RX_NUM entries in enum order, so list position i holds
        /// (Rx)i; DecodeDataList relies on this when it indexes by parameter.Index.
        /// </summary>
        public Receivers Receivers { get; } = new Receivers();
        /// <summary>
        /// These objects are created once in the constructor and then updated in place by
        /// DecodeRxMsg, so references held elsewhere stay valid across replies.
        /// </summary>
        public MainStatus Status { get; private set; }
        public Config Config { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public TransmitterCalibrationTest TransmitterCalibrationTest { get; private set; }
        public PresetsCollection Presets { get; private set; }

        /// <summary>
        /// The base receives the NETv21 protocol, the address list {0}, an empty memory list and
        /// little-endian byte order, which sets _endianness for every payload parser below.
        /// </summary>
        public Proc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv21, new byte[] { 0 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MRK980)
        {
            Status = new MainStatus(_endianness);
            Config = new Config(_endianness);
            AutoStatus = new AutoStatus(_endianness);
            Errors = new Errors();
            Events = new Events();
            TransmitterCalibrationTest = new TransmitterCalibrationTest(_endianness);
            // Presets start at version 1.0.0; the System_AppVer reply later passes the device's
            // real version through SetDeviceVersion.
            Presets = new PresetsCollection(Version.CreateFromString("1.0.0"));
            _upgrader = new Netv21FwUpgrader(this);

            // Every receiver shares the unit address _ad[0] and its byte order.
            for (int i = 0; i < (int)Rx.RX_NUM; i++)
                Receivers.Add(new Receiver(this, (Rx)i, _ad[0], _endianness));
            // Must run after the receivers exist, because LoadDataList gives each of them its
            // parameter sets.
            LoadDataList();
        }

        /// <summary>
        /// Loads the embedded data list definition, if the assembly holds one.
        /// </summary>
        private void LoadDataList()
        {
            // A new, empty list is created first, so DataList is usable even when no resource is
            // found or loading fails.
            DataList = new DataList.DataList(WDevice.Device.MRK980);
            var asm = GetType().Assembly;
            // If several resources match, the first in manifest order is used; null means none,
            // and the load is skipped.
            string resName = asm.GetManifestResourceNames().FirstOrDefault(n => n.StartsWith(DATA_LIST_RESOURCE_PREFIX) && n.EndsWith(".xml"));
            // A load failure is only logged; whatever domains were read before the failure remain,
            // and missing ones are handled below.
            try
            {
                if (resName != null)
                    DataList.LoadFromXml(asm.GetManifestResourceStream(resName), null);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, "MRK980: failed to load data list.");
            }

            Domain user, service;
            // TryGetValue leaves user or service null when the domain is absent from the loaded
            // list.
            DataList.Domains.TryGetValue(DataId.DOMAIN_USER_ID, out user);
            DataList.Domains.TryGetValue(DataId.DOMAIN_SERVICE, out service);
            // When a domain is missing, the empty collections from the property initializers are
            // kept, so Parameters and ServiceParameters are never null.
            if (user != null)
                Parameters = user.Parameters;
            if (service != null)
                ServiceParameters = service.Parameters;
            ((MRK980)_device).IsServiceSupportedByTargetDevice = service != null;

            // Each receiver looks up its channel parameters by its RxIndex in both domains and
            // gets an empty Parameters for any lookup that misses.
            foreach (var rx in Receivers)
            {
                Parameters rxParameters = null, rxService = null;
                // With a null domain the null-conditional skips the lookup entirely, so
                // rxParameters stays null and is replaced by an empty set below.
                user?.ChParameters.TryGetValue((int)rx.RxIndex, out rxParameters);
                service?.ChParameters.TryGetValue((int)rx.RxIndex, out rxService);
                rx.SetParameters(rxParameters ?? new Parameters(), rxService ?? new Parameters());
            }
        }

        /// <summary>
        /// Wraps the raw sender in a NetV21CmdSender addressed to the unit; assigning null clears
        /// it, after which every SendCmd member fails.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                _sender = (value == null) ? null : new NetV21CmdSender(value, _ad[0], _endianness);
                // DataList and Presets are given the same wrapped instance, so all three send
                // through one channel.
                DataList.Sender = _sender;
                Presets.Sender = _sender;
            }
        }

        /// <summary>
        /// Builds a new list on every read, so callers get a snapshot of the receivers.
        /// </summary>
        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        public IFwUpdater FwUpdateManager => _upgrader;

        #region receive messages

        /// <summary>
        /// Returns true only when the message was decoded; every other outcome is reported through
        /// OnErrorResponse except a message that is not NETv21.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv21Msg;
            if (netMsg == null)
                return false;

            // Negative replies are never decoded. Bootloader refusals during an upgrade go to the
            // upgrader so it can react; all others are reported as errors and left unhandled.
            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode))
            {
                if (netMsg.Header.Group == (byte)NETv21Msg.Group.Bootloader && _upgrader.Running)
                {
                    _upgrader.RxMsg(netMsg);
                    return true;
                }
                OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                return false;
            }

            bool handled = false;
            try
            {
                bool raiseEvt;
                // Model-specific decoding runs first; only commands it does not claim reach the
                // base class handling.
                handled = DecodeRxMsg(netMsg, out raiseEvt);
                if (!handled)
                    handled = base.HandleRxMsg(netMsg);

                // raiseEvt is false for bridged replies, consumed channel memory replies and
                // receiver data list values, which notify elsewhere or not at all.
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
            // Defaults to raising the unit's data-changed event; only the bridge, channel memory
            // and receiver data list paths clear it.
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
                        // The extended payload holds MainStatus.PAYLOAD_SIZE bytes of unit status
                        // followed by the receiver blocks, so parsing starts right after them.
                        case NETv21Msg.Command.System_Status_Ext:
                            SetMainStatus(msg.Payload);
                            SetReceiversStatus(msg.Payload, MainStatus.PAYLOAD_SIZE);
                            return true;
                        case NETv21Msg.Command.System_AppVer:
                            // The version format is chosen from the payload size; bridge mode
                            // counts as supported only when this version is at least the device's
                            // minimum.
                            _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MRK980, true, Version.GetFormatFromSize(msg.PayloadSize, 1));
                            var device = (MRK980)_device;
                            device.IsBridgeModeSupported = _verMain >= device.MinimumFwVersion;
                            Presets.SetDeviceVersion(_verMain);
                            return true;
                        case NETv21Msg.Command.System_Error:
                            // Error payloads are ignored while the bootloader runs or when empty,
                            // yet the reply still counts as handled.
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
                            // The limits span all bands: the lowest Min and the highest Max.
                            // Example: bands 470–600 and 606–700 give 470..700, with the band list
                            // kept for finer checks. An empty list leaves earlier limits in place.
                            if (Config.Ranges.Count > 0)
                                _chMemWrManager.ValidationData = new ChMem.ValidationData(Config.Ranges.Min(r => r.Min), Config.Ranges.Max(r => r.Max), Config.PllStep, Config.Ranges);
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.Control:
                    // Autostatus is the only Control command decoded; a payload shorter than
                    // AutoStatus.PAYLOAD_SIZE is ignored but still counts as handled.
                    if (command != NETv21Msg.Command.Control_Autostatus)
                        return false;
                    if (msg.PayloadSize >= AutoStatus.PAYLOAD_SIZE)
                        AutoStatus.SetFromPayload(msg.Payload, 0);
                    return true;

                case NETv21Msg.Group.DataList:
                    return DecodeDataList(msg, out raiseEvt);

                case NETv21Msg.Group.Net:
                    switch (command)
                    {
                        case NETv21Msg.Command.Net_Bridge:
                            // The answer of the device behind the bridge goes to that device.
                            raiseEvt = false;
                            // If nothing can be extracted or no remote processor exists, the reply
                            // is dropped but still counts as handled.
                            var bridged = _bridgeDecoder.Extract(msg);
                            var remote = ((MRK980)_device).RemoteDevice;
                            if (bridged != null && remote?.MainProcessor != null)
                                remote.MainProcessor.HandleRxMsg(bridged);
                            return true;
                        case NETv21Msg.Command.Net_Bridge_Enable:
                            // The first payload byte is cast directly to BridgeEnableMode; an
                            // empty payload throws and is reported by HandleRxMsg as
                            // WRONG_PAYLOAD_SIZE.
                            if (msg.PayloadSize < 1)
                                throw new MsgPayloadSizeException("Bridge enable: invalid payload data length.");
                            ((MRK980)_device).BridgeEnableMode = (BridgeEnableMode)msg.Payload[0];
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.Service:
                    switch (command)
                    {
                        case NETv21Msg.Command.Service_Event:
                            TransmitterCalibrationTest.SetFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.Service_StartTest:
                            TransmitterCalibrationTest.SetTestStartedFromPayload(msg.Payload, 0);
                            return true;
                        case NETv21Msg.Command.Service_StopTest:
                            TransmitterCalibrationTest.SetTestStoppedFromPayload(msg.Payload, 0);
                            return true;
                    }
                    return false;

                case NETv21Msg.Group.ChannelMemory:
                    // Replies the channel memory manager consumes raise no data change.
                    raiseEvt = _chMemWrManager == null || !_chMemWrManager.RxMsg(msg);
                    return true;

                case NETv21Msg.Group.Prs:
                    // Handled only if Presets recognises the reply.
                    return Presets.SetMessageResponse(msg);

                case NETv21Msg.Group.Bootloader:
                    // Positive bootloader replies outside an upgrade fall through to the base
                    // class handling.
                    if (!_upgrader.Running)
                        return false;
                    _upgrader.RxMsg(msg);
                    return true;
            }
            return false;
        }

        private void SetMainStatus(byte[] payload)
        {
            // The pending flags trigger follow-up reads; their replies come back through the
            // System_Error and System_Event cases.
            Status.SetFromPayload(payload, 0);
            if (Status.ErrorsPending)
                SendCmd_ReadErrors();
            if (Status.EventsPending)
                SendCmd_ReadEvents();
        }

        /// <summary>
        /// One block per receiver, in receiver order: the common part and then the scan (4 bytes)
        /// or the normal operation (8 bytes) part; the optional second blocks of the receivers follow.
        /// </summary>
        private void SetReceiversStatus(byte[] payload, int index)
        {
            foreach (var rx in Receivers)
            {
                // Each block's length depends on the scan flag just parsed, so the offset can only
                // be known after this call.
                rx.Status.SetFromPayload(payload, index);
                // Example: a receiver in scan mode advances by COMMON_PAYLOAD_SIZE + 4 and any
                // other receiver by COMMON_PAYLOAD_SIZE + 8.
                index += RxStatus.COMMON_PAYLOAD_SIZE + (rx.Status.Common.IsScanData ? RxStatus.SCAN_PAYLOAD_SIZE : RxStatus.NO_SCAN_PAYLOAD_SIZE);
            }
            foreach (var rx in Receivers)
                index += rx.Status.SetRx2FromPayload(payload, index);
            // Events fire only after every receiver has been parsed, so listeners never see a
            // half-updated set.
            foreach (var rx in Receivers)
                rx.FireDataChangedEvent(NETv21Msg.Group.System, NETv21Msg.Command.System_Status_Ext);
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
                    // Stores the data list version reply; no parameter is involved.
                    DataList.Ver_SetFromPayload(msg.Payload, 0);
                    return true;
                case NETv21Msg.Command.DataList_Data:
                    // Null means the reply matched no known parameter, and the message is reported
                    // as unhandled.
                    Parameter parameter = DataList.Data_SetFromPayload(msg.Payload, 0);
                    if (parameter == null)
                        return false;
                    // The user-domain zone enable value is copied to the device flag on every read
                    // or write reply.
                    if (parameter.DomainId == DataId.DOMAIN_USER_ID && parameter.ID == DataId.UserBasic.ZONE_EN)
                        ((MRK980)_device).IsZoningActive = parameter.GetBoolValue();
                    // An index inside the receiver range notifies that receiver only; a negative
                    // or larger index leaves the unit event on.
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
            // The base browse runs first; the WHO read at the end is sent in every mode.
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                // Upgrade and channel memory sessions add no reads here, so they do not compete
                // with their own traffic.
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var rx in Receivers)
                        rx.SendCmd_ReadTuneFreq();
                    break;
                default:
                    // A full browse reads config first, whose reply creates the channel memory
                    // manager, then the extended status, autostatus, bridge mode and data list.
                    SendCmd_ReadConfig();
                    SendCmd_ReadStatusExt();
                    SendCmd_ReadAutoStatus();
                    SendCmd_ReadBridgeEnable();
                    // Uses _verMain as known at this moment, which is from an earlier AppVer reply
                    // if there was one.
                    DataList.Browse(_verMain);
                    break;
            }
            ((NetV21CmdSender)_sender).SendCmd_ReadWho();
        }

        #region send commands

        /// <summary>
        /// Each cast relies on the Sender setter having stored a NetV21CmdSender; with no sender
        /// set it fails.
        /// </summary>
        public void SendCmd_ReadConfig() => ((NetV21CmdSender)_sender).SendCmd_ReadConfig();

        /// <summary>
        /// Status polling is queued at low priority so it does not delay other commands.
        /// </summary>
        public void SendCmd_ReadStatusExt() => ((NetV21CmdSender)_sender).SendCmd_ReadStatusExt(TxPriorityLevel.Low);

        public void SendCmd_ReadErrors() => ((NetV21CmdSender)_sender).SendCmd_ReadErrors();

        public void SendCmd_ReadEvents() => ((NetV21CmdSender)_sender).SendCmd_ReadEvents();

        public void SendCmd_ReadAutoStatus() => ((NetV21CmdSender)_sender).SendCmd_ReadAutoStatus();

        public void SendCmd_WriteAutoStatus(bool enabled, int ms) => ((NetV21CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);

        public void SendCmd_ReadBridgeEnable() => ((NetV21CmdSender)_sender).SendCmd_ReadBridgeEnable();

        public void SendCmd_WriteBridgeEnable(BridgeEnableMode mode) => ((NetV21CmdSender)_sender).SendCmd_WriteBridgeEnable((int)mode);

        /// <summary>
        /// The data list read and write calls are on the base sender type and need no cast; the
        /// overloads below do the same for the second Parameter type.
        /// </summary>
        public void SendCmd_DataListReadData(Parameter parameter) => _sender.SendCmd_DataListReadData(parameter);

        public void SendCmd_DataListWriteData(Parameter parameter, double value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        public void SendCmd_DataListReadData(Brarolio.Core.DataList.Parameter parameter) => _sender.SendCmd_DataListReadData(parameter);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, string value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, double value) => _sender.SendCmd_DataListWriteData(parameter, value);

        public void SendCmd_DataListWriteData(Brarolio.Core.DataList.Parameter parameter, byte[] data) => _sender.SendCmd_DataListWriteData(parameter, data);

        public void SendCmd_WriteServiceStartTest(ServiceTestId test) => ((NetV21CmdSender)_sender).SendCmd_WriteServiceStartTest((int)test);

        public void SendCmd_WriteServiceStopTest(ServiceTestResult result) => ((NetV21CmdSender)_sender).SendCmd_WriteServiceStopTest((int)result);

        /// <summary>
        /// Service commands: the command, then 1 to switch it on or 0 to switch it off.
        /// </summary>
        private void SendCmd_WriteServiceCommand(ServiceCommand command, bool on)
        {
            ((NetV21CmdSender)_sender).SendCmd_WriteServiceCommand(new byte[] { (byte)command, (byte)(on ? 1 : 0) });
        }

        /// <summary>
        /// Unit-wide service switches send a 2-byte payload: the command and 1 for on or 0 for off.
        /// </summary>
        public void SendCmd_WriteServiceCommandStartInternalGenerator() => SendCmd_WriteServiceCommand(ServiceCommand.InternalGenerator, true);

        public void SendCmd_WriteServiceCommandStopInternalGenerator() => SendCmd_WriteServiceCommand(ServiceCommand.InternalGenerator, false);

        public void SendCmd_WriteServiceCommandStartRmsRivelator() => SendCmd_WriteServiceCommand(ServiceCommand.RmsRivelator, true);

        public void SendCmd_WriteServiceCommandStopRmsRivelator() => SendCmd_WriteServiceCommand(ServiceCommand.RmsRivelator, false);

        public void SendCmd_WriteServiceCommandEnableNotchFilter() => SendCmd_WriteServiceCommand(ServiceCommand.NotchFilter, true);

        public void SendCmd_WriteServiceCommandDisableNotchFilter() => SendCmd_WriteServiceCommand(ServiceCommand.NotchFilter, false);

        /// <summary>
        /// Service commands on one receiver: the command, 1 or 0, the receiver index, then the
        /// command's arguments.
        /// </summary>
        // layout not in the code: receiver index as one byte, each argument as a little-endian Int32 (a level as a float)
        private void SendCmd_WriteServiceCommand(ServiceCommand command, bool on, Rx rx, params byte[][] args)
        {
            // Header of 3 bytes followed by each argument's bytes in order. Example: starting the
            // generator with mode, frequency and level (4 bytes each) gives 3 + 12 = 15 bytes.
            var payload = new List<byte> { (byte)command, (byte)(on ? 1 : 0), (byte)rx };
            foreach (byte[] arg in args)
                payload.AddRange(arg);
            ((NetV21CmdSender)_sender).SendCmd_WriteServiceCommand(payload.ToArray());
        }

        /// <summary>
        /// Starts the internal generator of a receiver: a tone of freqHz at levelDb; mode is sent
        /// as given.
        /// </summary>
        public void SendCmd_WriteServiceCommandStartInternalGenerator(Rx rx, int mode, int freqHz, float levelDb) =>
            SendCmd_WriteServiceCommand(ServiceCommand.InternalGenerator, true, rx, BitConverter.GetBytes(mode), BitConverter.GetBytes(freqHz), BitConverter.GetBytes(levelDb));

        /// <summary>
        /// Stop and disable variants pass no arguments, so their payload is only the 3-byte header.
        /// </summary>
        public void SendCmd_WriteServiceCommandStopInternalGenerator(Rx rx) => SendCmd_WriteServiceCommand(ServiceCommand.InternalGenerator, false, rx);

        /// <summary>
        /// Starts the RMS detector of a receiver: time constant, observation time and reporting
        /// period in ms, and the number of reports.
        /// </summary>
        public void SendCmd_WriteServiceCommandStartRmsRivelator(Rx rx, int tauMs, int observeMs, int sendDataMs, int repetitions) =>
            SendCmd_WriteServiceCommand(ServiceCommand.RmsRivelator, true, rx, BitConverter.GetBytes(tauMs), BitConverter.GetBytes(observeMs), BitConverter.GetBytes(sendDataMs), BitConverter.GetBytes(repetitions));

        public void SendCmd_WriteServiceCommandStopRmsRivelator(Rx rx) => SendCmd_WriteServiceCommand(ServiceCommand.RmsRivelator, false, rx);

        /// <summary>
        /// A single 4-byte frequency argument gives a 7-byte payload.
        /// </summary>
        public void SendCmd_WriteServiceCommandEnableNotchFilter(Rx rx, int freqHz) => SendCmd_WriteServiceCommand(ServiceCommand.NotchFilter, true, rx, BitConverter.GetBytes(freqHz));

        public void SendCmd_WriteServiceCommandDisableNotchFilter(Rx rx) => SendCmd_WriteServiceCommand(ServiceCommand.NotchFilter, false, rx);

        #endregion

        #region IChMemMgr
        /// <summary>
        /// These accessors subscribe directly on the manager, so subscribing before a config reply
        /// has created it fails.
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
        /// All read and write calls forward unchanged; the bool result comes from the manager.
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
        /// Reports null before the first config reply instead of failing.
        /// </summary>
        public ChMem ChMem => _chMemWrManager?.ChMem;
        public bool Running => _chMemWrManager != null && _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager != null && _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager != null && _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager?.ValidationData;
        /// <summary>
        /// Fixed value, also passed into the ChMemMgr constructor when it is created.
        /// </summary>
        public int SyncGroup => 100;
        #endregion

        #region IChMemProcessor
        /// <summary>
        /// Builds a new list on every call, the receivers viewed as tunable channels.
        /// </summary>
        public List<ITunableChannel> TunableChannels => Receivers.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr) => ((NetV21CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);

        public void SendCmd_ReadGrHeader(int gr) => ((NetV21CmdSender)_sender).SendCmd_ReadGrHeader(gr);

        public void SendCmd_ReadCh(int gr, int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadCh(gr, ch);

        /// <summary>
        /// Requests the full group gr in one command.
        /// </summary>
        public void SendCmd_ReadNCh(int gr, int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadGrFull(gr);

        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq) => ((NetV21CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);

        public void SendCmd_ReadChNameExp(int ch) => ((NetV21CmdSender)_sender).SendCmd_ReadChNameExp(ch);

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr) => ((NetV21CmdSender)_sender).SendCmd_WriteChNameExp(ch, name, nr);

        /// <summary>
        /// Public wrapper that calls the base OnActivity, making progress reporting reachable
        /// through this type.
        /// </summary>
        public new void OnActivity(int percentage, string msg) => base.OnActivity(percentage, msg);
        #endregion
    }
}
