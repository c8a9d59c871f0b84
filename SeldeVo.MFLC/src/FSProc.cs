/*
 * Drives the main processor of the MFLC unit over NETv2. Each received message is routed by source
 * address to one of these: the main-board decoder, one of four optical channel objects, a band
 * pass filter, the fan module or the power module. Decoded replies update the public data objects
 * and raise data-change events. Send methods are thin wrappers over the NetV2CmdSender built by
 * the Sender setter, and the setter must have run before any command or Config reply is handled.
 * Browsing sends a batch of reads, and the Config reply then rebuilds the channel objects and,
 * while browsing, ends the step with Who. Nested classes parse fixed-layout payload blocks, and
 * several of them swap bytes in place in the received buffer.
 */
using System;
using System.Collections.Generic;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;
using static Norberio.Physical.CommMgr;
using Norberio.RemoteControl;

namespace SeldeVo.MFLC
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main-processor object that is also exposed as firmware update device, blink target and
    /// alarm-description source; all four roles share the one command sender and the same
    /// received-message path.
    /// </summary>
    public class FSProc : Processor, IFwUpdateDevice, IRecognizable, IAlarmGetter  
    {
        /// <summary>
        /// Number of channel slots; it sizes the channel list, the Config arrays, the Temperature
        /// values (one extra for the main board) and the address ranges 1-4 and 5-8.
        /// </summary>
        public const int CHANNELS_NUM = 4;
        public const int NAME_SIZE = 12;

        /// <summary>
        /// Used both as a bus address and as an index into _ad: the address list is 0..8 followed
        /// by 9 and 10, so _ad[9] is 9 and _ad[10] is 10, which the Sender setter relies on while
        /// that order is kept.
        /// </summary>
        private const byte FAN_MOD_AD = 9;
        private const byte PWR_MOD_AD = 10;
        /// <summary>
        /// Record count handed to the alarm event memory; ExecBrowse reads one record per slot of
        /// that memory.
        /// </summary>
        private const int ALARM_REC_NUM = 16;

        /// <summary>
        /// Four slots, slot i serving address i + 1; a null slot means no configured channel. Only
        /// the slot contents are replaced on each Config reply, so the list returned by
        /// OpticalChannels stays the same object.
        /// </summary>
        private List<OpticalCh> _optCh = null;
        /// <summary>
        /// Application version taken from bytes 4 on of the APPVER reply; it stays null, and
        /// AppVersion returns null, until that reply arrives.
        /// </summary>
        private Version _verApp = null;
        /// <summary>
        /// Receives bootloader replies from DecodeRxMsg only while its Running flag is set.
        /// </summary>
        private Netv2FwUpgrader _upgrader = null;
        /// <summary>
        /// Main firmware version from which the unit sends the 10-byte RX channel status block.
        /// </summary>
        private Version _minVerForRxStatusExt = Version.CreateFromString("1.3-rc0", false);
        /// <summary>
        /// False until an APPVER reply is decoded, so Status replies before that are parsed with
        /// the 6-byte RX layout.
        /// </summary>
        private bool _isRxStatusExt = false;
        /// <summary>
        /// Created with its own minimum version; DecodeRxMsg later hands it the main version, and
        /// the Sender setter gives it the main command sender.
        /// </summary>
        private Blinker Blinker;

        /// <summary>
        /// Address i of the unit is _ad[i]: 0 the main board, 1-4 the optical channels, 5-8 their
        /// band pass filters, FAN_MOD_AD and PWR_MOD_AD the fan and power modules. The channels are
        /// created when the config reply arrives.
        /// </summary>
        public FSProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, FAN_MOD_AD, PWR_MOD_AD }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MFLC)
        {
            // The list is filled from an array of four nulls so it has Count 4 at once; a list
            // built only with a capacity would have Count 0 and every _optCh[i] access would throw
            // before the first Config.
            _optCh = new List<OpticalCh>(new OpticalCh[CHANNELS_NUM]);
            // The upgrader is bound to this processor; FwUpdateManager hands it out and
            // DecodeRxMsg feeds it BL_ERASE, BL_WRITE and BL_READ replies.
            _upgrader = new Netv2FwUpgrader(this);
            Blinker = new Blinker(this, Version.CreateFromString("1.0-rc0", false));

            // Every data object is created here, before any message can arrive, so the decoder can
            // call SetFromPayload on them without null checks; within this class they are not
            // assigned anywhere else.
            Status = new MainStatus();
            Name = new Name(NAME_SIZE);
            Errors = new Errors();
            Events = new Events();
            // Config, Voltages, Currents and the other DeviceData objects take the unit's
            // little-endian setting so their parsers know when to swap bytes.
            DeviceConfig = new Config(_endianness);
            DeviceTemp = new Temperature();
            VoltMonitor = new Voltages(_endianness);
            CurrentMonitor = new Currents(_endianness);
            Display = new Display(_endianness);
            DateTime = new DeviceDateTime();
            FactoryOpticalConnections = new OpticalConnection(_endianness);
            WorkTime = new DeviceWorkTime(_endianness);
            // Alarm event memory of type Alarm with ALARM_REC_NUM records, filled one record per
            // EV_MEM reply.
            AlarmEvents = new EvMem(_endianness, EvMem.Type.Alarm, ALARM_REC_NUM);
            AutoStatus = new AutoStatus(_endianness);
            // The fan and power modules are given their own addresses; HandleRxMsg passes them
            // messages whose source is FAN_MOD_AD or PWR_MOD_AD.
            FanModule = new FanModule(FAN_MOD_AD, _endianness);
            PowerModule = new SeldeVo.MFLC.PowerModule.Device(PWR_MOD_AD, _endianness);
            IsPowerModuleEnabled = new BoolData();
            HighOpticalPwrAlarmEnabled = new BoolData();
            // Keyed by the integer value of the supply source and filled only by PWR_SUPPLY_ENUM
            // replies, so it is empty until those arrive.
            PwrSuppliesTh = new Dictionary<int, PwrSupplyTh>();
        }

        #region public Properties

        /// <summary>
        /// Replaced field by field on each STATUS_EXT reply; its pending and module flags drive the
        /// follow-up reads in DecodeRxMsg.
        /// </summary>
        public MainStatus Status { get; private set; }
        /// <summary>
        /// RxNum and TxNum are reset and recounted on each Config reply, and ChNum is set to their
        /// sum at the end of it.
        /// </summary>
        public int RxNum { get; private set; }
        public int TxNum { get; private set; }
        public int ChNum { get; private set; }
        public Name Name { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public Config DeviceConfig { get; private set; }
        public Temperature DeviceTemp { get; private set; }
        public Voltages VoltMonitor { get; private set; }
        public Currents CurrentMonitor { get; private set; }
        /// <summary>
        /// Computed only in the CURRENT handler from the latest current and +12 V readings.
        /// </summary>
        public double MainRawPower { get; private set; }
        public Display Display { get; private set; }
        /// <summary>
        /// Copied from DeviceTemp.Values[0] on each TEMP reply.
        /// </summary>
        public int MainTemp { get; internal set; }
        public DeviceDateTime DateTime { get; private set; }
        public OpticalConnection FactoryOpticalConnections { get; private set; }
        public DeviceWorkTime WorkTime { get; private set; }
        public EvMem AlarmEvents { get; private set; }
        public AutoStatus AutoStatus { get; private set; }
        /// <summary>
        /// Set from the one-byte LOCK reply; any nonzero byte means locked.
        /// </summary>
        public bool IsPanelLocked { get; private set; }
        public FanModule FanModule { get; private set; }
        public SeldeVo.MFLC.PowerModule.Device PowerModule { get; private set; }
        /// <summary>
        /// Taken from byte 1 of the FAN_MOD_CONN reply.
        /// </summary>
        public bool IsFanModuleSupported { get; private set; }
        public BoolData IsPowerModuleEnabled { get; private set; }
        /// <summary>
        /// Taken from byte 1 of the PWR_SUPPLY_SHARE reply.
        /// </summary>
        public bool IsPwrSupplyShared { get; private set; }
        public Dictionary<int, PwrSupplyTh> PwrSuppliesTh { get; private set; }
        /// <summary>
        /// This flag and IsPowerModuleSupported are false until an APPVER reply is decoded; the
        /// send methods that check them drop their requests until then.
        /// </summary>
        public bool IsHighOpticalPwrAlarmSupported { get; private set; }
        public bool IsPowerModuleSupported { get; private set; }
        /// <summary>
        /// Holds the enable state from any ALARM_ENABLE reply, decoded from byte 2 of its payload.
        /// </summary>
        public BoolData HighOpticalPwrAlarmEnabled { get; private set; }
        #endregion

        #region public Methods
        #region Msg rx

        /// <summary>
        /// Returns true when this processor or one of its submodules used the message. Messages
        /// whose source fails the base address check skip all parsing, error reporting and remote
        /// forwarding.
        /// </summary>
        public override Boolean HandleRxMsg(Msg msg)
        {
            // Stays false for messages from other sources, so the caller can offer them to other
            // devices.
            Boolean msgForMe = false;
            // Submodule routes never change this, so a reply handled by a channel, filter or
            // module also raises OnDataChanged on this processor with that reply's command.
            Boolean RaiseEvent = true;
            int optIndex;

            NETv2Msg netMsg = msg as NETv2Msg;
            // The address check is the base class's; every branch below assumes the source is one
            // of the addresses given to the constructor.
            if (IsMsgForMe(netMsg.Header.Source))
            {
                #region parse msg
                try 
                { 
                    // Addresses 1 to 4 belong to the optical channels and are passed on to the
                    // channel object.
                    if (netMsg.Header.Source >= 1 && netMsg.Header.Source <= 4) 
                    { 
                        //Optical Channel
                        optIndex = netMsg.Header.Source - 1;
                        // An empty slot (before the first Config, or an unconfigured channel)
                        // leaves msgForMe false, and the reply is then reported as UNHANDLED_CMD
                        // below.
                        if (_optCh[optIndex] != null)
                        {
                            msgForMe = _optCh[optIndex].HandleRxMsg(msg);
                        }
                    } 
                    else if (netMsg.Header.Source >= 5 && netMsg.Header.Source <= 8) 
                    { 
                        //Band pass filter
                        optIndex = netMsg.Header.Source - 1 - CHANNELS_NUM;
                        // Source 7 gives 7 - 1 - 4 = 2, the slot of the channel at address 3. Only
                        // TX channels carry a filter, so a filter reply for an RX slot stays
                        // unhandled.
                        if (_optCh[optIndex].Type == ChType.TX)
                        {
                            if (((OptChTx)_optCh[optIndex]).BandPassFilter != null)
                            {
                                msgForMe = ((OptChTx)_optCh[optIndex]).BandPassFilter.HandleRxMsg(msg);
                            }
                        }
                    }
                    else if (netMsg.Header.Source == FAN_MOD_AD) 
                    {
                        // The module is created in the constructor, so this check only matters if
                        // the reference is ever cleared.
                        if (this.FanModule != null)
                        {
                            msgForMe = this.FanModule.HandleRxMsg(msg);
                        }
                    }
                    else if (netMsg.Header.Source == PWR_MOD_AD)
                    {
                        if (this.PowerModule != null)
                        {
                            msgForMe = this.PowerModule.HandleRxMsg(msg);
                        }
                    }
                    else 
                    {
                        RaiseEvent = true;
                        // DecodeRxMsg always assigns RaiseEvent, so setting it to true first has
                        // no effect on the outcome.
                        msgForMe = DecodeRxMsg(netMsg, out RaiseEvent);
                        // Commands the MFLC decoder does not know are offered to the base
                        // processor, which handles the commands shared by all devices.
                        if (!msgForMe)
                        {
                            msgForMe = base.HandleRxMsg(msg);
                        }
                    }

                    // Unhandled replies are reported as errors. Data-change events are raised only
                    // for handled replies, and only when the decoder asked for them.
                    if (!msgForMe)
                    {
                        // Reported with no exception object; no data-change event follows.
                        base.OnErrorResponse(netMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (RaiseEvent)
                    {
                        // The event carries the command and subcommand bytes, so listeners can
                        // tell which data object changed.
                        base.OnDataChanged((Byte)netMsg.Command, (Byte)netMsg.SubCommand);
                    }

                    #region catch
                }
                catch (MsgPayloadSizeException exc)
                {
                    // A throw leaves msgForMe at the value it had before the throw, which is false
                    // when the decoder itself threw, so the caller sees the message as not
                    // consumed.
                    Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
                    base.OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, exc);
                }
                catch (Exception exc)
                {
                    // Any other exception, including payload data errors from the decoders, is
                    // logged and reported as RAISED_EX instead of reaching the transport.
                    Log.TraceException(exc, WDevice.GetCommercialName(_device.DeviceModel));
                    base.OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, exc);
                }
                #endregion

                // Remote forwarding runs even when parsing failed, because the exceptions are
                // caught above.
                if (this.Parent is IRemotableDevice)
                {
                    // The raw message, not the decoded data, is handed to the remote server for
                    // this device's parent.
                    RemoteServer.Instance.DeviceReceivedData(this.Parent, msg);
                }

                 #endregion
            }

            // The result covers the submodule, main and base handlers together.
            return msgForMe;
        }

        //Return true if message contains valid data for this device
        private Boolean DecodeRxMsg(NETv2Msg msg, out Boolean raiseEvt)
        {
            // ret is forced to true just below; each case that cannot use its reply sets it back
            // to false so HandleRxMsg can try the base handler.
            Boolean ret = false;
            raiseEvt = true;

            ret = true;
            // A non-OK response skips decoding but leaves ret and raiseEvt true, so the caller
            // treats the error reply as handled and also raises a data-change event for it.
            if (msg.ResponseCode == NetMsg.RespCode.OK)
            {
                switch(msg.Command)
                {
                    // These commands only need an acknowledgement; they are accepted with ret true
                    // and nothing is stored.
                    case NETv2Msg.Cmd.SAVE_PARAM:
                    case NETv2Msg.Cmd.MESSAGE:
                    case NETv2Msg.Cmd.IP:
                        //Not useful for this device
                        break;

                    case NETv2Msg.Cmd.APPVER:
                        // The main version comes from byte 0 and the application version from byte
                        // 4 of the same payload; the extended-status and feature flags below are
                        // all derived from the main version.
                        _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MFDS, true, 0);
                        _verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MFDS, false, 0);
                        // The RX status block size depends on this flag, so it must be set from
                        // the main version before the next Status reply is parsed.
                        _isRxStatusExt = _verMain >= _minVerForRxStatusExt;
                        // The blinker gets the main version, not the application version, for its
                        // own support check.
                        this.Blinker.AppVersion = _verMain;
                        //High optic power alarm support available with app fw >= 1.7rc0.
                        this.IsHighOpticalPwrAlarmSupported = _verMain >= Version.CreateFromString("1.7-rc0", false);
                        //Power module support available with app fw >= 1.8rc4.
                        this.IsPowerModuleSupported = _verMain >= Version.CreateFromString("1.8-rc4", false);
                        break;

                    case NETv2Msg.Cmd.BOOTLOADER:
                        // Only the three transfer subcommands belong to the upgrader; any other
                        // bootloader subcommand goes to the base handler.
                        switch (msg.SubCommand)
                        {
                            case NETv2Msg.SubCmd.BL_ERASE:
                            case NETv2Msg.SubCmd.BL_WRITE:
                            case NETv2Msg.SubCmd.BL_READ:
                                // Upgrade replies are accepted only while an upgrade is running.
                                // Otherwise they fall back to the base handler.
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(msg);
                                }
                                else 
                                {
                                    ret = false;
                                }
                                break;
                            default:
                                ret = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.NAME:
                        // The name fills its fixed NAME_SIZE buffer from byte 0.
                        Name.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.STATUS_EXT:
                        // The first three bytes are the main status; the channel status blocks
                        // that follow are parsed in the loop below.
                        Status.SetFromPayload(msg.Payload, 0);
                        // Pending errors and events are read as soon as the status reports them.
                        if (Status.ErrorsPending)
                        {
                            // Each status reply with the flag set sends another read, so a slow
                            // Errors reply can be requested more than once.
                            SendCmd_ReadErrors();
                        }
                        if (Status.EventsPending)
                        {
                            SendCmd_ReadEvents();
                        }
                        // The fan module status is read only while the status reports a fan alarm.
                        if(Status.FanModuleAlarm && this.FanModule != null)
                        {
                            this.FanModule.SendCmd_ReadStatus();
                        }
                        // The power module is browsed once, the first time the status reports
                        // valid data, and not again while a browse is running or finished.
                        if (Status.PowerModuleDataValid &&
                            this.PowerModule.Browsed == false && this.PowerModule.Browsing == false)
                        {
                            // Browsed and Browsing are the power module's own flags; the browse it
                            // starts sets them as it runs.
                            this.PowerModule.Browse();
                        }

                        //Read channel status
                        int payloadIndex = 3;
                        // Slots are walked from 0 to 3, so the status blocks must arrive in
                        // address order, one per configured channel.
                        for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                        {
                            if (_optCh[i] != null)
                            {
                                // Each channel's status block starts at byte 3, after the three
                                // MainStatus bytes. A TX block is 10 bytes; an RX block is 10
                                // bytes on firmware that supports the extended RX status and 6
                                // bytes otherwise. Example: an RX then a TX on old firmware start
                                // at bytes 3 and 9. Empty slots take no bytes, so the offsets
                                // depend on the current channel layout.
                                _optCh[i].SetStatus(msg.Payload, payloadIndex, this.StreamingNotify);
                                if (_optCh[i].Type == ChType.TX)
                                {
                                    payloadIndex += 10;
                                }
                                else
                                {
                                    if (_isRxStatusExt)
                                    {
                                        payloadIndex += 10;
                                    }
                                    else
                                    {
                                        payloadIndex += 6;
                                    }
                                }
                            }
                        }
                        break;

                    case NETv2Msg.Cmd.ERRORS:
                        // The reply is requested when Status reports ErrorsPending, and also once
                        // during identity browsing.
                        Errors.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.EVENTS:
                        // Events are requested by the same status check when EventsPending is set.
                        Events.SetFromPayload(msg.Payload, 0);
                        // After a power-on the user settings may be out of date, so they are read
                        // again.
                        if (Events.Codes.Contains(Events.Code.PWR_ON))
                        {
                            // This reads the name, display, alarm enable, supply thresholds, share
                            // setting and, when valid, the power module settings again.
                            this.BrowseMainUserData();
                        }
                        break;

                    case NETv2Msg.Cmd.CONFIG:
                        // The new channel types, validation and filter flags are parsed first; the
                        // channel objects below are built from them.
                        DeviceConfig.SetFromPayload(msg.Payload, 0);
                        // The counters are reset so repeated Config replies do not add up.
                        RxNum = 0;
                        TxNum = 0;
                        // Every channel slot is cleared before the config is applied, so a new
                        // Config always builds fresh channel objects. The null checks below are
                        // therefore always true.
                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            // Callers still holding a channel object from an earlier Config keep
                            // an object that HandleRxMsg no longer routes messages to.
                            _optCh[i] = null;
                        }
                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            // A slot that is not validated stays null; a validated slot of type
                            // Invalid also stays null and is not counted.
                            if (DeviceConfig.Validated[i])
                            {
                                // _ad[0] is the main processor. Channels use _ad[1..4], and band
                                // pass filters use _ad[5..8] (1 + i + CHANNELS_NUM).
                                Byte chAd = _ad[1 + i];
                                switch (DeviceConfig.Type[i])
                                {
                                    case ChType.RX:
                                        if (_optCh[i] == null)
                                        {
                                            // The channel gets its own command sender on its
                                            // address, built on the underlying sender of the main
                                            // one, so the Sender setter must have run before a
                                            // Config reply is decoded.
                                            _optCh[i] = new OptChRx(
                                                (MFLC)_device, chAd,
                                                new NetV2CmdSender(
                                                    ((NetV2CmdSender)_sender).Sender, chAd, this._endianness, false));
                                        }
                                        // Only validated RX slots are counted here; invalid types
                                        // fall to the default case and add nothing.
                                        RxNum++;
                                        break;

                                    case ChType.TX:
                                        if (_optCh[i] == null)
                                        {
                                            // A TX channel gets the same kind of private sender as
                                            // an RX channel; its filter, when present, gets a
                                            // third one.
                                            _optCh[i] = new OptChTx(
                                                (MFLC)_device, chAd,
                                                new NetV2CmdSender(
                                                    ((NetV2CmdSender)_sender).Sender, chAd, this._endianness, false));

                                                ((OptChTx)_optCh[i]).IsBPFilterPresent = DeviceConfig.BandPassFilter[i];
                                                if (DeviceConfig.BandPassFilter[i])
                                                {
                                                    OptChTx optCh = (OptChTx)_optCh[i];

                                                    optCh.IsBPFilterPresent = true;

                                                    // Slot 1 takes address 1 + 1 + 4 = 6, inside the 5-8
                                                    // range that HandleRxMsg maps back to slot 1.
                                                    Byte bpfAd = _ad[1 + i + CHANNELS_NUM];
                                                    optCh.BandPassFilter = new BandPassFilter(bpfAd,
                                                        new NetV2CmdSender(
                                                            ((NetV2CmdSender)_sender).Sender, bpfAd, this._endianness, false),
                                                            this._endianness);
                                                }
                                        }
                                        // TxNum counts all validated TX slots, with or without a
                                        // filter.
                                        TxNum++;
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                        // Example: types RX, TX, TX, RX with validation 1, 1, 0, 1 give RxNum 2,
                        // TxNum 1 and ChNum 3.
                        ChNum = TxNum + RxNum;

                        // During identity browsing the channels are browsed and Who is sent only
                        // after the config reply, because the channel objects exist only from that
                        // point.
                        if (this._browseData.Browsing &&
                            this._browseData.Mode == WDevice.BrowsingMode.GetIdentity)
                        {
                            for (int i = 0; i < CHANNELS_NUM; i++)
                            {
                                if (_optCh[i] != null)
                                {
                                    _optCh[i].Browse(true);
                                }
                            }
                            SendCmd_ReadWho();
                        }

                        // During channel identity browsing, each configured channel has its name,
                        // main wavelength and laser calibration data read before Who closes the
                        // step.
                        if (this._browseData.Browsing &&
                            this._browseData.Mode == WDevice.BrowsingMode.ChannelIdentity)
                        {
                            for (int i = 0; i < CHANNELS_NUM; i++)
                            {
                                if (_optCh[i] != null)
                                {
                                    _optCh[i].SendCmd_ReadName();
                                    _optCh[i].SendCmd_LinkReadMainWavelength();
                                    _optCh[i].SendCmd_LinkReadLaserCalData();
                                }
                            }
                            SendCmd_ReadWho();
                        }
                        break;

                    case NETv2Msg.Cmd.DISPLAY:
                        // Display holds the timeout and contrast read back after
                        // SendCmd_WriteDisplay.
                        Display.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.TEMP:
                        DeviceTemp.SetFromPayload(msg.Payload, 0);
                        // Values[0] is the main board value and is copied out first; channel
                        // values follow.
                        MainTemp = DeviceTemp.Values[0];

                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            if (_optCh[i] != null)
                            {
                                // Values[0] is the main board temperature; channel i uses Values[1
                                // + i].
                                _optCh[i].Temperature = DeviceTemp.Values[1 + i];
                            }
                        }
                        break;

                    case NETv2Msg.Cmd.V_MONITOR:
                        // The voltages parser rejects any payload that is not exactly 12 bytes.
                        VoltMonitor.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.CURRENT:
                        CurrentMonitor.SetFromPayload(msg.Payload, 0);
                        // The power is worked out from the raw main current and the +12 V reading,
                        // scaled by 1.25/1000 and rounded to one decimal. Example: a current of
                        // 800 at 12.0 V gives 800*12*1.25/1000 = 12.0. It uses the last Voltages
                        // reply, so it reads 0 until voltages have been received.
                        MainRawPower = Math.Round((CurrentMonitor.MainRawCurrent * VoltMonitor.Pos12Raw) * 1.25 / 1000 , 1);
                        break;

                    case NETv2Msg.Cmd.OPT_CON:
                        switch (msg.SubCommand)
                        {
                            case NETv2Msg.SubCmd.OPT_CON_CONNECTION:
                            case NETv2Msg.SubCmd.OPT_CON_CONNECTOR_DESCR:
                            case NETv2Msg.SubCmd.OPT_CON_COMPONENT:
                                // The byte after the subcommand is the view type. Only the factory
                                // view (0) is decoded, starting at byte 2.
                                if (msg.PayloadSize > 2)
                                {
                                    // Byte 0 is the subcommand, which OpticalConnection reads
                                    // again on its own.
                                    int viewType = (Int32)msg.Payload[1];
                                    switch (viewType)
                                    {
                                        case 0:
                                            this.FactoryOpticalConnections.SetFromPayload(msg.Payload, 2);
                                            break;
                                        default:
                                            // Any other view, including User, throws and is
                                            // reported through HandleRxMsg's catch blocks, so
                                            // user-view reads sent by
                                            // SendCmd_ReadAllOptConnections end as errors here.
                                            throw new MsgPayloadDataException("OpticalConnection: invalid connection view type.");
                                    }
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("OpticalConnection: invalid payload data length.");
                                }
                                break;
                            default:
                                // Other optical connection subcommands go to the base handler.
                                ret = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.DATE_TIME:
                        // The date and time fill DeviceDateTime from byte 0; the same type is used
                        // for writes.
                        DateTime.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.WORK_TIME:
                        WorkTime.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.EV_MEM:
                        // Each EV_MEM reply fills one alarm record; ExecBrowse requests them one
                        // index at a time.
                        AlarmEvents.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.AUTOSTATUS:
                        // The auto-status period and enable come back here after
                        // SendCmd_WriteAutoStatus or a read.
                        AutoStatus.SetFromPayload(msg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.LOCK:
                        // Exactly one byte is accepted; a longer or shorter reply throws and is
                        // reported as WRONG_PAYLOAD_SIZE.
                        if (msg.PayloadSize == 1)
                        {
                            IsPanelLocked = (msg.Payload[0] != 0);
                        }
                        else
                            throw new MsgPayloadSizeException("Lock: invalid payload data length.");
                        break;

                    case NETv2Msg.Cmd.FAN_MOD:
                        if(msg.SubCommand == NETv2Msg.SubCmd.FAN_MOD_CONN)
                        {
                            // Exactly two bytes: byte 0 comes before the flag, which is in byte 1.
                            if (msg.PayloadSize == 2)
                            {
                                IsFanModuleSupported = msg.Payload[1] != 0;
                            }
                            else
                                throw new MsgPayloadSizeException("FanModule connected: invalid payload data length.");
                        }
                        else
                        {
                            ret = false;
                        }
                        break;

                    case NETv2Msg.Cmd.POWER_MODULE:
                        // Power module subcommands other than POWER_MODULE_ENABLED leave ret true,
                        // so they count as handled with nothing decoded.
                        if (msg.SubCommand != NETv2Msg.SubCmd.POWER_MODULE_ENABLED)
                        {
                            break;
                        }
                        // The enable flag is read from byte 1, after the subcommand byte.
                        IsPowerModuleEnabled.SetFromPayload(msg.Payload, 1);
                        break;

                    case NETv2Msg.Cmd.BLINK:
                        if(msg.SubCommand == NETv2Msg.SubCmd.BLINK_ACTIVATE)
                        {
                            // Only the activation reply is decoded; other blink subcommands go to
                            // the base handler.
                            Blinker.SetFromPayload(msg.Payload, 0);
                        }
                        else
                        {
                            ret = false;
                        }
                        break;

                    case NETv2Msg.Cmd.PWR_SUPPLY:
                        switch (msg.SubCommand)
                        {
                            case NETv2Msg.SubCmd.PWR_SUPPLY_ENUM:
                                if (msg.PayloadSize == 3)
                                {
                                    // Byte 1 is the source and byte 2 the number of thresholds
                                    // that source has; an exact three-byte payload is required.
                                    PwrSupplySrc pwrsrc = (PwrSupplySrc)msg.Payload[1];
                                    int thCount = (int)msg.Payload[2];
                                    if ((Int32)pwrsrc < (Int32)PwrSupplySrc.NUM)
                                    {
                                        // Each power supply source is registered only once. Its
                                        // thresholds are read only when it is first seen, so a
                                        // repeated enumeration reply sends no new reads.
                                        if (!this.PwrSuppliesTh.ContainsKey((Int32)pwrsrc))
                                        {                                 
                                            // Example: a reply for the primary source with count 3
                                            // adds an entry with three zero values and sends
                                            // threshold reads for indexes 0, 1 and 2.
                                            this.PwrSuppliesTh.Add((Int32)pwrsrc, new PwrSupplyTh(_endianness, pwrsrc, thCount));
                                            for (int i = 0; i < thCount; i++)
                                            {
                                                this.SendCmd_ReadPwrSupplyTh(pwrsrc, i);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new MsgPayloadDataException("Pwr supplies enum: invalid pwr supply source.");
                                    }
                                }
                                else
                                { 
                                    throw new MsgPayloadSizeException("Pwr supplies enum: invalid payload data length.");
                                }
                                break;
                            case NETv2Msg.SubCmd.PWR_SUPPLY_TH:
                                // Byte 1 selects the supply entry; PwrSupplyTh then reads its own
                                // 9-byte block from byte 2.
                                if (msg.PayloadSize >= 2)
                                {
                                    int index = (Int32)msg.Payload[1];
                                    // The index is checked against the dictionary count, not its
                                    // keys. This is only right when the keys are 0..Count-1.
                                    if (index < this.PwrSuppliesTh.Count)
                                    {
                                        this.PwrSuppliesTh[index].SetFromPayload(msg.Payload, 2);
                                    }
                                    else
                                    {
                                        throw new MsgPayloadSizeException("Pwr supplies th: invalid pwr supply index.");
                                    }
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Pwr supplies th: invalid payload data length.");
                                }
                                break;
                            case NETv2Msg.SubCmd.PWR_SUPPLY_SHARE:
                                // Exactly two bytes; any nonzero byte 1 marks the supplies as
                                // shared.
                                if (msg.PayloadSize == 2)
                                {
                                    this.IsPwrSupplyShared = msg.Payload[1] != 0;
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Pwr supplies shared: invalid payload data length.");
                                }
                                break;

                            default:
                                ret = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.ALARM:
                        if(msg.SubCommand == NETv2Msg.SubCmd.ALARM_ENABLE)
                        {
                            // The enable state comes from byte 2; it lands in this one flag
                            // because the high optical power alarm is the only alarm whose enable
                            // this class reads.
                            this.HighOpticalPwrAlarmEnabled.SetFromPayload(msg.Payload, 2);
                        }
                        else
                        {
                            ret = false;
                        }
                        break;

                    default:
                        ret = false;
                        break;
                }
            }
            else
            {
                // The error is reported with ParseError.NONE because the payload was not parsed at
                // all.
                base.OnErrorResponse(msg, Msg.ParseError.NONE, null);
                // Even if the config read fails, Who is still sent during channel identity
                // browsing so the browse can finish.
                if ((msg.Command == NETv2Msg.Cmd.CONFIG) 
                    && (this._browseData.Browsing == true) 
                    && (this._browseData.Mode == WDevice.BrowsingMode.ChannelIdentity))
                {
                    this.SendCmd_ReadWho();
                }

            }

            // False sends the message on to base.HandleRxMsg; true means this processor used it,
            // even if only to acknowledge it.
            return ret;
        }

        /// <summary>
        /// Every wrapper casts _sender to NetV2CmdSender, which the Sender setter creates; these
        /// only queue commands, and replies come back through HandleRxMsg.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        /// <summary>
        /// The name size from the Name object built with NAME_SIZE is passed so the sender can fit
        /// the text to the field.
        /// </summary>
        public void SendCmd_WriteName(String name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadStatusEx(TxPriorityLevel priority)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatusEx(priority);
        }

        /// <summary>
        /// The overload without arguments uses Medium priority.
        /// </summary>
        public void SendCmd_ReadStatusEx()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatusEx(TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplay();
        }

        public void SendCmd_WriteDisplay(Byte timeout, Byte contrast)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteDisplay(timeout, contrast);
        }

        public void SendCmd_WriteMessage(String text)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteMessage(text);
        }

        /// <summary>
        /// OnNodeOpened uses this to send the host's remote IP on Ethernet connections.
        /// </summary>
        public void SendCmd_WriteIp(String ip)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteIp(ip);
        }

        public void SendCmd_ReadTemp()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTemp();
        }

        public void SendCmd_ReadVoltages()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadVoltages();
        }

        public void SendCmd_ReadAllOptConnections(OpticalConnection.View view)
        {
            // Components, internal connectors, external connectors and connections are requested
            // in that order: 8 + 24 + 8 + 32 = 72 requests for one view.
            for (int i = 0; i < OpticalConnection.COMPONENT_NUM; i++)
            {
                SendCmd_ReadOptComponent(view, i);
            }
            for (int i = 0; i < OpticalConnection.INT_CONNECTOR_NUM; i++)
            {
                SendCmd_ReadOptConnector(view, OpticalConnection.ConnectorType.Internal, i);
            }
            for (int i = 0; i < OpticalConnection.EXT_CONNECTOR_NUM; i++)
            {
                SendCmd_ReadOptConnector(view, OpticalConnection.ConnectorType.External, i);
            }
            for (int i = 0; i < OpticalConnection.CONNECTION_NUM; i++)
            {
                SendCmd_ReadOptConnection(view, i);
            }
        }

        public void SendCmd_ReadOptConnection(OpticalConnection.View view, int index)
        {
            // Only the upper bound is checked, so a negative index is passed through.
            if (index < OpticalConnection.CONNECTION_NUM)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadOptConnection((int)view, index);
            }
            else
                throw new InvalidParamException("Invalid connection index.");
        }

        /// <summary>
        /// Each connector type has its own bound, 24 internal and 8 external; an unknown type
        /// throws before anything is sent.
        /// </summary>
        public void SendCmd_ReadOptConnector(OpticalConnection.View view, OpticalConnection.ConnectorType type, int index)
        {
            switch (type)
            {
                case OpticalConnection.ConnectorType.Internal:
                    if (index < OpticalConnection.INT_CONNECTOR_NUM)
                    {
                        ((NetV2CmdSender)_sender).SendCmd_ReadOptConnector((int)view, (int)type, index);
                    }
                    else
                        throw new InvalidParamException("Invalid internal connector index.");
                    break;
                case OpticalConnection.ConnectorType.External:
                    if (index < OpticalConnection.EXT_CONNECTOR_NUM)
                    {
                        ((NetV2CmdSender)_sender).SendCmd_ReadOptConnector((int)view, (int)type, index);
                    }
                    else
                        throw new InvalidParamException("Invalid external connector index.");
                    break;
                default:
                    throw new InvalidParamException("Invalid connector type.");
            }
        }

        public void SendCmd_ReadOptComponent(OpticalConnection.View view, int index)
        {
            // Same upper-bound-only check as the connection read, against the 8 component slots.
            if (index < OpticalConnection.COMPONENT_NUM)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadOptComponent((int)view, index);
            }
            else
                throw new InvalidParamException("Invalid external optical component index.");
        }

        public void SendCmd_ReadDateTime()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDateTime();
        }

        /// <summary>
        /// The write takes a DeviceDateTime, the same type the DATE_TIME reply fills.
        /// </summary>
        public void SendCmd_WriteDateTime(DeviceDateTime dt)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteDateTime(dt);
        }

        public void SendCmd_ReadWorkTime()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWorkTime();
        }

        public void SendCmd_SaveParam()
        {
            ((NetV2CmdSender)_sender).SendCmd_SaveParam();
        }

        public override void SaveAllParameters()
        {
            // The main processor saves first, then each configured channel; empty slots are
            // skipped.
            this.SendCmd_SaveParam();
            foreach (OpticalCh ch in this.OpticalChannels)
            {
                if (ch != null)
                {
                    ch.SendCmd_SaveParam();
                }
            }
        }

        /// <summary>
        /// The type selects which event memory is read; ExecBrowse uses the alarm memory's own
        /// type.
        /// </summary>
        public void SendCmd_EvMemRead(EvMem.Type type, int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_EvMemRead(type, index);
        }

        /// <summary>
        /// Erases every record of the given memory type on the unit; the local records are left as
        /// they are until read again.
        /// </summary>
        public void SendCmd_EvMemEraseAll(EvMem.Type type)
        {
            ((NetV2CmdSender)_sender).SendCmd_EvMemEraseAll(type);
        }

        public void SendCmd_ReadAutoStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAutoStatus();
        }

        public void SendCmd_WriteAutoStatus(Boolean enabled, int ms)
        {
            // Auto status is never turned off through a slave manager connection; that request is
            // dropped without a send.
            if (!enabled && this._device.IsConnectedThroughSlaveManager) 
            {
                return;
            }

            ((NetV2CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void SendCmd_WriteRemoteLock(Boolean enabled)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRemoteLock(enabled);
        }
        public void SendCmd_ReadRemoteLock()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRemoteLock();
        }

        public void SendCmd_ReadFanModConnected()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadFanModConnected();
        }

        public void SendCmd_WriteFanModConnected(bool connected)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteFanModConnected(connected);
        }

        public void SendCmd_ReadPwrSupplyEnum(PwrSupplySrc src)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPwrSupplyEnum((int)src);
        }

        /// <summary>
        /// The source is sent as its integer value; the reply is matched back by supply index in
        /// the PWR_SUPPLY_TH handler.
        /// </summary>
        public void SendCmd_ReadPwrSupplyTh(PwrSupplySrc src, int th)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPwrSupplyTh((int)src, th);
        }

        public void SendCmd_WritePwrSupplyAlarmTh(PwrSupplySrc src, int th, double value)
        {       
            // Only enumerated sources can be written, because their Step is needed to convert the
            // value.
            if (this.PwrSuppliesTh.ContainsKey((Int32)src))
            {
                // This reverses the read scaling: value / (1/raw) = value * raw. Example: 12.0
                // with Step 0.01 gives 1200. The cast to UInt16 wraps values outside 0..65535.
                value = Math.Round(value / this.PwrSuppliesTh[(Int32)src].Step);
                ((NetV2CmdSender)_sender).SendCmd_WritePwrSupplyTh((int)src, th, (UInt16)value);
            }
            else
            {
                throw new InvalidParamException("Invalid power supply source.");
            }
        }

        public void SendCmd_ReadPwrSupplyShare()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPwrSupplyShare();
        }

        public void SendCmd_WritePwrSupplyShare(bool share)
        {
            ((NetV2CmdSender)_sender).SendCmd_WritePwrSupplyShare(share);
        }

        public void SendCmd_ReadCurrents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadCurrents();
        }

        /// <summary>
        /// When the alarm is unsupported, or APPVER has not arrived yet, this sends nothing and
        /// raises no error.
        /// </summary>
        public void SendCmd_ReadEnableHiOpticalPwr()
        {
            if (this.IsHighOpticalPwrAlarmSupported)
            {
                ((NetV2CmdSender)_sender).SendCmd_AlarmReadEnabled((int)AlarmIndex.HighOpticPwr);
            }
        }

        public void SendCmd_WriteEnableHiOpticalPwr(bool enable)
        {
            if (this.IsHighOpticalPwrAlarmSupported)
            { 
                ((NetV2CmdSender)_sender).SendCmd_AlarmWriteEnabled((int)AlarmIndex.HighOpticPwr, enable); 
            }
        }

        /// <summary>
        /// Gated the same way on IsPowerModuleSupported; both reads and writes are dropped below
        /// firmware 1.8-rc4 or before APPVER.
        /// </summary>
        public void SendCmd_ReadPowerModuleEnabled()
        {
            if (this.IsPowerModuleSupported)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadPowerModuleEnabled();
            }
        }
        public void SendCmd_WritePowerModuleEnabled(bool enabled)
        {
            if (this.IsPowerModuleSupported)
            {
                ((NetV2CmdSender)_sender).SendCmd_WritePowerModuleEnabled(enabled);
            }
        }
        #endregion

        #region Browse/Device Data Update
		
		/// <summary>
		/// Threshold reads cover only the supplies already in PwrSuppliesTh; on the first identity
		/// browse the dictionary is filled later, and those reads are sent by the enumeration
		/// replies instead.
		/// </summary>
		private void BrowseMainUserData()
        {
            this.SendCmd_ReadName();
            this.SendCmd_ReadDisplay();
            this.SendCmd_ReadEnableHiOpticalPwr();
            foreach (PwrSupplyTh supply in this.PwrSuppliesTh.Values)
            {
                for (int i = 0; i < supply.Value.Count; i++)
                    {
                         this.SendCmd_ReadPwrSupplyTh(supply.PwrSupply, i);
                    }
            }
            this.SendCmd_ReadPwrSupplyShare();
			// Status holds the last STATUS_EXT reply, so before the first one this flag is false
			// and the power module settings are not read.
			if (Status.PowerModuleDataValid)
            {
                PowerModule.BrowseUserSettings();
            }
		}
		
        /// <summary>
        /// Queues the reads for the current browsing mode; the browse ends either here with Who or
        /// later from the Config reply handler.
        /// </summary>
        protected override void ExecBrowse()
        {
            Boolean endBrowse = true;

            // The node is opened with the browse password for every mode except peripheral data.
            if (_browseData.Mode != WDevice.BrowsingMode.GetPeripheralData)
                this.SendCmd_Open(_browseData.Password, "");

            // The base browse runs after the open command, so its requests follow the open in the
            // send queue.
            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                #region identity
                case WDevice.BrowsingMode.GetIdentity:

                    // With no product version there is nothing to browse, so the device is marked
                    // ready and Who is sent at once.
                    if (_device.ProductVer == null)
                    {
                        // The mode is changed to DeviceReady and endBrowse stays true, so Who is
                        // sent at the end of this method.
                        _browseData.Mode = WDevice.BrowsingMode.DeviceReady;
                    }
                    else
                    {
                        PwrSupplySrc pwrSrc;
                        // Every supply source is enumerated first. Threshold reads then follow
                        // from the enumeration replies.
                        for (pwrSrc = PwrSupplySrc.Pri; pwrSrc < PwrSupplySrc.NUM; pwrSrc++)
                        {
                            this.SendCmd_ReadPwrSupplyEnum(pwrSrc);
                        }

                        this.BrowseMainUserData();
                        this.SendCmd_ReadConfig();
                        this.SendCmd_ReadTemp();
                        this.SendCmd_ReadVoltages();
						this.SendCmd_ReadErrors();
						this.SendCmd_ReadRemoteLock();
                        SendCmd_ReadFanModConnected();
                        SendCmd_ReadPowerModuleEnabled();
                        this.SendCmd_ReadCurrents();

                        // Only the factory view is requested, since the OPT_CON handler decodes
                        // only that view.
                        this.SendCmd_ReadAllOptConnections(OpticalConnection.View.Factory);

                        this.SendCmd_ReadDateTime();
                        this.SendCmd_ReadWorkTime();
                        // One read per alarm record, by index, from 0 up to MaxCount - 1.
                        for (int i = 0; i < this.AlarmEvents.MaxCount; i++)
                        {
                            SendCmd_EvMemRead(this.AlarmEvents.MemType, i);
                        }
                        // The browse ends later, from the Config reply handler, which sends Who.
                        endBrowse = false;
                    }
                    break;
                #endregion
                #region channel identity
                case WDevice.BrowsingMode.ChannelIdentity:
                    // Only config and name are read here; the per-channel reads and Who follow
                    // from the Config reply, or from its error reply.
                    this.SendCmd_ReadConfig();
                    this.SendCmd_ReadName();
                    endBrowse = false;
                    break;
                #endregion
            }

            if (endBrowse)
            {
                this.SendCmd_ReadWho();
            }
        }

        /// <summary>
        /// Makes the base activity report public with the same arguments.
        /// </summary>
        public void OnActivity(Int32 percentage, String msg)
        {
            base.OnActivity(percentage, msg);
        }
        #endregion

        #region Connection
        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            // Over TCP, the device is told the remote IP before the base open handling runs.
            if (((IDeviceConnection)_device).ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet)
            {
                SendCmd_WriteIp(((IDeviceConnection)_device).ConnectionData.Eth.RemoteIP.ToString());
            }

            // Base open handling runs after the IP write, so the IP command is queued first.
            base.OnNodeOpened(sender, e);
        }
        #endregion

        #region Upgrade
        /// <summary>
        /// Returns the upgrader built in the constructor, which this processor feeds with
        /// bootloader replies.
        /// </summary>
        public IFwUpdater FwUpdateManager
        {
            get
            {
                return _upgrader;
            }
        }
        #endregion

        #region Blinking
        /// <summary>
        /// Blinking and its state are handled by the blinker over the main command sender.
        /// </summary>
        public void Blink(bool on)
        {
            Blinker.Blink(on);
        }

        public void GetBlink()
        {
            Blinker.GetBlink();
        }

        /// <summary>
        /// Whether blinking works depends on the version the blinker was given, so this can change
        /// once APPVER is decoded.
        /// </summary>
        public bool IsBlinkSupportedByTarget
        {
            get
            {
                return Blinker.IsBlinkSupportedByTarget;
            }
        }

        public bool IsBlinking
        {
            get
            {
                return Blinker.IsBlinking;
            }
        }
        #endregion


        /// <summary>
        /// Codes are the AlarmIndex values; the description comes from the static table filled in
        /// the static constructor.
        /// </summary>
        public String GetAlarmDescription(Int32 code)
        {
            String description;
            // Unknown codes are logged and return an empty description instead of throwing.
            if (AlarmsCollection.ContainsKey(code))
            {
                description = AlarmsCollection[code].Description;
            }
            else
            {
                // The log line names the commercial model and serial so the unknown code can be
                // traced to a unit.
                Log.AddToLog($"{WDevice.GetCommercialName(_device.DeviceModel)} [{_device.Serial.ToString()}] can't find device alarm code {code}.");
                description = "";
            }
            return description;
        }

        #region ISender
        /// <summary>
        /// Setter only; a null value is ignored and the earlier senders stay in place.
        /// </summary>
        public override Sender Sender
        {
            set 
            {
                if(value != null)
                {
                    // Each submodule gets its own sender, bound to its own address in _ad. The
                    // blinker shares the main sender.
                    this._sender = new NetV2CmdSender(value, _ad[0], this._endianness, false);
                    this.FanModule.Sender = new NetV2CmdSender(value, _ad[FAN_MOD_AD], this._endianness, false);
                    this.PowerModule.Sender = new NetV2CmdSender(value, _ad[PWR_MOD_AD], this._endianness, false);
                    // The blinker reuses the main sender object instead of getting one of its own.
                    this.Blinker.Sender = this._sender;
                }
            }
        }

        #endregion

        #region Accessors
        /// <summary>
        /// Null until the first APPVER reply.
        /// </summary>
        public Version AppVersion
        {
            get
            {
                return _verApp;
            }
        }
        /// <summary>
        /// Returns the live list; its slots change on each Config reply.
        /// </summary>
        public List<OpticalCh> OpticalChannels
        {
            get
            {
                return _optCh;
            }
        }
        #endregion
        #endregion

        #region public class definitions
        /// <summary>
        /// Main status flags from three bytes. Example: a first byte of 0x0C sets ErrorsPending and
        /// EventsPending, which makes DecodeRxMsg request both Errors and Events.
        /// </summary>
        public class MainStatus : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 3;
            public Boolean EventsPending { get; private set; }
            public Boolean ErrorsPending { get; private set; }
            public Boolean BootFailed { get; private set; }
            public Boolean Locked { get; private set; }
            public Boolean FanModuleDataValid { get; private set; }
            public Boolean FanModuleAlarm { get; private set; }
            public Boolean PRI { get; private set; }
            public Boolean SEC { get; private set; }
            public Boolean PriAlarm { get; private set; }
            public Boolean SecAlarm { get; private set; }
            public Boolean OverTemp { get; private set; }
            public Boolean LedAlarmRed { get; private set; }
            public Boolean LedAlarmYellow { get; private set; }
            public bool PowerModuleDataValid { get; private set; }
            public MainStatus() { }
            /// <summary>
            /// A null payload is reported as a size error; bytes past the first three are left for
            /// the channel blocks.
            /// </summary>
            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("MainStatus: null payload data.");
                // The main status is 3 bytes, and each one is a set of bit flags.
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("MainStatus: invalid payload data length.");

                Byte modelStatus = data[index];
                // Byte 0, bits 0 to 7: boot failed, locked, errors pending, events pending, fan
                // module data valid, fan module alarm, PRI and SEC.
                BootFailed = (modelStatus & 0x01) != 0;
                Locked = (modelStatus & 0x02) != 0;
                ErrorsPending = (modelStatus & 0x04) != 0;
                EventsPending = (modelStatus & 0x08) != 0;
                FanModuleDataValid = (modelStatus & 0x10) != 0;
                FanModuleAlarm = (modelStatus & 0x20) != 0;
                PRI = (modelStatus & 0x40) != 0;
                SEC = (modelStatus & 0x80) != 0;

                modelStatus = data[index+1];
                // Byte 1 bits 0 to 3. Example: 0x08 sets only PowerModuleDataValid, which triggers
                // the one-time power module browse.
                PriAlarm = (modelStatus & 0x01) != 0;
                SecAlarm = (modelStatus & 0x02) != 0;
                OverTemp = (modelStatus & 0x04) != 0;
                PowerModuleDataValid = (modelStatus & 0x08) != 0;

                modelStatus = data[index + 2];
                // Byte 2 holds the two front LED alarm colours in bits 0 and 1.
                LedAlarmRed = (modelStatus & 0x01) != 0;
                LedAlarmYellow = (modelStatus & 0x02) != 0;

            }
        }

        /// <summary>
        /// The 12 base bytes are channel types in bytes 0-3, validation flags in 4-7 and band pass
        /// filter flags in 8-11; optional extended fields follow.
        /// </summary>
        public class Config : DeviceData, ISetFromPayload
        {
            /// <summary>
            /// PAYLOAD_SIZE_EXT is 12 + 1 + 2 + 1, the base block plus hardware type, boards and
            /// out.
            /// </summary>
            internal const int PAYLOAD_SIZE = 12;
            internal const int PAYLOAD_SIZE_EXT = 16;

            public ChType[] Type { get; private set; }
            public Boolean[] Validated { get; private set; }
            public Boolean[] BandPassFilter { get; private set; }
            public Byte HWType { get; private set; }
            public UInt16 Boards { get; private set; }
            public Byte Out { get; private set; }
            public InternalFilter IntFilter1 { get; private set; }
            public InternalFilter IntFilter2 { get; private set; }

            /// <summary>
            /// The three per-channel arrays have CHANNELS_NUM entries and are overwritten in place
            /// by each parse.
            /// </summary>
            public Config(WDevice.Endianness endiannes) : base(endiannes)
            {
                Type = new ChType[FSProc.CHANNELS_NUM];
                Validated = new Boolean[FSProc.CHANNELS_NUM];
                BandPassFilter = new Boolean[FSProc.CHANNELS_NUM];

                // These are the default frequency ranges. A long enough Config payload overwrites
                // them.
                IntFilter1 = new InternalFilter(endiannes);
                IntFilter1.MinFreq = 150;
                IntFilter1.MaxFreq = 840;

                IntFilter2 = new InternalFilter(endiannes);
                IntFilter2.MinFreq = 470;
                IntFilter2.MaxFreq = 840;
            }

            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Config: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");

                // Type byte 0 is RX, 1 is TX, anything else Invalid. Example: bytes 00 01 FF 00
                // give RX, TX, Invalid, RX.
                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    Byte type = data[index + i];
                    switch (type)
                    {
                        case 0x00:
                            Type[i] = ChType.RX;
                            break;

                        case 0x01:
                            Type[i] = ChType.TX;
                            break;

                        default:
                            Type[i] = ChType.Invalid;
                            break;
                    }
                }

                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    // Any nonzero byte counts as validated; the Config handler builds a channel
                    // object only for validated slots.
                    Validated[i] = (data[index + 4 + i] != 0);
                }
                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    BandPassFilter[i] = (data[index + 8 + i] != 0);
                }

                // Extended config bytes (hardware type, boards, out) come only after the 12 base
                // bytes. The internal filter data needs 8 more bytes after those.
                if (data.Length - index > PAYLOAD_SIZE)
                {
                    // index is moved past the base block and then advanced by each extractor
                    // through the ref argument.
                    index += PAYLOAD_SIZE;
                    HWType = ExtractUInt8(data, ref index);
                    Boards = ExtractUInt16(data, ref index);
                    Out = ExtractUInt8(data, ref index);

                    // The two filters are read only when both 4-byte blocks are present; otherwise
                    // the constructor defaults stay.
                    if(data.Length - index >= 4 + 4)
                    {
                        IntFilter1.SetFromPayload(data, index);
                        index += 4;
                        IntFilter2.SetFromPayload(data, index);
                    }
                }
           }
        }
        /// <summary>
        /// Temperatures are signed bytes; Values has the main board value plus one per channel
        /// slot.
        /// </summary>
        public class Temperature : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 6 + 1;
            public const SByte INVALID_TEMP = -128;

            public SByte[] Values { get; private set; }
            public SByte FanModuleTempIn { get; private set; }
            public SByte FanModuleTempOut { get; private set; }

            public Temperature()
            {
                Values = new SByte[FSProc.CHANNELS_NUM + 1];
            }

            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Temperature: null payload data.");
                // The payload must be exactly 7 bytes: the main temperature, four channel
                // temperatures and two fan module temperatures.
                if (data.Length != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Temperature: invalid payload data length.");

                for (int i = 0; i < Values.Length; i++)
                {
                    // Each byte is read as signed, so 0xFF gives -1 and 0x80 gives -128.
                    Values[i] = (SByte)data[index + i];
                }
                // The fan module temperatures follow the five channel/main values at fixed offsets
                // 5 and 6. These offsets ignore index, so they are only right when index is 0.
                FanModuleTempIn = (SByte)data[Values.Length];
                FanModuleTempOut = (SByte)data[Values.Length + 1];
            }
        }
        /// <summary>
        /// Six signed millivolt words in a fixed order: DC primary, DC secondary, +12 V, +5 V
        /// digital, +5 V analog and -5 V.
        /// </summary>
        public class Voltages : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 12;

            public double DcPri { get; private set; }
            public double DcSec { get; private set; }
            public double Pos12Raw { get; private set; }
            public double Pos5Dig { get; private set; }
            public double Pos5Ana { get; private set; }
            public double Neg5Raw { get; private set; }

            public Voltages(WDevice.Endianness endianness) : base(endianness)
            {
            }

            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Voltages: null payload data.");
                // Exactly 12 bytes are accepted, so index is in practice 0.
                if (data.Length != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Voltages: invalid payload data length.");

                // The reversal changes the payload buffer itself. Each of the six fields is a
                // signed 16-bit value in millivolts, so 12000 reads as 12.0.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                    Array.Reverse(data, index + 8, 2);
                    Array.Reverse(data, index + 10, 2);
                }

                // Example: a word of -5000 in the last slot gives Neg5Raw = -5.0.
                this.DcPri = BitConverter.ToInt16(data, index) / 1000.0;
                this.DcSec = BitConverter.ToInt16(data, index + 2) / 1000.0;
                this.Pos12Raw = BitConverter.ToInt16(data, index + 4) / 1000.0;
                this.Pos5Dig = BitConverter.ToInt16(data, index + 6) / 1000.0;
                this.Pos5Ana = BitConverter.ToInt16(data, index + 8) / 1000.0;
                this.Neg5Raw = BitConverter.ToInt16(data, index + 10) / 1000.0;
            }
        }
        /// <summary>
        /// Fixed tables for one view of the optical layout: 32 connections, 24 internal connectors,
        /// 8 external connectors and 8 components. Each reply updates one entry, chosen by
        /// subcommand and index.
        /// </summary>
        public class OpticalConnection : DeviceData, ISetFromPayload
        {
            #region public types
            public enum View
            { 
                Factory,
                User
            };
            public enum ConnectorType
            { 
                Internal,
                External
            };
            #endregion
            #region public Consts
            public const int CONNECTION_NUM = 32;
            public const int INT_CONNECTOR_NUM = 24;
            public const int EXT_CONNECTOR_NUM = 8;
            public const int COMPONENT_NUM = 8;
            #endregion
            #region public Properties
            public List<Connection> Connections { get; private set; }
            public List<InternalConnector> InternalConnectors { get; private set; }
            public List<ExternalConnector> ExternalConnectors { get; private set; }
            public List<Component> Components { get; private set; }
            #endregion
            #region Constructor
            public OpticalConnection(WDevice.Endianness endianness) : base(endianness)
            {
                this.Connections = new List<Connection>();
                // Every slot is created up front, so a reply for any valid index can be stored
                // without allocation, and unread slots keep their empty defaults.
                for (int i = 0; i < OpticalConnection.CONNECTION_NUM; i++)
                {
                    this.Connections.Add(new Connection());
                }
                this.InternalConnectors = new List<InternalConnector>();
                for (int i = 0; i < OpticalConnection.INT_CONNECTOR_NUM; i++)
                {
                    this.InternalConnectors.Add(new InternalConnector(endianness));
                }
                this.ExternalConnectors = new List<ExternalConnector>();
                for (int i = 0; i < OpticalConnection.EXT_CONNECTOR_NUM; i++)
                {
                    this.ExternalConnectors.Add(new ExternalConnector(endianness));
                }
                this.Components = new List<Component>();
                for (int i = 0; i < OpticalConnection.COMPONENT_NUM; i++)
                {
                    this.Components.Add(new Component());
                }
            }
            #endregion
            #region public Methods
            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("OpticalConnection: null payload data.");
                if (data.Length - index < 1)
                    throw new MsgPayloadSizeException("OpticalConnection: invalid payload data length.");

                int subject;
                // The subcommand is read from byte 0 of the whole payload, not from index.
                switch ((NETv2Msg.SubCmd)data[0])
                {
                    case NETv2Msg.SubCmd.OPT_CON_CONNECTION:
                        // A connection needs an index byte plus the 4-byte Src/Dst pair, so more
                        // than 4 bytes are needed.
                        if (data.Length - index > Connection.PAYLOAD_SIZE)
                        {
                            // The first byte at index is the connection number and the Src/Dst
                            // pair starts at the next byte.
                            subject = (Int32)data[index];
                            if (subject < OpticalConnection.CONNECTION_NUM)
                            {
                                this.Connections[subject].SetFromPayload(data, index + 1);
                            }
                            else
                            {
                                throw new MsgPayloadDataException("OpticalConnection.Connection: invalid connection index.");
                            }
                        }
                        else
                        {
                            throw new MsgPayloadSizeException("OpticalConnection.Connection: invalid payload data length.");
                        }
                        break;
                    case NETv2Msg.SubCmd.OPT_CON_CONNECTOR_DESCR:
                        // The size check uses the component size, 8, so more than 8 bytes are
                        // needed; the connector class then checks its own full block length.
                        if (data.Length - index > Component.PAYLOAD_SIZE)
                        {
                            // Byte index is the connector type (0 internal, 1 external), byte
                            // index + 1 its number, and the block starts at index + 2.
                            switch ((ConnectorType)data[index])
                            {
                                case ConnectorType.Internal:
                                    subject = (Int32)data[index + 1];
                                    if (subject < OpticalConnection.INT_CONNECTOR_NUM)
                                    {
                                        this.InternalConnectors[subject].SetFromPayload(data, index + 2);
                                    }
                                    else
                                    {
                                        throw new MsgPayloadDataException("OpticalConnection.Connector: invalid internal connector index.");
                                    }
                                    break;
                                case ConnectorType.External:
                                    subject = (Int32)data[index + 1];
                                    if (subject < OpticalConnection.EXT_CONNECTOR_NUM)
                                    {
                                        this.ExternalConnectors[subject].SetFromPayload(data, index + 2);
                                    }
                                    else
                                    {
                                        throw new MsgPayloadDataException("OpticalConnection.Connector: invalid external connector index.");
                                    }
                                    break;
                                default:
                                    throw new MsgPayloadDataException("OpticalConnection.Connector: invalid connector type.");

                            }
                        }
                        else
                        {
                            throw new MsgPayloadSizeException("OpticalConnection.Component: invalid payload data length.");
                        }
                        break;
                    case NETv2Msg.SubCmd.OPT_CON_COMPONENT:
                        // Component number at index, 8-byte description after it.
                        if (data.Length - index > Component.PAYLOAD_SIZE)
                        {
                            subject = (Int32)data[index];
                            if (subject < OpticalConnection.COMPONENT_NUM)
                            {
                                this.Components[subject].SetFromPayload(data, index + 1);
                            }
                            else
                            {
                                throw new MsgPayloadDataException("OpticalConnection.Component: invalid component index.");
                            }
                        }
                        else
                        {
                            throw new MsgPayloadSizeException("OpticalConnection.Component: invalid payload data length.");
                        }
                        break;
                    default:
                        // Unknown subcommands are ignored without an error.
                        break;
                }

            }
            #endregion

            #region inner classes definitions
            /// <summary>
            /// One link between two nodes; each node is a type byte and an index byte, 4 bytes in
            /// all.
            /// </summary>
            public class Connection : ISetFromPayload
            {
                #region public types
                public enum Type { OptCh = 0x00, IntConn = 0x01, ExtConn = 0x02, None = 0xFF };
                #endregion
                #region public Properties
                public Node Src { get; private set; }
                public Node Dst { get; private set; }
                #endregion
                #region Constructor
                public Connection()
                {
                    this.Src = new Node();
                    this.Dst = new Node();
                }
                #endregion
                #region public Methods
                public void SetFromPayload(Byte[] data, int index)
                {
                    if (data.Length - index < PAYLOAD_SIZE)
                    { throw new MsgPayloadSizeException("Connection.Node: invalid payload data length."); }

                    this.Src.SetFromPayload(data, index);
                    this.Dst.SetFromPayload(data, index + Node.PAYLOAD_SIZE);
                }
                #endregion
                #region inner class
                public class Node : ISetFromPayload
                {
                    #region public Properties
                    public Type Type { get; private set; }
                    public int Index { get; private set; }
                    #endregion

                    #region public Methods
                    public void SetFromPayload(Byte[] data, int index)
                    {
                        if (data.Length - index < PAYLOAD_SIZE)
                        {
                            throw new MsgPayloadSizeException("Connection.Node: invalid payload data length.");
                        }

                        // The byte is cast without a range check; values other than 0, 1, 2 and
                        // 0xFF give unnamed Type values.
                        this.Type = (Type)data[index];
                        this.Index = (Int32)data[index + 1];

                    }
                    #endregion
                    #region Constructor
                public Node() { }
                #endregion
                    #region Consts
                    internal const int PAYLOAD_SIZE = 2;
                    #endregion
                }
                #endregion

                #region Consts
                internal static int PAYLOAD_SIZE = 4;
                #endregion
            }
            /// <summary>
            /// Common 14-byte connector block: 8 description bytes, then 16-bit attenuation in
            /// tenths, 16-bit wavelength and a 16-bit field holding half band and direction.
            /// </summary>
            public abstract class ConnBase : DeviceData, ISetFromPayload
            {
                #region public types
                public enum Dir { InOut, In, Out }
                #endregion
                #region public Properties
                public Name Description { get; private set; }
                public Double Attenuation { get; private set; }
                public int Wavelength { get; private set; }
                public int HalfBand { get; private set; }
                public Dir Direction { get; private set; }
                #endregion
                #region Constructor
                public ConnBase(WDevice.Endianness endianness) : base(endianness)
                {
                    Description = new Name(8);
                }
                #endregion
                #region public Methods
                /// <summary>
                /// Subclasses hide this with new and call it as base.SetFromPayload; a call through
                /// a ConnBase reference runs only this common part.
                /// </summary>
                public void SetFromPayload(Byte[] data, int index)
                {
                    // Parse errors are logged and swallowed here, so the fields may be left partly
                    // updated.
                    try
                    {
                        if (data.Length - index < PAYLOAD_SIZE)
                        {
                            throw new MsgPayloadSizeException("Connection.Node: invalid payload data length.");
                        }

                        this.Description.SetFromPayload(data, index);
                        if (WDevice.NeedArrayReverse(_endianness))
                        {
                            // The bytes are swapped in place in the caller's payload, so parsing
                            // the same buffer twice would flip them back.
                            Array.Reverse(data, index + 8, 2);
                            Array.Reverse(data, index + 8 + 2, 2);
                        }
                        // Example: a raw attenuation of 35 gives 3.5.
                        this.Attenuation = BitConverter.ToInt16(data, index + 8) * 0.1;
                        this.Wavelength = (Int32)BitConverter.ToInt16(data, index + 8 + 2);
                        // Only the low two bits of the high byte are kept for the half band. The
                        // top two bits of the last byte are read separately as the direction.
                        Byte[] raw = new Byte[2] { data[index + 8 + 4], (Byte)(data[index + 8 + 5] & 0x03) };
                        if (WDevice.NeedArrayReverse(_endianness))
                        {
                            Array.Reverse(raw, 0, 2);
                        }
                        // Example with no reversal needed: last two bytes 0x2C 0x41 give half band
                        // 0x012C = 300 and direction 0x41 >> 6 = 1, Dir.In.
                        this.HalfBand = (Int32)BitConverter.ToInt16(raw, 0);
                        // Direction is in the top two bits of the last byte of the 14-byte block
                        // (offset 13), so it is 0 to 3. Only 0 to 2 are named in Dir.
                        this.Direction = (Dir)(data[index + PAYLOAD_SIZE - 1] >> 6);

                    }
                    catch (Exception e)
                    {
                        Log.TraceException(e, "");
                    }
                }
                #endregion
                #region Consts
                public const int DESCR_SIZE = 8;
                internal const int PAYLOAD_SIZE = 14;
                #endregion
            }
            /// <summary>
            /// Adds two bytes after the common block: the component index at offset 14 and the port
            /// at offset 15.
            /// </summary>
            public class InternalConnector : ConnBase, ISetFromPayload
            {
                #region public Properties
                public int ComponentIndex { get; private set; }
                public int Port { get; private set; }
                #endregion
                #region Constructor
                public InternalConnector(WDevice.Endianness endianness) : base(endianness) { }
                #endregion
                #region public Methods
                public new void SetFromPayload(Byte[] data, int index)
                {
                    // An internal connector adds the component index and port after the 14-byte
                    // common block.
                    if (data.Length - index < PAYLOAD_SIZE)
                        throw new MsgPayloadSizeException("InternalConnector: invalid payload data length.");

                    // The 16-byte check above already covers the base's 14-byte check, and any
                    // base parse error is swallowed there before these two bytes are read.
                    base.SetFromPayload(data, index);
                    this.ComponentIndex = (Int32)data[index + ConnBase.PAYLOAD_SIZE];
                    this.Port = (Int32)data[index + ConnBase.PAYLOAD_SIZE + 1];
                }
                #endregion
                #region Consts
                internal const int PAYLOAD_SIZE = 16;
                public const int COMMON_PORT = 0;
                #endregion
            }
            /// <summary>
            /// Uses only the common 14-byte block; its method just forwards to the base.
            /// </summary>
            public class ExternalConnector : ConnBase, ISetFromPayload
            {
                #region Constructor
                public ExternalConnector(WDevice.Endianness endianness) : base(endianness) { }
                #endregion
                #region public Methods
                public new void SetFromPayload(Byte[] data, int index)
                {
                    base.SetFromPayload(data, index);
                }
                #endregion
            }
            /// <summary>
            /// An 8-byte description and nothing else.
            /// </summary>
            public class Component : ISetFromPayload
            {
                #region public Properties
                public Name Description { get; private set; }
                #endregion
                #region Constructor
                public Component()
                {
                    Description = new Name(8);
                }
                #endregion
                #region public Methods
                public void SetFromPayload(Byte[] data, int index)
                {
                    if (data.Length - index < PAYLOAD_SIZE)
                    {
                        throw new MsgPayloadSizeException("Component: invalid payload data length.");
                    }
                    this.Description.SetFromPayload(data, index);
                }
                #endregion
                #region Consts
                public const int DESCR_SIZE = 8;
                internal static int PAYLOAD_SIZE = 8;
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// One signed 16-bit raw current; MainRawPower multiplies it by the +12 V reading.
        /// </summary>
        public class Currents : DeviceData, ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 2;
            public int MainRawCurrent { get; private set; }

            public Currents(WDevice.Endianness endianness) : base(endianness)
            {
            }

            public void SetFromPayload(Byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Voltages: null payload data.");
                // The current is one 16-bit value, and the payload must be exactly 2 bytes.
                if (data.Length != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Voltages: invalid payload data length.");

                // ExtractInt16 reads at index using this object's endianness and moves index past
                // the value.
                this.MainRawCurrent = this.ExtractInt16(data, ref index);
            }
        }
        /// <summary>
        /// Thresholds of one power supply source: one set-point per threshold index, plus min, max
        /// and step shared by the source.
        /// </summary>
        public class PwrSupplyTh : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 9;
            public PwrSupplySrc PwrSupply { get; private set; }
            public List<double> Value { get; private set; }
            public double Min { get; private set; }
            public double Max { get; private set; }
            public double Step { get; private set; }

            /// <summary>
            /// All num threshold values start at 0 until their Config replies arrive.
            /// </summary>
            public PwrSupplyTh(WDevice.Endianness endianness, PwrSupplySrc src, int num) : base(endianness)
            {
                this.PwrSupply = src;
                // The list has exactly num entries, so the threshold index check in SetFromPayload
                // uses the count from the enumeration reply.
                this.Value = new List<double>(num);
                for (int i = 0; i < num; i++)
                {
                    this.Value.Add(0);
                }
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("PwrSupplyTh: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("PwrSupplyTh: invalid payload data length.");

                // Byte 0 of the block selects which threshold this reply fills.
                int thIndex = (int)(data[index]);
                // Threshold indexes outside the count given by the enumeration are rejected.
                if (thIndex < this.Value.Count)
                {
                    if (WDevice.NeedArrayReverse(_endianness))
                    {
                        // These are in-place swaps of the four 16-bit fields after the threshold
                        // index byte.
                        Array.Reverse(data, index + 1, 2);
                        Array.Reverse(data, index + 3, 2);
                        Array.Reverse(data, index + 5, 2);
                        Array.Reverse(data, index + 7, 2);
                    }
                    // Offsets 1, 3, 5 and 7 hold the set-point, min, max and step divisor, read
                    // unsigned, so values run from 0 to 65535.
                    UInt16 readSprt = BitConverter.ToUInt16(data, index + 1);
                    UInt16 readMin = BitConverter.ToUInt16(data, index + 3);
                    UInt16 readMax = BitConverter.ToUInt16(data, index + 5);
                    Double step = (Double)BitConverter.ToUInt16(data, index + 7);

                    // The raw setpoint, min and max are divided by the raw step divisor and
                    // rounded to one decimal. Example: a setpoint of 1200 with a step of 100 gives
                    // 12.0. A step of 0 gives infinity or NaN, not an exception.
                    this.Value[thIndex] = Math.Round((Double)(readSprt / step), 1);
                    // Min, Max and Step are overwritten by every threshold reply, so they hold the
                    // values from the last reply.
                    this.Min = Math.Round((Double)(readMin / step), 1);
                    this.Max = Math.Round((Double)(readMax / step), 1);
                    // Step is stored as a fraction (1/raw) so that writes can turn a user value
                    // back into raw units by dividing by Step.
                    this.Step = 1.0 / step;
                }
                else
                {
                    throw new MsgPayloadDataException("PwrSupplyTh: invalid threshold index.");
                }
            }
        }
        #endregion

        #region public enum definitions
        /// <summary>
        /// Link1 to Link4 are 0 to 3, and Count equals CHANNELS_NUM, 4.
        /// </summary>
        public enum Link
        {
            Link1,
            Link2,
            Link3,
            Link4,
            Count
        }
        #endregion

        /// <summary>
        /// Alarm descriptions are shared by every instance and filled in once, when the type is
        /// first used.
        /// </summary>
        static AlarmsCollection AlarmsCollection;
        /// <summary>
        /// Runs once before the first use of FSProc and registers one description per AlarmIndex
        /// value, 0xC0 to 0xC3.
        /// </summary>
        static FSProc()
        {
            AlarmsCollection = new AlarmsCollection();
            // Each entry is stored under its code and also carries that code, so a lookup by key
            // returns an alarm with the same number.
            AlarmsCollection.Add((Int32)AlarmIndex.HighOpticPwr, new Alarm { Code = (Int32)AlarmIndex.HighOpticPwr, Description = "Optical power overload. Damage may occur" });
            AlarmsCollection.Add((Int32)AlarmIndex.PwrModCommTimeout, new Alarm { Code = (Int32)AlarmIndex.PwrModCommTimeout, Description = "Communication timeout with power module" });
            AlarmsCollection.Add((Int32)AlarmIndex.PwrModFan, new Alarm { Code = (Int32)AlarmIndex.PwrModFan, Description = "Fan alarm on power module" });
            AlarmsCollection.Add((Int32)AlarmIndex.PwrModOverTemp, new Alarm { Code = (Int32)AlarmIndex.PwrModOverTemp, Description = "Temperature alarm on power module" });
        }
    }
}
