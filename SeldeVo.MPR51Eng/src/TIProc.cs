/*
 * Drives one MPR51Eng receiver over the NETv2 protocol. It holds a parsed copy of each device
 * setting, decodes replies into those copies, and sends read and write commands after checking
 * their arguments. HandleRxMsg offers each OK reply first to the Rx receiver object, then to
 * DecodeRxMsg, then to the base Processor. Unclaimed replies are reported as errors, and claimed
 * ones raise a data-changed notification. ExecBrowse sends batches of reads chosen by browsing
 * mode. A CONFIG reply creates the channel-memory manager that the channel-memory members delegate
 * to, and a later RXCONFIG reply sets its frequency limits and the remote scan range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;

namespace SeldeVo.MPR51Eng
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Single-receiver processor: the constructor creates one Rx and puts it in _receivers, and
    /// nothing here changes that list, so the scan, walk-test, tunable-channel and channel lists
    /// each hold exactly that one entry.
    /// </summary>
    public class TIProc : 
        Processor, 
        IChMemMgr, 
        IChMemProcessor,
        IFwUpdateDevice, 
        ILiveControl, 
        IRemoteScanDevice,
        IBackgroundReader, 
        IWalkTestDevice
    {
        /// <summary>
        /// Matches the 15 entries in both SQUELCH_TAB and SQUELCH_VALUES.
        /// </summary>
        public const int SQUELCH_TAB_SIZE = 15;

        /// <summary>
        /// Digital line limits run from -30 up to 0 in steps of 1, giving 31 selectable values.
        /// </summary>
        public const int LINE_DIG_MAX = 0;
        public const int LINE_DIG_MIN = -30;
        public const int LINE_DIG_STEP = 1;

        /// <summary>
        /// Analog line range 1 runs from -5 to 18, which is 24 values at LINE_AN_STEP.
        /// </summary>
        public const int LINE_AN_RANGE1_MAX = 18;
        public const int LINE_AN_RANGE1_MIN = -5;

        /// <summary>
        /// Analog line range 2 runs from -35 to -12, also 24 values, so both ranges have the same
        /// width and differ only in offset.
        /// </summary>
        public const int LINE_AN_RANGE2_MAX = -12;
        public const int LINE_AN_RANGE2_MIN = -35;

        public const int LINE_AN_STEP = 1;

        /// <summary>
        /// Headphone output runs from -57 to 6 dB in 1 dB steps, 64 levels;
        /// SendCmd_WriteHpConfigVol enforces both ends inclusively.
        /// </summary>
        public const int HP_OUT_MIN_DB = -57;
        public const int HP_OUT_MAX_DB = 6;
        public const int HP_OUT_STEP = 1; //dB

        /// <summary>
        /// 2 user plus 3 remote presets make 5 slots, indexed 0 to 4; the Presets list and the
        /// browse loop are both sized by PRESET_NUM.
        /// </summary>
        public const int PRESET_USER_NUM = 2;   // user presets
        public const int PRESET_REMOTE_NUM = 3; // remote presets
        public const int PRESET_NUM = PRESET_USER_NUM + PRESET_REMOTE_NUM;

        /// <summary>
        /// Both values sit well above the 0..4 slot range, so they cannot collide with a real
        /// preset index.
        /// </summary>
        public const int FACTORY_PRESET_INDEX = 254;
        public const int FACTORY_PRESET_NONE = 255;

        /// <summary>
        /// Display labels for squelch; index i here pairs with SQUELCH_VALUES[i], e.g. index 10
        /// shows "28" for value 28 and index 0 shows "OFF" for -10.
        /// </summary>
        public static string[] SQUELCH_TAB = {
					"OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28",
					"32", "36", "40", "46"
		    };
        /// <summary>
        /// Numeric squelch values in the same order as SQUELCH_TAB; the first entry is the one
        /// labelled "OFF".
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        /// <summary>
        /// Set from the APPVER reply: AppVersion comes from payload offset 4 and DspVersion from
        /// offset 8, while the main version at offset 0 goes to _verMain.
        /// </summary>
        public Version AppVersion { get; private set; }
        public Version DspVersion { get; private set; }
        /// <summary>
        /// The only receiver; it gets first chance at every incoming reply in HandleRxMsg.
        /// </summary>
        public Rx Receiver { get; private set; }
        public Config DeviceConfig { get; private set; }

        /// <summary>
        /// Errors and Events are refreshed automatically when a STATUS reply flags them as pending.
        /// </summary>
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public Status Status { get; private set; }

        public DisplayExt Display { get; private set; }
        public DisplayDirection DisplayDirection { get; private set; }
        public LedMode LedMode { get; private set; }

        // Microphone
        public AutoStatus AutoStatus { get; private set; }
        public EnabledNR EnabledNR { get; private set; }
        public OutLevel HpVolume { get; private set; }

        // battery
        public BatteryVoltage BatteryVoltage { get; private set; }
        public LineMode LineMode { get; private set; }
        public IntermediateFilter IntermediateFilter { get; private set; }
        public HpSignalSel HpSignalSel { get; private set; }
        public LedBrightness LedBrightness { get; private set; }
        public BatteryChargeTime BatteryChargeTime { get; private set; }
        public BatteryType BatteryType { get; private set; }

        /// <summary>
        /// Set on each APPVER reply: true when the main version is at least 1.5-rc3.
        /// </summary>
        public bool IsPrsLoadGrChSupported { get; private set; }

        /// <summary>
        /// Five Preset objects, one per slot; PRESET_NAME replies fill them using the index in
        /// payload byte 1.
        /// </summary>
        public List<Preset> Presets { get; private set; }
        /// <summary>
        /// BOOTLOADER read, erase and write replies are passed to this upgrader only while it is
        /// Running.
        /// </summary>
        private Netv2FwUpgrader _upgrader;
        /// <summary>
        /// Stays null until the first CONFIG reply is decoded; every channel-memory member and the
        /// RXCONFIG handling dereference it, so a CONFIG reply must be processed first.
        /// </summary>
        private ChMemMgr _chMemWrManager;

        private List<Rx> _receivers;
        /// <summary>
        /// Calls PollStatusRead periodically; used for autostatus when the connection is not a
        /// serial port.
        /// </summary>
        private StatusSampler _statusSampler;

        /// <summary>
        /// Passes NETv2 as the protocol, a one-byte address array, an empty device-memory list and
        /// little endianness to the base. Objects that parse multi-byte values receive that
        /// endianness.
        /// </summary>
        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 1 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MPR51Eng)
        {
            DeviceConfig = new Config();
            Errors = new Errors();
            Events = new Events();
            Status = new Status(_endianness);
            Display = new DisplayExt();
            DisplayDirection = new DisplayDirection();
            LedMode = new LedMode();
            AutoStatus = new AutoStatus(_endianness);
            EnabledNR = new EnabledNR();
            HpVolume = new OutLevel();
            BatteryVoltage = new BatteryVoltage(_endianness);
            LineMode = new LineMode();
            IntermediateFilter = new IntermediateFilter(_endianness);
            HpSignalSel = new HpSignalSel();
            LedBrightness = new LedBrightness();
            BatteryChargeTime = new BatteryChargeTime(_endianness);
            BatteryType = new BatteryType();
            // One Preset per slot, e.g. PRESET_NUM 5 gives indexes 0..4.
            Presets = Enumerable.Range(0, PRESET_NUM).Select(i => new Preset(_endianness)).ToList();
            RemoteScanRanges = new RemoteScanRanges();
            _upgrader = new Netv2FwUpgrader(this);
            // The receiver is bound to the first address in _ad, the same address the senders use.
            Receiver = new Rx(this, _ad[0]);
            _receivers = new List<Rx> { Receiver };
            // Sampler and background reader are only created here; they start working when started
            // through SendCmd_WriteAutoStatus or BackgroundReaderStart.
            _statusSampler = new StatusSampler(PollStatusRead);
            BackgroundReader = new BackgroundReader(ReaderFunction);
        }

        /// <summary>
        /// Returns true when some layer decoded the reply. The return value stays false for replies
        /// from other sources, which are ignored silently.
        /// </summary>
        public override bool HandleRxMsg(Msg mgs)
        {
            bool handled = false;
            bool raiseEvt = true;
            var netv2Msg = mgs as NETv2Msg;
            if (IsMsgForMe(netv2Msg.Header.Source))
            {
                // A non-OK response code is reported as UNHANDLED_CMD and ends processing without
                // decoding the payload.
                if (netv2Msg.ResponseCode == NETv2Msg.RespCode.OK)
                {
                    try
                    {
                        // The receiver is tried first, so a command both layers could parse is
                        // consumed by the receiver.
                        handled = Receiver.HandleRxMsg(netv2Msg);
                        if (handled)
                        {
                            // An RXCONFIG reply rebuilds the channel-memory validation limits,
                            // converting MHz to Hz, e.g. 470 MHz becomes 470,000,000 Hz.
                            if (netv2Msg.Command == NETv2Msg.Cmd.RXCONFIG)
                            {
                                _chMemWrManager.ValidationData = new ChMem.ValidationData(Receiver.RxConfig.MinFreqMHz * 1000000, 
                                                                                             Receiver.RxConfig.MaxFreqMHz * 1000000,
                                                                                             (int)Receiver.RxConfig.PllStepHz,
                                                                                             null);
                                // The remote scan range is replaced by one range equal to the new
                                // validation limits, so IsFreqInRange checks the receiver's tuning
                                // band.
                                RemoteScanRanges.Clear();
                                RemoteScanRanges.Add(new RemoteScanRange() { 
                                    MinFreqHz = _chMemWrManager.ValidationData.MinFreqHz, 
                                    MaxFreqHz = _chMemWrManager.ValidationData.MaxFreqHz
                                });
                            }
                        }
                        else
                        {
                            raiseEvt = true;
                            // Device-level decoding; whatever it does not claim falls through to
                            // the base Processor.
                            handled = DecodeRxMsg(netv2Msg, out raiseEvt);
                            if (!handled)
                                handled = base.HandleRxMsg(netv2Msg);
                        }
                        // Claimed replies raise OnDataChanged with the command and subcommand
                        // bytes unless raiseEvt was cleared, which only channel-memory replies do.
                        if (!handled)
                            OnErrorResponse(netv2Msg, Norberio.Protocol.Msg.ParseError.UNHANDLED_CMD, null);
                        else if (handled == true && raiseEvt == true) 
                            OnDataChanged((byte)netv2Msg.Command, (byte)netv2Msg.SubCommand);
                    }
                    catch (MsgPayloadSizeException e)
                    {
                        Log.TraceException(e, "");
                        OnErrorResponse(netv2Msg, Norberio.Protocol.Msg.ParseError.WRONG_PAYLOAD_SIZE, e); return handled;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are logged with the device's commercial name and
                        // reported as RAISED_EX.
                        Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                        OnErrorResponse(netv2Msg,  Norberio.Protocol.Msg.ParseError.RAISED_EX, e); return handled;
                    }
                }
                else
                {
                    OnErrorResponse(netv2Msg, Norberio.Protocol.Msg.ParseError.UNHANDLED_CMD, null); return handled;
                }
            }
            return handled;
        }

        /// <summary>
        /// Returns true unless a command or subcommand has no branch; raiseEvt is cleared only for
        /// channel-memory replies.
        /// </summary>
        private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
        {
            bool handled = false;
            raiseEvt = true;
            handled = true;
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.STATUS:
                    // After parsing the status, pending flags trigger follow-up reads of errors
                    // and events.
                    Status.SetFromPayload(msg.Payload, 0);
                    if (Status.Common.ErrorsPending)
                        SendCmd_ReadErrors();
                    if (Status.Common.EventsPending)
                        SendCmd_ReadEvents();
                    // Scan data goes to the receiver's scan callback with both RSSI values and the
                    // scanned frequency; any other status updates the walk test.
                    if (Status.Common.IsScanData)
                        _receivers[0].OnNewScanData(Status.Common.RssiA, Status.Common.RssiB, Status.Scan.Freq);
                    else
                        _receivers[0].UpdateWalkTest(Status);
                    break;

                case NETv2Msg.Cmd.APPVER:
                    // The three versions lie 4 bytes apart, at offsets 0, 4 and 8.
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MPR51Eng, true, 0);
                    AppVersion = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MPR51Eng, false, 0);
                    DspVersion = Version.CreateFromPayload(false, msg.Payload, 8, WDevice.Device.MPR51Eng, false, 0);
                    // Feature flags are derived from the main version, e.g. main version 1.3
                    // enables the tsq delay but not preset load with group and channel.
                    _receivers[0].IsTsqDelaySupported = _verMain >= Version.CreateFromString("1.2-rc0", false);
                    IsPrsLoadGrChSupported = _verMain >= Version.CreateFromString("1.5-rc3", false);
                    break;

                case NETv2Msg.Cmd.BOOTLOADER:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.BL_READ:
                        case NETv2Msg.SubCmd.BL_ERASE:
                        case NETv2Msg.SubCmd.BL_WRITE:
                            // Bootloader replies that arrive while no upgrade runs are left
                            // unclaimed, so the base Processor gets them.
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

                case NETv2Msg.Cmd.ERRORS:
                    // While the bootloader is running, ERRORS replies are claimed but not parsed.
                    if (_node.Who.IsBLRunning)
                        break;
                    // At least one payload byte is required; an empty payload throws, and
                    // HandleRxMsg reports it as WRONG_PAYLOAD_SIZE.
                    if (msg.PayloadSize >= 1)
                        Errors.SetFromPayload(msg.Payload, 0);
                    else
                        throw new MsgPayloadSizeException("Invalid Errors payload size.");
                    break;

                case NETv2Msg.Cmd.EVENTS:
                    if (msg.PayloadSize >= 0)
                    {
                        Events.SetFromPayload(msg.Payload, 0);
                        // A power-on event triggers a full re-read of device and receiver
                        // settings.
                        if (Events.Codes.Contains(Events.Code.PWR_ON))
                        {
                            BrowseMain();
                            Receiver.Browse();
                        }
                    }
                    else
                        throw new MsgPayloadSizeException("Invalid Events payload size.");
                    break;

                case NETv2Msg.Cmd.CONFIG:
                    DeviceConfig.SetFromPayload(msg.Payload, 0);
                    // The manager is built once, from the group and channel counts of the first
                    // CONFIG reply; later CONFIG replies update DeviceConfig but do not rebuild
                    // it.
                    if (_chMemWrManager == null)
                        _chMemWrManager = new ChMemMgr(this, DeviceConfig.ChMemGroups, DeviceConfig.ChMemChannels, 250, _endianness, SyncGroup);
                    break;

                case NETv2Msg.Cmd.MEMCHANNEL:
                case NETv2Msg.Cmd.MEMGROUP:
                    // When the manager consumes the reply, raiseEvt becomes false, so no
                    // per-message data-changed event is raised.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;

                case NETv2Msg.Cmd.NRSYSTEM:
                    // Only the ENUM subcommand is decoded, parsed from payload offset 1 like the
                    // other subcommand replies here, while whole-command replies start at 0.
                    if (msg.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_ENUM)
                        EnabledNR.SetFromPayload(msg.Payload, 1);
                    else
                        handled = false;
                    break;

                case NETv2Msg.Cmd.HPCONFIG:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.HPCONFIG_VOL:
                            HpVolume.SetFromPayload(msg.Payload, 1);
                            break;
                        case NETv2Msg.SubCmd.HPCONFIG_SIG_SEL:
                            HpSignalSel.SetFromPayload(msg.Payload, 1);
                            break;
                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.DISPLAY:
                    Display.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT:
                    Display.SetOffTimeoutFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.PRESET:
                    switch (msg.SubCommand)
                    {
                        // A save acknowledgement carries nothing to store, but it is still
                        // claimed.
                        case NETv2Msg.SubCmd.PRESET_SAVE:
                            break;
                        case NETv2Msg.SubCmd.PRESET_LOAD:
                            // Loading a preset changes device and receiver settings, so everything
                            // is read back.
                            BrowseMain();
                            Receiver.Browse();
                            break;
                        case NETv2Msg.SubCmd.PRESET_NAME:
                            {
                                // The slot index comes from payload byte 1; an index past the
                                // list, e.g. 7 with 5 presets, is dropped but still counts as
                                // handled.
                                int ix = msg.Payload[1];
                                if (ix >= Presets.Count) break;
                                Presets[ix].SetFromPayload(msg.Payload, 0);
                            } break;
                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.LED_MODE:
                    LedMode.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.PANEL_CFG:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.PANEL_CFG_DPY_DIR:
                            DisplayDirection.SetFromPayload(msg.Payload, 1);
                            break;
                        case NETv2Msg.SubCmd.PANEL_CFG_LED_BRIGHTNESS:
                                LedBrightness.SetFromPayload(msg.Payload, 1);
                            break;
                        default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.AUTOSTATUS:
                    AutoStatus.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.BATTERY:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.BATTERY_MVOLT:
                            BatteryVoltage.SetFromPayload(msg.Payload, 1);
                            break;
                        case NETv2Msg.SubCmd.BATTERY_CHARGE:
                            BatteryChargeTime.SetFromPayload(msg.Payload, 1);
                            break;
                        case NETv2Msg.SubCmd.BATTERY_TYPE:
                            BatteryType.SetFromPayload(msg.Payload, 1);
                        break;
                    default:
                            handled = false;
                            break;
                    }
                    break;

                case NETv2Msg.Cmd.LINE_MODE:
                    LineMode.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.RF_SETTINGS:
                    if (msg.SubCommand == NETv2Msg.SubCmd.RF_SETTINGS_IF)
                        IntermediateFilter.SetFromPayload(msg.Payload, 1);
                    else
                        handled = false;
                    break;

                // Claimed with no stored state.
                case NETv2Msg.Cmd.ACT_CODE:
                    break;

                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }

        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadWho()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        public void SendCmd_ReadErrors()
        {
            // Skipped while the bootloader is running; ERRORS replies are also ignored in that
            // state.
            if (_node.Who.IsBLRunning) return;

            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            // Skipped while the bootloader is running.
            if (_node.Who.IsBLRunning) return;

            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadDisplay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplay();
        }

        /// <summary>
        /// Timeout must be 5..60 and a multiple of 5, so 12 values (5, 10, ..., 60); contrast must
        /// be 0..5. The sender receives contrast first, then timeout.
        /// </summary>
        public void SendCmd_WriteDisplay(int timeout, int contrast)
        {
            if (timeout < 5 || timeout > 60)
                throw new InvalidParamException("Display low timeout out of range.");

            if (timeout % 5 != 0)
                throw new InvalidParamException(String.Format("Display low timeout must be mupliple of {0} seconds.", 5));

            if (contrast < 0 || contrast > 5)
                throw new InvalidParamException("Display contrast out of range.");

            ((NetV2CmdSender)_sender).SendCmd_WriteDisplay((byte)contrast, (byte)timeout);
        }

        public void SendCmd_ReadDisplayOffTimeout()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadDisplayOffTimeout();
        }

        /// <summary>
        /// Accepts 0..120 seconds in multiples of 10 and sends the value in tens, e.g. 90 is sent
        /// as 9, so the wire range is 0..12.
        /// </summary>
        public void SendCmd_WriteDisplayOffTimeout(int value)
        {
            if (value >= 0 && value <= 120)
            {
                if (value % 10 == 0)
                    ((NetV2CmdSender)_sender).SendCmd_WriteDisplayOffTimeout(value / 10);
                else
                    throw new InvalidParamException(
                        String.Format("Display OFF timeout must be multiple of {0} seconds.", 10));
            }
            else
                throw new InvalidParamException("Display OFF timeout out of range.");
        }

        public void SendCmd_ReadHpConfigVol()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadHpConfigVol();
        }

        public void SendCmd_WriteHpConfigVol(int vol)
        {
            // Inclusive bounds -57..6.
            if (vol >= HP_OUT_MIN_DB && vol <= HP_OUT_MAX_DB)
                ((NetV2CmdSender)_sender).SendCmd_WriteHpConfigVol(vol);
            else
                throw new InvalidParamException("Invalid Headphone out level.");
        }

        public void SendCmd_ReadHpConfigSigSel()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadHpConfigSigSel();
        }

        public void SendCmd_WriteHpConfigSigSel(HpSignalSel.Mode value)
        {
            // Rejects Both and any mode ordered after it, so only modes below Both can be written.
            if (value >= HpSignalSel.Mode.Both)
                throw new InvalidParamException("Invalid signal selection.");

            ((NetV2CmdSender)_sender).SendCmd_WriteHpConfigSigSel((byte)value);
        }

        public void SendCmd_SavePreset(int index, bool saveGrCh = false)
        {
            // The flag is forwarded only when true; otherwise the overload without it is used.
            if (saveGrCh)
                ((NetV2CmdSender)_sender).SendCmd_SavePreset(index, saveGrCh);
            else
                ((NetV2CmdSender)_sender).SendCmd_SavePreset(index);
        }

        public void SendCMd_ReadPresetName(int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPresetName(index);
        }

        public void SendCmd_WritePresetName(int index, string name)
        {
            // Names must have 1 to 12 characters; 12 is also passed to the sender as the field
            // length.
            if (string.IsNullOrEmpty(name) || name.Length > 12)
                throw new InvalidParamException(
                    String.Format("Preset name must be between 1 and {0} characters long.", 12));

            ((NetV2CmdSender)_sender).SendCmd_WritePresetName(index, name, 12);
        }

        public void SendCmd_LoadPreset(int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_LoadPreset(index);
        }

        public void SendCmd_ReadLedMode()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadLedMode();
        }

        public void SendCmd_WriteLedMode(LedMode.Mode mode)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteLedMode((byte)mode);
        }

        public void SendCmd_SaveAllParam()
        {
            ((NetV2CmdSender)_sender).SendCmd_SaveParam();
        }

        public void SendCmd_ReadPanelCfgDpyDir()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPanelCfgDpyDir();
        }

        public void SendCmd_WritePanelDpyDir(DisplayDirection.Dir value)
        {
            ((NetV2CmdSender)_sender).SendCmd_WritePanelDpyDir((byte)value);
        }

        public void SendCmd_ReadPanelCfgLedBrightness()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPanelCfgLedBrightness();
        }

        public void SendCmd_WritePanelCfgLedBrightness(int value)
        {
            // Bounds come from LedBrightness.Min and LedBrightness.Max, inclusive.
            if (value >= LedBrightness.Min && value <= LedBrightness.Max)
                ((NetV2CmdSender)_sender).SendCmd_WritePanelCfgLedBrightness((byte)value);
            else
                throw new InvalidParamException(String.Format("Led brightness value must be in {0}..{1} range",
                    LedBrightness.Min, LedBrightness.Max));
        }

        public void SendCmd_ReadNrEnum()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadNrEnum();
        }


        public void SendCmd_ReadAutoStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAutoStatus();
        }
        /// <summary>
        /// Enabling requires a non-zero period; when disabling, ms is ignored.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (enabled && ms == 0)
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");

            // On a serial port the device itself sends status; on any other port the local sampler
            // polls with ReadStatus every ms period.
            if (((IDeviceConnection)Parent).ConnectionData.LogicalPort == ConnectionData.LogicPort.Serial)
                ((NetV2CmdSender)_sender).SendCmd_WriteAutoStatus(enabled, ms);
            else
            {
                if (enabled)
                    _statusSampler.Start(ms);
                else
                    _statusSampler.Stop();
            }
        }

        public void SendCmd_ReadBatteryVolt()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBatteryVolt();
        }

        public void SendCmd_ReadBatteryCharge()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBatteryCharge();
        }

        public void SendCmd_ReadBatteryType()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBatteryType();
        }

        public void SendCmd_ReadLineMode()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadLineMode();
        }

        public void SendCmd_WriteLineMode(LineMode.Mode mode)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteLineMode((byte)mode);
        }

        public void SendCmd_ReadRfSettingsIf()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRfSettingsIf();
        }

        public void SendCmd_WriteRfSettingsIf(IntermediateFilter.Mode value)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRfSettingsIf((byte)value);
        }

        public void SendCmd_WriteActCodeSet(byte[] code)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteActCodeSet(code);
        }

        /// <summary>
        /// Unless the mode is OpenSession, a session is opened before the base browse. Every mode
        /// ends with a Who read.
        /// </summary>
        protected override void ExecBrowse()
        {
            if (_browseData.Mode != WDevice.BrowsingMode.OpenSession)
                SendCmd_Open(_browseData.Password, "");

            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.Upgrade:
                    // Upgrade and StartCp send Open again after the base browse.
                    SendCmd_Open(_browseData.Password, "");
                    SendCmd_ReadConfig();
                    Receiver.SendCmd_ReadTuneCh();
                    Receiver.SendCmd_ReadRxConfig();
                    break;

                case WDevice.BrowsingMode.Default:
                    // The default mode reads every device setting, the receiver's settings and all
                    // five preset names.
                    BrowseMain();
                    Receiver.Browse();

                    for (int i = 0; i < PRESET_NUM; i++)
                        SendCMd_ReadPresetName(i);
                    break;

                // Reads only configuration and the receiver's name, tuning and RX config.
                case WDevice.BrowsingMode.StartLmDefaultRx:
                    SendCmd_ReadConfig();
                    Receiver.SendCmd_ReadName();
                    Receiver.SendCmd_ReadTuneFreq();
                    Receiver.SendCmd_ReadTuneCh();
                    Receiver.SendCmd_ReadRxConfig();
                    break;

                case WDevice.BrowsingMode.StartCp:
                    SendCmd_Open(_browseData.Password, "");
                    break;
            }

            SendCmd_ReadWho();
        }

        /// <summary>
        /// Reads every device-level setting; used by default browsing, power-on events and preset
        /// loads. STATUS and CONFIG come first, and the CONFIG reply creates the channel-memory
        /// manager.
        /// </summary>
        private void BrowseMain()
        {
            SendCmd_ReadStatus();
            SendCmd_ReadConfig();
            SendCmd_ReadNrEnum();
            SendCmd_ReadHpConfigVol();
            SendCmd_ReadHpConfigSigSel();
            SendCmd_ReadDisplay();
            SendCmd_ReadDisplayOffTimeout();
            SendCmd_ReadPanelCfgDpyDir();
            SendCmd_ReadPanelCfgLedBrightness();
            SendCmd_ReadLedMode();
            SendCmd_ReadBatteryVolt();
            SendCmd_ReadBatteryCharge();
            SendCmd_ReadBatteryType();
            SendCmd_ReadRfSettingsIf();
            SendCmd_ReadLineMode();
        }

        /// <summary>
        /// Exposes the base activity report publicly with the same arguments.
        /// </summary>
        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            base.OnNodeOpened(sender, e);
        }

        #region IFwUpdateDevice

        public IFwUpdater FwUpdateManager { get { return _upgrader; } }

        #endregion

        #region IChMemWriter

        /// <summary>
        /// Subscribing forwards to the manager, so these events can only be attached after the
        /// first CONFIG reply.
        /// </summary>
        public event ActivityDoneEventHandler RdDone { add {  _chMemWrManager.AllChMemRead += value; } remove {  _chMemWrManager.AllChMemRead -= value; } }
        public event ActivityDoneEventHandler WrDone { add { _chMemWrManager.AllChMemWritten += value; } remove { _chMemWrManager.AllChMemWritten -= value; } }
        public event EventHandler Failed { add { _chMemWrManager.Failed += value; } remove { _chMemWrManager.Failed -= value; } }

        /// <summary>
        /// All channel-memory reads and writes delegate to the manager, whose return value is
        /// passed through.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool All = true)
        {
            return _chMemWrManager.WriteChMem(chMem, All);
        }

        public bool WriteChMem(string file, bool All = true)
        {
            return _chMemWrManager.WriteChMem(file, All);
        }

        public bool ReadChMem(string file, bool All = true)
        {
            return _chMemWrManager.ReadChMem(file, All);
        }

        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true)
        {
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }

        public bool ReadChMem(bool All = true)
        {
            return _chMemWrManager.ReadChMem(All);
        }

        /// <summary>
        /// Extended channel names are not supported; these members throw instead of returning
        /// false.
        /// </summary>
        public bool ReadChNamesExp()
        {
            throw new Exception("Not supported by this device.");
        }

        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            throw new Exception("Not supported by this device.");
        }

        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            throw new Exception("Not supported by this device.");
        }

        public ChMem ChMem { get { return _chMemWrManager.ChMem; } }
        public bool Running { get { return _chMemWrManager.Running; } }
        public bool IsChNameExpSupported { get { return _chMemWrManager.IsChNameExpSupported; } }
        public bool IsChCompanderSupported { get { return _chMemWrManager.IsChCompanderSupported; } }
        public ChMem.ValidationData ChMemValidationData { get { return _chMemWrManager.ValidationData; } }
        /// <summary>
        /// A fixed value, also passed to the ChMemMgr constructor.
        /// </summary>
        public int SyncGroup { get { return 100; } }

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        public void SendCmd_ReadGrHeader(int gr)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadGrHeader(gr);
        }

        public void SendCmd_ReadCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        }

        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        }

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            // Only single-channel reads through SendCmd_ReadCh are available.
            throw new NotSupportedException("Mulpiple channels read not supported by MPR51-ENG.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }

        public List<ITunableChannel> TunableChannels
        {
            get
            {
                // A new list is built on each access, holding the single receiver.
                return _receivers.Cast<ITunableChannel>().ToList(); 

            }
        }

        #endregion

        /// <summary>
        /// Status polling callback used by the StatusSampler.
        /// </summary>
        private void PollStatusRead()
        {
            SendCmd_ReadStatus();
        }

        public override void SaveAllParameters()
        {
            SendCmd_SaveAllParam();
        }

        #region IRemoteScanDevice

        public RemoteScanRanges RemoteScanRanges { get; private set; }
        /// <summary>
        /// Checks against the range set from the last RXCONFIG reply.
        /// </summary>
        public bool IsFreqInRange(int freqHz) { return RemoteScanRanges.IsFreqInRange(freqHz); }

        public int MinScanEvalTime { get { return 5; } }

        /// <summary>
        /// True only for Ethernet; every other logical port returns false.
        /// </summary>
        public bool IsAutoStatusRequired
        {
            get
            {
                switch ((_device as IDeviceConnection).ConnectionData.LogicalPort)
                {
                    case ConnectionData.LogicPort.Ethernet:
                        return true;
                }
                return false;
            }
        }

        public int ScanChannelsNum
        {
            // Always 1, since _receivers holds only the main receiver.
            get { return _receivers.Count; }
        }

        /// <summary>
        /// Callers get null, not an empty list, for predefined ranges and scan steps.
        /// </summary>
        public List<RemoteScanRange> PredefinedSanRanges { get { return null; } }

        public List<int> ScanSteps { get { return null; } }

        public bool IsScanSupported { get { return true; } }

        #endregion

        #region IBackgroundReader

        BackgroundReader BackgroundReader;

        public void BackgroundReaderStart()
        {
            BackgroundReader.Start();
        }

        public void BackgroundReaderStop()
        {
            BackgroundReader.Stop();
        }

        /// <summary>
        /// Only the single-code overload is supported; the grouped overload throws.
        /// </summary>
        public void BackgroundReaderAddItem(byte code, int period, byte[] param = null)
        {
            BackgroundReader.AddItem(code, period, param);
        }

        public void BackgroundReaderAddItem(byte group, byte code, int period, byte[] param)
        {
            throw new NotImplementedException("Method not supported.");
        }

        public void BackgroundReaderClear()
        {
            BackgroundReader.Clear();
        }

        /// <summary>
        /// Turns each due item into a read; codes without a branch are ignored.
        /// </summary>
        void ReaderFunction(List<BackgroundReaderItem> items)
        {
            foreach (var item in items)
            {
                switch ((NETv2Msg.Cmd)item.Code)
                {
                    case NETv2Msg.Cmd.STATUS:
                        // Skipped when autostatus is on, because status already arrives without
                        // polling.
                        if (!AutoStatus.Enabled)
                            SendCmd_ReadStatus();
                        break;
                    case NETv2Msg.Cmd.SERIAL:
                        base.SendCmd_ReadSerial(TxPriorityLevel.Low);
                        break;
                    case NETv2Msg.Cmd.BATTERY:
                        // Battery voltage is read only when the item has parameters and the first
                        // one is 0.
                        if ((item.Params != null) && (item.Params[0] == 0))
                            SendCmd_ReadBatteryVolt();
                        break;
                }
            }
        }

        public bool IsRunning { get { return BackgroundReader.IsRunning; } }

        #endregion

        /// <summary>
        /// Builds two separate NetV2CmdSender instances on the same transport and address, one for
        /// this processor and one for the receiver. Every SendCmd_ method here casts _sender to
        /// that type.
        /// </summary>
        public override Norberio.Transport.Sender Sender
        { 
            set 
            { 
                _sender =           new NetV2CmdSender(value, _ad[0], _endianness, false);
                Receiver.Sender =   new NetV2CmdSender(value, _ad[0], _endianness, false);
            }
        }



        //////////////////////////////////////////////////////////////////////////
        /// Walk Test methods
        //////////////////////////////////////////////////////////////////////////

        public override List<Channel> Channels { get { return _receivers.Cast<Channel>().ToList(); } }

        public WalkTestChannels GetWalkTestChannels
        {
            get
            {
                // A fresh collection is built on each access, from the single receiver.
                WalkTestChannels list = new WalkTestChannels();

                foreach (var item in _receivers.Cast<IWalkTestChannel>().ToList())
                {
                   list.Add(item);
                }
                return list;
            }
        }

        public bool IsDeviceBatterySupported { get { return true; } }
        /// <summary>
        /// Reads the percentage from the non-scan section of the last STATUS reply.
        /// </summary>
        public int DeviceBattery { get { return Status.NoScan.DeviceBatteryPercentage; } }
    }
}
