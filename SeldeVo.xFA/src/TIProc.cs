/*
 * Drives one filter device that is reached through a PL master on a network parent. Commands are
 * wrapped in begin/end communication requests sent to the parent's main processor, addressed by
 * channel and index. A browse opens the device, reads its identity and, in full mode, loads an
 * embedded XML data list chosen by device model. The APPVER reply then starts the data-list
 * browse. Replies pass through HandleRxMsg, which lets DecodeRxMsg fill Status, Errors, Events and
 * the binary data-list holders before the base processor is tried. DeviceCommunicationStatus
 * follows success and error replies, and a one-shot timer raises BrowseTimeout for full browses.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using JetBrains.Annotations;
using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo.DataList;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;

namespace SeldeVo.xFA
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Device Communication Status.
    /// </summary>
    public enum DeviceCommunicationStatus
    {
        /// <summary>
        /// Initial value. GetDeviceCommunicationDescription reports it as "unknown", and entering
        /// it resets the browse status.
        /// </summary>
        Unknown,
        /// <summary>
        /// Set by EXC_NOT_ALLOWED or DEV_NOT_PRESENT replies. NOT_SUPPORTED and ERROR_EXEC also
        /// reach it while a firmware update process is active.
        /// </summary>
        NotResponding,
        /// <summary>
        /// Set at the start of every ExecBrowse.
        /// </summary>
        Browsing,
        /// <summary>
        /// Set after a browse completes in any mode other than Full.
        /// </summary>
        BrowsedIdentify,
        BrowsedFull,
        /// <summary>
        /// Set when NOT_SUPPORTED or ERROR_EXEC arrives outside a firmware update, or when a failed
        /// upgrade write cannot be resent.
        /// </summary>
        Error
    }
    /// <summary>
    /// Trx Interface Processor implementation.
    /// </summary>
    public partial class TIProc : Processor, IFwUpdateDevice
    {
        /// <summary>
        /// Bounds used by SendCmd_BlinkOn to clamp the requested time. For example, 45 is sent as
        /// 30, and 0 or -5 is sent as 1.
        /// </summary>
        public const int MAX_BLINK_TIME_SEC = 30;
        public const int MIN_BLINK_TIME_SEC = 1;

        /// <summary>
        /// Receives BL erase/write/read replies while it runs and is asked to resend its last write
        /// record when a BL error reply arrives during writing.
        /// </summary>
        private PldFwUpgrader _upgrader;
        /// <summary>
        /// The sampler is handed PollStatusRead, so every sample it takes sends a status read.
        /// </summary>
        public StatusSampler StatusSampler;
        /// <summary>
        /// Stays null until LoadDataList creates it. DATA_LIST replies that arrive while it is null
        /// are accepted but not decoded.
        /// </summary>
        public DataList.DataList Data;
        /// <summary>
        /// One-shot timer, started only by a Full browse. Both its own elapse and browse completion
        /// stop it.
        /// </summary>
        private readonly Timer _tmrBrowse;

        /// <summary>
        /// Get the Device Communication Status changed event.
        /// </summary>
        [CanBeNull]
        public event EventHandler DeviceCommunicationStatusChanged;

        /// <summary>
        /// Get the browse timeout event.
        /// </summary>
        [CanBeNull]
        public event EventHandler BrowseTimeout;

        /// <summary>
        /// Get if kown data is valiadted by the corresponding command acknowledge (e.g. after a get all all / get profile).
        /// </summary>
        public bool Validated { get; private set; }

        /// <summary>
        /// Get Device status flags.
        /// </summary>
        public Status Status { get; private set; }

        /// <summary>
        /// Get Device errors.
        /// </summary>
        public Errors Errors { get; private set; }

        /// <summary>
        /// Get Device events.
        /// </summary>
        public Events Events { get; private set; }

        /// <summary>
        /// Get Device id.
        /// </summary>
        public ID FilterId { get; private set; }

        /// <summary>
        /// Get filters information.
        /// </summary>
        public FiltersInfo FiltersInfo { get; private set; }

        /// <summary>
        /// Get Tunable filter information.
        /// </summary>
        public TunableInfo TunableInfo { get; private set; }

        /// <summary>
        /// Get filter gain information.
        /// </summary>
        public GainInfo GainInfo { get; private set; }

        /// <summary>
        /// Get filter type names.
        /// </summary>
        public FilterTypeNames FilterTypeNames { get; private set; }

        /// <summary>
        /// Changed only through OnDeviceCommunicationChanged, which also raises
        /// DeviceCommunicationStatusChanged.
        /// </summary>
        public DeviceCommunicationStatus DeviceCommunicationStatus { get; private set; }
        /// <summary>
        /// Set on every APPVER reply, true when the main version is 1.4-rc1 or later.
        /// </summary>
        public bool IsFilterTypeNameSupported { get; private set; }

        /// <summary>
        /// Constructor. The model is taken from the ID reply; PL replies carry no source address.
        /// </summary>
        /// <param name="device">xFA device.</param>
        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.PLS60, new byte[] { 0 }, null, WDevice.Endianness.Little, WDevice.Device.Unknown)
        {
            // Each decoded-data holder is created once here, and later replies fill it in place
            // rather than replacing it.
            _upgrader = new PldFwUpgrader(this);
            StatusSampler = new StatusSampler(PollStatusRead);
            Status = new Status();
            Errors = new Errors();
            Events = new Events();
            FilterId = new ID();
            FiltersInfo = new FiltersInfo();
            TunableInfo = new TunableInfo();
            GainInfo = new GainInfo();
            FilterTypeNames = new FilterTypeNames();
            // Interval is xFA.PLD_DEVICE_BROWSE_TIMEOUT, 5000 ms. With AutoReset false it fires at
            // most once per Start.
            _tmrBrowse = new Timer(xFA.PLD_DEVICE_BROWSE_TIMEOUT) { AutoReset = false };
            _tmrBrowse.Elapsed += OnBrowseIdentifyTimerTimeout;
            // Stopping the timer on completion keeps BrowseTimeout from firing after a browse has
            // already finished.
            BrowseCompleted += _browseData_Finished;
        }

        /// <summary>
        /// Handles a receveid message.
        /// </summary>
        /// <param name="msg">received message <see cref="Msg"/>.</param>
        /// <returns><c>true</c> if received message has been handled, otherwise returns <c>false</c>.</returns>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            bool raiseEvt = true;

            // A null message changes no state and reports not handled.
            if (msg == null)
                return false;

            // The cast expects every message routed here to be a PLMsg.
            var plmMsg = (PLMsg)(msg);
            // A response code of 0 means success. Any other code takes the error branch below.
            if (plmMsg.ResponseCode == 0) // Ok
            {
                try
                {
                    raiseEvt = true;
                    // Device-specific commands are decoded first. Only commands DecodeRxMsg
                    // declines are offered to the base processor.
                    handled = DecodeRxMsg(plmMsg, out raiseEvt);
                    if (!handled)
                    {
                        handled = base.HandleRxMsg(plmMsg);
                        if (handled)
                        {
                            switch (plmMsg.Header.Command)
                            {
                                case PLMsg.Cmd.PARAM_INFO:
                                {
                                    break;
                                }
                                case PLMsg.Cmd.APPVER:
                                {
                                    Validated = true;
                                    if (Browsed)
                                    {
                                        switch (BrowseData.Mode)
                                        {
                                            case WDevice.BrowsingMode.Full:
                                            {
                                                OnDeviceCommunicationChanged(DeviceCommunicationStatus.BrowsedFull);
                                                break;
                                            }
                                            default:
                                            {
                                                OnDeviceCommunicationChanged(DeviceCommunicationStatus.BrowsedIdentify);
                                                break;
                                            }
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // task ended -> raise Event
                    if (!handled)
                        base.OnErrorResponse(plmMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    else if (raiseEvt)
                        OnDataChanged((byte)plmMsg.Header.Command, (byte)plmMsg.SubCommand);
                }
                catch (MsgPayloadSizeException e)
                {
                    // A wrong payload size ends any running browse as failed and is reported as
                    // WRONG_PAYLOAD_SIZE. handled keeps whatever value it held when the exception
                    // was thrown.
                    BrowseFailed();
                    Log.TraceException(e, "xFA");
                    OnErrorResponse(plmMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    // Any other exception during decoding also fails the browse, but is reported
                    // as RAISED_EX. This catch must stay after the more specific one above.
                    BrowseFailed();
                    Log.TraceException(e, "xFA");
                    OnErrorResponse(plmMsg, Msg.ParseError.RAISED_EX, e);
                }
            }
            else // Error
            {
                bool handledError = false;

                // An error reply to a BL write during an upgrade is first retried by resending the
                // last record. If the resend succeeds, the reply is absorbed and the response-code
                // switch is skipped.
                if (_upgrader.Running && plmMsg.Header.Command == PLMsg.Cmd.BL && _upgrader.RunningOperation == FwUpgrader.Status.Writing)
                {
                    Log.AddToLog("xFA: error during upgrade");
                    if (_upgrader.ResendLastWrCommand())
                    {
                        handledError = true;
                        Log.AddToLog("xFA: sent previous upgrade record");
                    }
                    else
                    {
                        // The resend was refused, so the upgrade error is reported and the status
                        // moves to Error. handledError stays false, so the switch below still
                        // runs.
                        OnErrorResponse(plmMsg, Msg.ParseError.NONE, null);
                        OnDeviceCommunicationChanged(DeviceCommunicationStatus.Error);
                    }
                }

                if (!handledError)
                {
                    // NOT_SUPPORTED and ERROR_EXEC always fail a running browse. Outside a
                    // firmware update they set Error; during one they jump to the NotResponding
                    // case. Codes not listed leave the status unchanged.
                    switch (plmMsg.ResponseCode)
                    {
                        case PLMsg.RespCode.NOT_SUPPORTED:
                        case PLMsg.RespCode.ERROR_EXEC:
                        {
                            BrowseFailed();
                            if (!_upgrader.IsFwUpdateProcessActive)
                            {
                                OnErrorResponse(plmMsg, Msg.ParseError.NONE, null);
                                OnDeviceCommunicationChanged(DeviceCommunicationStatus.Error);
                                break;
                            }
                            goto case PLMsg.RespCode.EXC_NOT_ALLOWED;
                        }
                        case PLMsg.RespCode.EXC_NOT_ALLOWED:
                        case PLMsg.RespCode.DEV_NOT_PRESENT:
                        {
                            OnDeviceCommunicationChanged(DeviceCommunicationStatus.NotResponding);
                            break;
                        }
                    }
                    // handled is set only here in the error branch. A reply absorbed by a
                    // successful upgrade resend therefore returns false.
                    handled = true;
                }
            }
            return handled;
        }

        // returns true if handled
        private bool DecodeRxMsg(PLMsg msg, out bool raiseEvt)
        {
            // Every case counts as handled unless it sets this to false, which lets HandleRxMsg
            // pass the message to the base processor.
            bool handled = true;
            raiseEvt = true;
            if (msg.ResponseCode == 0) // no error
            {
                switch (msg.Header.Command)
                {
                    case PLMsg.Cmd.APPVER:
                        // The APPVER payload gives the main version. It gates filter-type-name
                        // support and is later passed to the data-list browse, which
                        // BrowseMainUserData starts right away.
                        _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.BodyPackFilter, true, 0);
                        IsFilterTypeNameSupported = _verMain >= Version.CreateFromString("1.4-rc1");
                        BrowseMainUserData();
                        break;
                    case PLMsg.Cmd.STATUS:
                        // The status reply is one byte. Its pending flags chain up to two more
                        // requests, events and errors, on each status reply.
                        Status.SetFromPayload(msg.Payload, 0);
                        if (Status.EventsPending)
                            SendCmd_ReadEvents();
                        if (Status.ErrorsPending)
                            SendCmd_ReadErrors();
                        break;
                    case PLMsg.Cmd.BL:
                        // Bootloader erase/write/read replies are consumed only while the upgrader
                        // runs. Otherwise, and for any other subcommand, they go to the base
                        // processor.
                        switch (msg.SubCommand)
                        {
                            case PLMsg.SubCmd.BL__ERASE:
                            case PLMsg.SubCmd.BL__WRITE:
                            case PLMsg.SubCmd.BL__READ:
                                if (_upgrader.Running)
                                    _upgrader.RxMsg(msg);
                                else
                                    handled = false;
                                break;
                            default:
                                handled = false;
                                break;
                        }
                        break;
                    // Blink and save replies carry nothing to decode. They still count as handled,
                    // so HandleRxMsg raises DataChanged for them.
                    case PLMsg.Cmd.BLINK:
                    case PLMsg.Cmd.SAVE:
                        break;
                    case PLMsg.Cmd.DATA_LIST:
                        if (Data != null)
                        {
                            // The data list decodes the payload and may raise SetFromPayloadEvent
                            // on binary parameters. When payload byte 0 is zero, a who-read
                            // follows.
                            Data.SetFromPayload(msg.Payload, 0);
                            if (msg.Payload[0] == 0)
                                SendCmd_ReadWho();
                        }
                        break;
                    case PLMsg.Cmd.ERRORS:
                        Errors.SetFromPayload(msg.Payload, 0);
                        break;
                    case PLMsg.Cmd.EVENTS:
                        Events.SetFromPayload(msg.Payload, 0);
                        // A PAR_MODIFIED event triggers a status read and, in Full mode, a fresh
                        // data-list browse, so cached values follow changes made on the device.
                        if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                            BrowseMainUserData();

                        break;
                    default:
                        handled = false;
                        break;
                }
            }
            return handled;
        }

        /// <summary>
        /// Hooked by LoadDataList to every binary parameter of domain 0. The parameter ID selects
        /// which holder decodes the bytes at e.Index, and IDs without a case are ignored. FILTER_ID
        /// is decoded with the NetV2 layout of ID.
        /// </summary>
        private void SetFormPayloadBinaryDataListParameter(object sender, SetFromPayloadEventEventArgs e)
        {
            var parameter = sender as BinaryParameter;
            DebugAssert.Assert((parameter != null), "Invalid bnary parameter sender");
            switch (parameter.ID)
            {
                case DataId.UserBasic.FILTER_ID:
                    FilterId.SetFromNetv2Payload(e.Data, e.Index);
                    break;
                case DataId.UserBasic.FILTERS_INFO:
                    FiltersInfo.SetFromPayload(e.Data, e.Index);
                    break;
                case DataId.UserBasic.TUN_INFO:
                    TunableInfo.SetFromPayload(e.Data, e.Index);
                    break;
                case DataId.UserBasic.GAIN_INFO:
                    GainInfo.SetFromPayload(e.Data, e.Index);
                    break;
                case DataId.UserBasic.FILTER_TYPE_NAME:
                    FilterTypeNames.SetFromPayload(e.Data, e.Index);
                    break;
            }
        }

        #region send methods
        /// <summary>
        /// Outside a browse, opening first asks the PL master to begin communication. During a
        /// browse, ExecBrowse calls this without that request.
        /// </summary>
        public override void SendCmd_Open(string password, string blPsw = "")
        {
            if (!_browseData.Browsing)
                SendCmd_PlmCommBegin(); // Plm Begin Communication with xFA-1

            // open
            base.SendCmd_Open(password);
        }

        /// Close communication command.
        public override void SendCmd_Close()
        {
            // Close runs only on an opened node. The close command is queued before the
            // end-communication request, so the device receives it while the link is still open.
            if (_node.IsOpened)
            {
                base.SendCmd_Close();

                SendCmd_PlmCommEnd(); // Plm End Communication with xFA-1
            }
        }

        public override void SendCmd_ReadID()
        {
            // An unopened node is wrapped in begin/end around the ID read. During a browse the end
            // request is left out, so the link stays open for the browse commands that follow.
            if (!_node.IsOpened)
                SendCmd_PlmCommBegin(); // Plm Begin Communication with xFA-1

            base.SendCmd_ReadID();

            if (!_browseData.Browsing)
                SendCmd_PlmCommEnd(); // Plm End Communication with xFA-1
        }

        /// <summary>
        /// This and the sends below cast _sender to PldOnNetV2CmdSender, which is the type the
        /// AppMsgSender setter stores.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadWho()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadBlVer()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadBlVer();
        }

        public void SendCmd_ReadStatus(TxPriorityLevel priority)
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadStatus(priority);
        }

        public void SendCmd_ReadStatus()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_ReadStatus();
        }

        public void SendCmd_SaveParam()
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_SaveParam();
        }

        /// <summary>
        /// Saving all parameters is a single device save command.
        /// </summary>
        public override void SaveAllParameters()
        {
            SendCmd_SaveParam();
        }

        public void SendCmd_BlinkOn(int sec)
        {
            if (sec > MAX_BLINK_TIME_SEC)
                sec = MAX_BLINK_TIME_SEC;
            if (sec < MIN_BLINK_TIME_SEC)
                sec = MIN_BLINK_TIME_SEC;

            ((PldOnNetV2CmdSender)_sender).SendCmd_Blink(sec);

        }

        /// <summary>
        /// Off is a blink request with time 0, a value SendCmd_BlinkOn never sends because it
        /// clamps to at least 1.
        /// </summary>
        public void SendCmd_BlinkOff(int sec)
        {
            ((PldOnNetV2CmdSender)_sender).SendCmd_Blink(0);
        }


        // Filter Application Only
        public void SendCmd_DataListWriteData(Parameter parameter, string value)
        {
            // Data-list writes use _sender directly, without the cast the other sends need.
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        public void SendCmd_DataListWriteData(Parameter parameter, double value)
        {
            _sender.SendCmd_DataListWriteData(parameter, value);
        }

        #endregion


        /// <summary>
        /// Sends the begin request only when the parent is an xFA, its network parent's main
        /// processor implements IPlmMasterBeginEndCommunication, and the parent is a PLDevice.
        /// Otherwise nothing is sent. The request is addressed by the parent's channel and index.
        /// </summary>
        private void SendCmd_PlmCommBegin()
        {
            xFA xfa = Parent as xFA;
            if (xfa != null)
            {
                var plmMaster = xfa.NetParent.MainProcessor as IPlmMasterBeginEndCommunication;
                if (plmMaster != null)
                {
                    var plaDevice = Parent as PLDevice;
                    if (plaDevice != null)
                    {
                        Console.WriteLine(string.Format("Send Communication BEGIN to antenna: {0}.{1}", plaDevice.Channel, plaDevice.Index));
                        plmMaster.SendCmd_PlmCommBegin(plaDevice.Channel, plaDevice.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of SendCmd_PlmCommBegin, using the same three checks and the same channel/index
        /// addressing, but sending the end request.
        /// </summary>
        private void SendCmd_PlmCommEnd()
        {
            xFA xfa = Parent as xFA;
            if (xfa != null)
            {
                var plmMaster = xfa.NetParent.MainProcessor as IPlmMasterBeginEndCommunication;
                if (plmMaster != null)
                {
                    var plaDevice = Parent as PLDevice;
                    if (plaDevice != null)
                    {
                        Console.WriteLine(string.Format("Send Communication END to antenna: {0}.{1}", plaDevice.Channel, plaDevice.Index));
                        plmMaster.SendCmd_PlmCommEnd(plaDevice.Channel, plaDevice.Index);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the data list at most once and only when the bootloader is not running. Data is
        /// assigned before the XML is read, so a load that throws is logged but not retried on the
        /// next call.
        /// </summary>
        private void LoadDataList()
        {
            if (Data != null) //already loaded
                return; 

            if (!_node.Who.IsBLRunning)
            {
                Assembly asm = GetType().Assembly;

                Data = new DataList.DataList(_device.DeviceModel) { Sender = _sender, AdvancedPassword = "ADVANCED_PASSWORD_PLACEHOLDER" };

                string assemblyPath = "SeldeVo.xFA.DL.";
                // The device model selects the embedded resource, such as
                // "SeldeVo.xFA.DL.dl_bfa.xml" for BodyPackFilter. An unknown model is logged and
                // asserted, and leaves only the "SeldeVo.xFA.DL." prefix as the name.
                switch (_device.DeviceModel)
                {
                    case WDevice.Device.BodyPackFilter:
                    {
                        assemblyPath += "dl_bfa.xml";
                        break;
                    }
                    case WDevice.Device.ReceiverFilter:
                    {
                        assemblyPath += "dl_lfa.xml";
                        break;
                    }
                    case WDevice.Device.AntennaDistributionFilter:
                    {
                        assemblyPath += "dl_adfa.xml";
                        break;
                    }
                    default:
                    {
                        Log.TraceException(new Exception("Unknown device to match with data list."), "xFA");
                        Debug.Assert(false);
                        break;
                    }
                }

                System.IO.Stream resourceStream = asm.GetManifestResourceStream(assemblyPath);

                try
                {
                    Log.Trace($"{this}: loading datalist");
                    Data.LoadFromXml(resourceStream, null);
                    // Only domain 0 binary parameters are hooked, so binary payloads from other
                    // domains never reach the local holders.
                    foreach (Parameter p in Data.Domains[0].Parameters.Values)
                    {
                        if (p is BinaryParameter)
                            ((BinaryParameter)p).SetFromPayloadEvent += SetFormPayloadBinaryDataListParameter;
                    }
                }
                catch (Exception e)
                {
                    Log.TraceException(e, "");
                    Debug.Assert(false);
                }
            }
        }

        /// <summary>
        /// Only Full browses are timed. Other modes never start _tmrBrowse, so they cannot raise
        /// BrowseTimeout.
        /// </summary>
        public override void Browse(WDevice.BrowsingMode mode, string psw)
        {
            base.Browse(mode, psw);
            if (mode == WDevice.BrowsingMode.Full)
                _tmrBrowse.Start();
        }

        /// <summary>
        /// Runs a browse step by step. It marks the status Browsing, opens the device unless mode
        /// is IdentifyOnly, and lets the base start the command context. Full mode also loads the
        /// data list. The final who-read depends on the mode.
        /// </summary>
        protected override void ExecBrowse()
        {
            // dev is used without a null check, so the device must be a PLDevice here.
            var dev = _device as PLDevice;
            Log.Trace($"{_device}: browsing device #{dev.Index} on antenna {dev.Channel}");
            
            OnDeviceCommunicationChanged(DeviceCommunicationStatus.Browsing);

            if (_browseData.Mode != WDevice.BrowsingMode.IdentifyOnly)
                SendCmd_Open(_browseData.Password);

            base.ExecBrowse(); // Network v2  Setting Command Context and polling statu

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Full:
                {
                    LoadDataList();
                    break;
                }
                case WDevice.BrowsingMode.Activate:
                {
                    break;
                }
                case WDevice.BrowsingMode.IdentifyLive:
                {
                    break;
                }
                case WDevice.BrowsingMode.Discovery:
                {
                    break;
                }
                case WDevice.BrowsingMode.ValidateTracking:
                {
                    break;
                }
            }

            // In Full mode with the main application running, the who-read is left for the
            // DATA_LIST reply whose first byte is zero. Every other mode, and a running
            // bootloader, reads it here.
            if (_browseData.Mode != WDevice.BrowsingMode.Full || _node.Who.IsBLRunning)
                SendCmd_ReadWho();
        }

        /// <summary>
        /// Browse main application user data according to current data list. 
        /// </summary>
        public void BrowseMainUserData()
        {
            // A status read is always requested. The data-list browse runs only in Full mode after
            // the data list has loaded, and uses the version decoded from APPVER.
            SendCmd_ReadStatus();

            if (_browseData.Mode == WDevice.BrowsingMode.Full)
            {
                if (Data != null)
                {
                    Log.Trace($"{_device}: browse main data");
                    Data.Browse(_verMain);
                }
            }
        }

        /// <summary>
        /// Has an effect only while a browse is in progress. It clears Validated and completes the
        /// browse through OnBrowseCompleted.
        /// </summary>
        private void BrowseFailed()
        {
            if (_browseData.Browsing)
            {
                Validated = false;
                OnBrowseCompleted();
            }
        }

        /// <summary>
        /// Callback passed to the StatusSampler in the constructor.
        /// </summary>
        private void PollStatusRead()
        {
            SendCmd_ReadStatus();
        }
        /// <summary>
        /// Both browsed states give "browsed". Error and any unmapped value give an empty string.
        /// </summary>
        public string GetDeviceCommunicationDescription()
        {
            string returnString = "";
            switch (DeviceCommunicationStatus)
            {
                case DeviceCommunicationStatus.Unknown:
                    returnString = "unknown";
                    break;
                case DeviceCommunicationStatus.Browsing:
                    returnString = "browsing";
                    break;
                case DeviceCommunicationStatus.BrowsedFull:
                    returnString = "browsed";
                    break;
                case DeviceCommunicationStatus.BrowsedIdentify:
                    returnString = "browsed";
                    break;
                case DeviceCommunicationStatus.NotResponding:
                    returnString = "not responding";
                    break;
            }
            return returnString;
        }

        /// <summary>
        /// Acts only on a real change. Unknown, NotResponding and Error reset the browse status
        /// before the event is raised, so handlers already see the reset state.
        /// </summary>
        private void OnDeviceCommunicationChanged(DeviceCommunicationStatus status)
        {
            if (DeviceCommunicationStatus != status)
            {
                DeviceCommunicationStatus = status;
                if (status == DeviceCommunicationStatus.Unknown
                    || status == DeviceCommunicationStatus.NotResponding
                    || status == DeviceCommunicationStatus.Error)
                {
                    ResetBrowseStatus(true);
                }
                DeviceCommunicationStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exposes the upgrader that also handles BL replies and upgrade error retries in
        /// HandleRxMsg.
        /// </summary>
        public IFwUpdater FwUpdateManager => _upgrader;

        /// <summary>
        /// Write-only. The given sender is wrapped in a PldOnNetV2CmdSender carrying the device's
        /// channel and index. This relies on _device being an xFA, and the SendCmd_* casts depend
        /// on the wrapper.
        /// </summary>
        public override AppMsgSender AppMsgSender
        {
            set { _sender = new PldOnNetV2CmdSender(value as IPlmCmdSender, (byte)(_device as xFA).Channel, (byte)(_device as xFA).Index); }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing object
        /// is set, so BrowseTimeout handlers may run off the caller's thread.
        /// </summary>
        private void OnBrowseIdentifyTimerTimeout(object s, ElapsedEventArgs e)
        {
            _tmrBrowse.Stop();
            BrowseTimeout?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribed to BrowseCompleted in the constructor, so any browse end, success or failure,
        /// cancels the pending timeout.
        /// </summary>
        private void _browseData_Finished(object s, EventArgs e)
        {
            _tmrBrowse.Stop();
        }

        /// <summary>
        /// xFA Device Gain.
        /// </summary>
        public class GainData : ISetFromPayload
        {
            /// <summary>
            /// Four raw unsigned bytes: gain, min, max, step. A null or short buffer throws
            /// MsgPayloadSizeException instead of asserting.
            /// </summary>
            private const int PAYLOAD_SIZE = 1 + 1 + 1 + 1; // bytes

            public byte Gain { get; private set; }
            public byte Min { get; private set; }
            public byte Max { get; private set; }
            public byte Step { get; private set; }

            /// <summary>
            /// Builds gain info buffer from provided payload data.
            /// </summary>
            /// <param name="data">payload data.</param>
            /// <param name="index">offset of the payload data.</param>
            /// <exception cref="MsgPayloadSizeException"/>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Config: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");

                Gain = data[index];
                Min = data[index + 1];
                Max = data[index + 2];
                Step = data[index + 3];
            }
        }

        /// <summary>
        /// xFA Device Temperature.
        /// </summary>
        public class Temperature : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 1; // bytes

            /// <summary>
            /// A raw byte of 0x80 converts to -128, which equals this constant.
            /// </summary>
            public const sbyte INVALID_TEMP = -128;

            /// <summary>
            /// Temperature value (°C).
            /// </summary>
            public sbyte Value { get; private set; }

            /// <summary>
            /// Builds temperature info buffer from provided payload data.
            /// </summary>
            /// <param name="data">payload data.</param>
            /// <param name="index">offset of the payload data.</param>
            /// <exception cref="MsgPayloadSizeException"/>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Temperature: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Temperature: invalid payload data length.");

                // The byte is read as two's complement. For example, 0xF6 (246) gives -10 °C.
                Value = (sbyte)data[index];
            }
        }

        /// <summary>
        /// xFA Device Power Supplies.
        /// </summary>
        public class Voltages : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 2; // bytes

            /// <summary>
            /// Power Supply value in volts.
            /// </summary>
            public double Value { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="endianness">Endianness.</param>
            public Voltages(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// Builds voltages info buffer from provided payload data.
            /// </summary>
            /// <param name="data">payload data.</param>
            /// <param name="index">offset of the payload data.</param>
            /// <exception cref="MsgPayloadSizeException"/>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("PwrSupply: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("PwrSupply: invalid payload data length.");

                // The reversal is done in place, so the caller's array holds the swapped bytes
                // afterwards.
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index, 2);

                // The raw signed 16-bit value is in thousandths of a volt. For example, 12000
                // gives 12.0 and -500 gives -0.5.
                Value = (double)(BitConverter.ToInt16(data, index)) / 1000;
            }
        }
    }
}
