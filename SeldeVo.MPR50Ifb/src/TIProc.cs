/*
 * Mirrors the settings of one MPR50/IFB unit and its single receiver on the host, and drives them
 * over NETv2. Incoming replies go through HandleRxMsg. The receiver gets each reply first, then
 * DecodeRxMsg, then the base processor; a handled reply raises a data-changed event. ExecBrowse
 * and BrowseMain queue the read commands that fill the mirrored values. The validated SendCmd
 * methods push changes back through the command sender that the Sender setter installs. The
 * channel-memory manager exists only after the first CONFIG reply, so channel-memory calls and
 * RXCONFIG handling depend on that reply arriving first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Protocol;
using SeldeVo.FwUpgrade;
using Norberio.Transport;
using Norberio.Physical;
using Norberio.Common;
using static SeldeVo.FwUpgrade.Pkg;
using static Norberio.Physical.CommMgr;
using System.Xml.Serialization;
using System.Timers;
using System.Diagnostics;
using SeldeVo.MPR50Iem;
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Ifb
{
    /// <summary>
    /// MPR50/IFB device processor.
    /// </summary>
    public class TIProc : Processor,
        IChMemMgr, // NETv2 memory functionality
        IChMemProcessor,
        IUpgradable,
        ILiveControl, // TX live control interface
        IRemoteScanDevice,
        IBackgroundReader
    {
        #region Public, static member data

        /// <summary>
        /// Matches the entry count of both squelch tables below, which hold 15 entries each.
        /// </summary>
        public const int SQUELCH_TAB_SIZE = 15;
        /// <summary>
        /// Squelch string representation.
        /// </summary>
        public static string[] SQUELCH_TAB = new string[]{ 
            "OFF", "0", "3", "6", "9", "12", "15", 
            "18", "21", "24", "28", "32", 
            "36", "40", "46" };

        /// <summary>
        /// Index-paired with SQUELCH_TAB: index 0 pairs the text "OFF" with -10, and index 10 pairs
        /// "28" with 28, so both arrays must keep the same length and order.
        /// </summary>
        internal static int[] SQUELCH_VALUES = new int[] { 
            -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        /// <summary>
        /// Lower bound, inclusive, for both values checked in SendCmd_WritePanelCfgVolLock.
        /// </summary>
        public const int VOL_MIN = -64;
        /// <summary>
        /// Upper bound, inclusive, for the same two values; the accepted range is -64..0.
        /// </summary>
        public const int VOL_MAX = 0;
        /// <summary>
        /// Preset constants for callers; SendCmd_SavePreset and SendCmd_LoadPreset pass their index
        /// through without comparing it to these.
        /// </summary>
        public const int FACTORY_PRESET_INDEX = 255;
        public const int USER_PRESET_NUM = 6;
        #endregion

        #region Public properties
        /// <summary>
        /// Every IUpgradable member forwards here, and bootloader erase, write and read replies
        /// reach it only while it reports Running.
        /// </summary>
        private Netv2FwUpgrader _upgrader;
        /// <summary>
        /// Stays null until DecodeRxMsg sees the first CONFIG reply. The RXCONFIG handler,
        /// MEMCHANNEL/MEMGROUP replies and all IChMemMgr members dereference it, so they need that
        /// reply first.
        /// </summary>
        private ChMemMgr _chMemWrManager;
        /// <summary>
        /// One-element list holding Receiver. Channels, TunableChannels and ScanChannelsNum are
        /// built from it, so each of them sees exactly one receiver.
        /// </summary>
        private List<RfRx> _receivers;
        /// <summary>
        /// Started and stopped by SendCmd_WriteAutoStatus on non-USB links; while running, it calls
        /// PollStatusRead with the period in ms given at Start.
        /// </summary>
        private StatusSampler _statusSampler;
        /// <summary>
        /// Runs ReaderFunction over the queued items; the BackgroundReader* methods are thin
        /// wrappers around it.
        /// </summary>
        private BackgroundReader BackgroundReader;
        /// <summary>
        /// Typed view of the base sender field, cast on every access. The cast holds because the
        /// Sender setter always stores a NetV2CmdSender there.
        /// </summary>
        private new NetV2CmdSender _sender => (NetV2CmdSender)base._sender;
        
        /// <summary>
        /// Software version.
        /// </summary>
        public Version AppVersion { get; private set; } 
        /// <summary>
        /// Receiver.
        /// </summary>
        public RfRx Receiver { get; private set; } 
        /// <summary>
        /// Error info.
        /// </summary>
        public Errors Errors { get; private set; } 
        /// <summary>
        /// Events info.
        /// </summary>
        public Events Events { get; private set; }
        /// <summary>
        /// Status info.
        /// </summary>
        public Status Status { get; private set; }
        /// <summary>
        /// Config info.
        /// </summary>
        public Config DeviceConfig { get; private set; }
        /// <summary>
        /// Display settings.
        /// </summary>
        public DisplayExt Display { get; private set; }
        /// <summary>
        /// Filled from LED_MODE replies and written with SendCmd_WriteLedMode.
        /// </summary>
        public LedMode LedMode { get; private set; }
        /// <summary>
        /// Power limit settings.
        /// </summary>
        public PwrLimit PwrLimit { get; private set; }
        /// <summary>
        /// Volume boost settings.
        /// </summary>
        public VolBoost VolBoost { get; private set; }
        /// <summary>
        /// Equalizer settings.
        /// </summary>
        public Eq2B Eq { get; private set; }
        /// <summary>
        /// Mix settings.
        /// </summary>
        public Mix Mix { get; private set; }
        /// <summary>
        /// Out mix settings.
        /// </summary>
        public OutMode OutMode { get; private set; }
        /// <summary>
        /// Balance settings.
        /// </summary>
        public Balance Balance { get; private set; }
        /// <summary>
        /// Output load settings.
        /// </summary>
        public OutLoad OutLoad { get; private set; }
        /// <summary>
        /// Headphone jack type.
        /// </summary>
        public HPJack HPJack { get; private set; }
        /// <summary>
        /// IEM/IFB mode settings.
        /// </summary>
        public IemIfb IemIfb { get; private set; }
        /// <summary>
        /// Quick menu mapping with respect to IEM/IFB behaviour.
        /// </summary>
        public Dictionary<IemIfb.Mode, QuickMenu> QuickMenus { get; private set; }
        /// <summary>
        /// Available quick menu destinations for IEM mode.
        /// </summary>
        public ParamEnumViewItems QuickMenuIemAvailableItems { get; private set; }
        /// <summary>
        /// Available quick menu destinations for IFB mode.
        /// </summary>
        public ParamEnumViewItems QuickMenuIfbAvailableItems { get; private set; }
        /// <summary>
        /// Autostatus config.
        /// </summary>
        public AutoStatus AutoStatus { get; private set; }
        /// <summary>
        /// Led brightness config.
        /// </summary>
        public LedBrightness LedBrightness { get; private set; }
        /// <summary>
        /// Last stored battery voltage value.
        /// </summary>
        public BatteryVoltage BatteryVoltage { get; private set; }
        /// <summary>
        /// Charge time in minutes
        /// </summary>
        public BatteryChargeTime BatteryChargeTime { get; private set; }
        /// <summary>
        /// Type of battery.
        /// </summary>
        public BatteryType BatteryType { get; private set; }
        /// <summary>
        /// Top led settings.
        /// </summary>
        public LedTop LedTop { get; private set; }
        /// <summary>
        /// Display direction settings.
        /// </summary>
        public DisplayDirection DisplayDirection { get; private set; }
        /// <summary>
        /// Panel lock settings.
        /// </summary>
        public VolumeLock VolumeLock { get; private set; }
        /// <summary>
        /// Modifies whether or not the vol level should be shown on IEM/IFB devices, "Show volume" param.
        /// </summary>
        public BoolData ShowVolume { get; private set; }
        /// <summary>
        /// The modality AND/OR whether converts one condition or the other.
        /// </summary>
        public VolumeLockMode VolumeLockMode { get; private set; }
        /// <summary>
        /// Filled from AUDIO replies with the AUDIO_MONO_OUT subcommand; whether the unit offers it
        /// is tracked by IsMonoOutSupported.
        /// </summary>
        public MonoOut MonoOut { get; private set; }

        #region Static device params view items

        /// <summary>
        /// Shared by all instances and built once by the static constructor.
        /// </summary>
        public static ParamEnumViewItems VolumeBoostItems { get; private set; }
        #endregion

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// Built once for all instances. The list order is the display order, and each value must
        /// be a VolBoost member below VolBoost.VolBoost_Count to pass the checks on read and write.
        /// </summary>
        static TIProc()
        {
            // Text is the label shown, and Value is the enum member cast to int, which is what
            // SendCmd_WriteVolBoost takes back after a cast to VolBoost.
            VolumeBoostItems = new ParamEnumViewItems
                {
                    new ParamEnumViewItem { Text = "OFF", Value = (int)VolBoost.VolBoost_OFF }
                    , new ParamEnumViewItem { Text = "5 dB", Value = (int)VolBoost.VolBoost_5dB }
                    , new ParamEnumViewItem { Text = "10 dB", Value = (int)VolBoost.VolBoost_10dB }
                    , new ParamEnumViewItem { Text = "15 dB", Value = (int)VolBoost.VolBoost_15dB }
                };
        }

        /// <summary>
        /// The unit and its receiver answer on address 1, little endian. The channel memory is
        /// built when the configuration reply gives its size.
        /// </summary>
        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 1 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MPR50IFB)
        {
            // The upgrader keeps a reference to this processor and owns all firmware-upgrade
            // state.
            _upgrader = new Netv2FwUpgrader(this);
            // The receiver uses the first entry of _ad, the same address the command senders use
            // in the Sender setter.
            Receiver = new RfRx(_ad[0]);
            _receivers = new List<RfRx> { Receiver };
            // The sampler only calls PollStatusRead, so a timed poll is the same as a manual
            // SendCmd_ReadStatus.
            _statusSampler = new StatusSampler(PollStatusRead);
            BackgroundReader = new BackgroundReader(ReaderFunction);

            // Every mirrored parameter object is created here, so each property is non-null from
            // construction on, though it holds default values until its reply arrives.
            Errors = new Errors();
            Events = new Events();
            // Objects built with _endianness receive the byte order given to the base constructor,
            // which is little endian for this unit.
            Status = new Status(_endianness);
            DeviceConfig = new Config();
            Display = new DisplayExt();
            LedMode = new LedMode();
            PwrLimit = new PwrLimit();
            Eq = new Eq2B(_endianness);
            Mix = new Mix();
            OutMode = new OutMode();
            Balance = new Balance();
            OutLoad = new OutLoad();
            HPJack = new HPJack();
            IemIfb = new IemIfb();
            // Starts empty; each PANEL_CFG quick-menu reply adds or replaces the entry for the
            // mode it carries, and BrowseMain asks for both IFB and IEM.
            QuickMenus = new Dictionary<IemIfb.Mode, QuickMenu>();
            // Fills the two lists of allowed quick-menu targets; it must run after QuickMenus
            // exists only by convention, since it touches neither.
            UpdateQuickMenuAvailableItems();
            AutoStatus = new AutoStatus(_endianness);
            LedBrightness = new LedBrightness();
            BatteryVoltage = new BatteryVoltage(_endianness);
            BatteryChargeTime = new BatteryChargeTime(_endianness);
            BatteryType = new BatteryType();
            LedTop = new LedTop();
            DisplayDirection = new DisplayDirection();
            VolumeLock = new VolumeLock();
            ShowVolume = new BoolData();
            VolumeLockMode = new VolumeLockMode();
            MonoOut = new MonoOut();
            // The range keeps its default limits until an RXCONFIG reply copies the receiver
            // frequency limits into it.
            RemoteScanRange = new RemoteScanRange();
            // The collection holds this same RemoteScanRange object, so limit updates made on
            // RXCONFIG show through both properties.
            RemoteScanRanges = new RemoteScanRanges { RemoteScanRange };
        }
        #endregion

        #region Message handling

        /// <summary>
        /// Returns true when some handler consumed the reply. The order is receiver, then
        /// DecodeRxMsg, then the base processor, and the first that returns true wins. Decoding
        /// exceptions turn into error responses instead of leaving the method.
        /// </summary>
        public override bool HandleRxMsg(Msg mgs)
        {
            // Stays false, and no event is raised, when the message comes from another source
            // address.
            bool ret = false;
            // Stays true for receiver-handled replies; only DecodeRxMsg can clear it.
            bool raiseEvt = true;

            // Messages reaching this processor are expected to be NETv2 messages; the header
            // source address decides ownership.
            NETv2Msg msg = mgs as NETv2Msg;
            if (IsMsgForMe(msg.Header.Source))
            {
                // A reply with any code other than OK is not decoded at all and is reported as an
                // unhandled command.
                if (msg.ResponseCode == NetMsg.RespCode.OK)
                {
                    try
                    {
                        // The receiver sees every OK reply first, so a command it recognizes never
                        // reaches DecodeRxMsg or the base processor.
                        ret = Receiver.HandleRxMsg(msg);
                        if (ret)
                        {
                            switch (msg.Command)
                            {
                                // After the receiver stored its RX configuration, the
                                // channel-memory validation limits are rebuilt from it. MHz values
                                // become Hz, so a MinFreqMHz of 470 gives 470000000. This
                                // dereferences the manager created on the first CONFIG reply.
                                case NETv2Msg.Cmd.RXCONFIG:
                                    _chMemWrManager.ValidationData = new ChMem.ValidationData(Receiver.RxConfig.MinFreqMHz * 1000000, Receiver.RxConfig.MaxFreqMHz * 1000000, (int)Receiver.RxConfig.PllStepHz, null);

                                    // Update remote scan range.
                                    RemoteScanRange.MinFreqHz = _chMemWrManager.ValidationData.MinFreqHz;
                                    // The scan range mirrors the same validation limits, so
                                    // IsFreqInRange and channel-memory validation agree.
                                    RemoteScanRange.MaxFreqHz = _chMemWrManager.ValidationData.MaxFreqHz;

                                    break;
                            }
                        }
                        else
                        {
                            // DecodeRxMsg sets raiseEvt itself through its out parameter, so this
                            // assignment is the value it starts from.
                            raiseEvt = true;
                            ret = DecodeRxMsg(msg, out raiseEvt);
                            if (!ret)
                            {
                                // Commands that neither the receiver nor this class knows fall
                                // back to the shared base handling, such as WHO.
                                ret = base.HandleRxMsg(msg);
                                
                                if ( ret && ( NETv2Msg.Cmd.WHO == msg.Command ) )
                                {
                                    // After a WHO reply the node identity is known; mono out
                                    // counts as supported from hardware revision 7 up, so revision
                                    // 6 gives false and revision 7 gives true.
                                    IsMonoOutSupported = (_node.ID.HWRev >= 7);
                                }
                            }
                        }

                        // Reached when no handler took the reply, including known commands with an
                        // unknown subcommand, where DecodeRxMsg returns false.
                        if (!ret)
                        {
                            OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                        }
                        else if (raiseEvt)
                        {
                            // Listeners get the command and subcommand codes as bytes to tell
                            // which mirrored value changed.
                            OnDataChanged((byte)msg.Command, (byte)msg.SubCommand);
                        }
                    }
                    catch (MsgPayloadSizeException e)
                    {
                        // Size errors are logged under the unit's commercial name and reported as
                        // a wrong payload size instead of a generic exception.
                        Norberio.Common.Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                        OnErrorResponse(msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                    }
                    catch (Exception e)
                    {
                        // Any other exception, including MsgPayloadDataException from the volume
                        // boost check, is logged and reported as RAISED_EX.
                        Norberio.Common.Log.TraceException(e, WDevice.GetCommercialName(_device.DeviceModel));
                        OnErrorResponse(msg, Msg.ParseError.RAISED_EX, e);
                    }
                }
                else
                {
                    // A non-OK response code from this unit is reported with the same code as an
                    // unknown command.
                    OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                }
            }
            // False both for foreign messages and for unhandled or failed ones, so callers cannot
            // tell them apart by the return value.
            return ret;
        }
        
        /// <summary>
        /// Decodes the replies owned by this class into the mirrored parameter objects. It returns
        /// false for an unknown command or subcommand. raiseEvt comes back true except for
        /// channel-memory replies, where the manager decides.
        /// </summary>
        private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
        {
            // Overwritten to true before the switch; each default branch resets it to false.
            bool ret = false;
            raiseEvt = true;

            // Handle messages in this class by elementary data type and command number.
            ret = true;
            // Decoders with offset 0 read the payload from its start. Those with offset 1 skip the
            // first payload byte. The quick-menu case reads bytes 1 and 2 directly.
            switch (msg.Command)
            {
                #region Status & Health
                case NETv2Msg.Cmd.STATUS:

                    // Status is decoded first, so the pending flags and scan data checked below
                    // come from this same reply.
                    Status.SetFromPayload(msg.Payload, 0);

                    // If there are some issues on the device or some errors are reported retrieve them.
                    if (Status.ErrorsPending)
                    {
                        // A status reply with the errors-pending flag queues an errors read; that
                        // read does nothing while the bootloader runs.
                        SendCmd_ReadErrors();
                    }
                    if (Status.EventsPending)
                    {
                        // Likewise, pending events queue an events read, whose reply can trigger a
                        // full re-browse.
                        SendCmd_ReadEvents();
                    }

                    // Send the scan data to scanning gui.
                    if (Status.IsScanData)
                    {
                        // Scan samples arrive inside status replies; both RSSI values and the
                        // scanned frequency go to the only receiver for the scanning view.
                        _receivers[0].OnNewScanData(Status.RssiA, Status.RssiB, Status.Scan.Freq);
                    }                        
                    
                    break;                        
                case NETv2Msg.Cmd.APPVER:
                    // One APPVER payload holds two versions. The one at offset 0 becomes the main
                    // version, and the one at offset 4 becomes AppVersion; the boolean passed last
                    // differs between the two.
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MPR50IFB, true);
                    AppVersion = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MPR50IFB, false);
                    break;
                // Only erase, write and read bootloader replies are accepted, and only while an
                // upgrade is running.
                case NETv2Msg.Cmd.BOOTLOADER:
                    switch (msg.SubCommand)
                    {
                        case NETv2Msg.SubCmd.BL_ERASE:
                        case NETv2Msg.SubCmd.BL_WRITE:
                        case NETv2Msg.SubCmd.BL_READ:

                            // Outside an upgrade these replies count as unhandled and are reported
                            // as errors.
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
                #endregion
                #region Errors & Events
                // While the bootloader runs, an ERRORS reply is accepted as handled but not
                // decoded, so Errors keeps its previous content.
                case NETv2Msg.Cmd.ERRORS:

                    // Not for BL.
                    if (!_node.Who.IsBLRunning)
                    {
                        // At least one payload byte is needed; an empty payload raises a size
                        // error that HandleRxMsg reports.
                        if (msg.PayloadSize >= 1)
                        {
                            Errors.SetFromPayload(msg.Payload, 0);
                        }
                        else
                        {
                            throw new MsgPayloadSizeException("Invalid Errors payload size.");
                        }
                    }
                    break;                        
                case NETv2Msg.Cmd.EVENTS:

                    if (msg.PayloadSize >= 0)
                    {
                        // The event codes are replaced by the decoded payload before the check
                        // below.
                        Events.SetFromPayload(msg.Payload, 0);

                        // See 7244. On "Apply to ALL" need to update the display. 
                        if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                        {
                            // A parameter-modified event re-reads every main and receiver
                            // parameter, so values changed on the unit, for example by an
                            // apply-to-all, reach the mirror.
                            BrowseMain();
                            Receiver.Browse();
                        }
                    }
                    else
                    {
                        throw new MsgPayloadSizeException("Invalid Events payload size.");
                    }

                    break;
                #endregion

                #region Config, Device mode & Display

                case NETv2Msg.Cmd.CONFIG:
                    // The configuration reply carries the channel-memory group and channel counts
                    // used just below.
                    DeviceConfig.SetFromPayload(msg.Payload, 0);
                    // The channel memory takes its size from the first configuration reply.
                    if (_chMemWrManager == null)
                    {
                        // Created once with the group and channel counts of the first CONFIG
                        // reply; later CONFIG replies update DeviceConfig but do not resize the
                        // manager. SyncGroup, 100, is passed in as well.
                        _chMemWrManager = new ChMemMgr(this, DeviceConfig.ChMemGroups, DeviceConfig.ChMemChannels, 250, _endianness, SyncGroup);
                    }
                    break;

                case NETv2Msg.Cmd.MEMCHANNEL:
                case NETv2Msg.Cmd.MEMGROUP:

                    // The manager returns true when it consumed the reply as part of its own
                    // transfer; then no data-changed event is raised, and replies it did not
                    // consume still raise one.
                    raiseEvt = !_chMemWrManager.RxMsg(msg);
                    break;

                case NETv2Msg.Cmd.DISPLAY:
                    Display.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.DISPLAY_OFF_TIMEOUT:    
                    // Exactly one payload byte is accepted; any other size raises a size error.
                    if (msg.PayloadSize == 1)
                    {
                        Display.SetOffTimeoutFromPayload(msg.Payload, 0);
                    }
                    else
                    {
                        throw new MsgPayloadSizeException("Invalid Display OFF timeout payload size.");
                    }
                    break;
                    
                   
                case NETv2Msg.Cmd.LED_MODE:

                    LedMode.SetFromPayload(msg.Payload, 0);

                    break;
                    
                #endregion

                #region Pwr limit & Vol Boost
                case NETv2Msg.Cmd.PWR_LIMIT:       

                    // Decoding starts at offset 1, unlike the offset-0 decoders for config,
                    // display and mix.
                    PwrLimit.SetFromPayload(msg.Payload, 1);                     

                    break;

                case NETv2Msg.Cmd.VOL_BOOST:       

                    // Needs exactly one byte, and that byte must be below VolBoost_Count; a byte
                    // of 4 or more with four boost levels raises a data error, not a size error.
                    if (msg.PayloadSize == 1)
                    {
                        int val = msg.Payload[0];
                        // Only values below VolBoost.VolBoost_Count are stored. Anything else is a data
                        // error, not a size error.
                        if (val < (int)VolBoost.VolBoost_Count)
                        {
                            // VolBoost has no setter call elsewhere in this class, so this is the
                            // only place its value changes.
                            this.VolBoost = (VolBoost)val;
                        }
                        else
                        {
                            throw new MsgPayloadDataException("Invalid volume boost value.");
                        }
                    }
                    else
                    {
                        throw new MsgPayloadSizeException("Invalid volume boost payload size.");
                    }
                    break;
                #endregion
                #region Equalizer
                case NETv2Msg.Cmd.EQ:

                    // One EQ reply is read per band, as BrowseMain requests LOW and HIGH
                    // separately; the band is taken from the payload by the Eq2B decoder.
                    Eq.SetFromPayload(msg.Payload, 1);
                    
                    break;
                #endregion
                #region Mix, Out mode, Balance, Out Load, Hp Jack
                case NETv2Msg.Cmd.MIX:
                    
                    Mix.SetFromPayload(msg.Payload, 0);
                    break;

                 case NETv2Msg.Cmd.OUT_MODE:

                    OutMode.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.BALANCE:
                    
                    Balance.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.OUT_LOAD:
                    
                    OutLoad.SetFromPayload(msg.Payload, 0);
                    break;

                case NETv2Msg.Cmd.HEAD_JACK:
                    
                    HPJack.SetFromPayload(msg.Payload, 0);
                    break;

                #endregion
                #region IEM/IFB

                // Only the operating-mode subcommand is understood; other IEM/IFB subcommands come
                // back as unhandled.
                case NETv2Msg.Cmd.IEM_IFB_PARAM:

                    switch (msg.SubCommand)
                    {

                        case NETv2Msg.SubCmd.OP_MODE:
                        {
                            IemIfb.SetFromPayload(msg.Payload, 1);

                            break;
                        }
                        default:

                            ret = false;
                            break;
                    }

                    break;

                case NETv2Msg.Cmd.PANEL_CFG:

                    switch (msg.SubCommand)
                    {

                        case NETv2Msg.SubCmd.PANEL_CFG_QUICK_MENU2:
                        {
                            // Byte 1 selects the IEM or IFB mode and byte 2 the quick-menu target;
                            // the indexer adds the key on the first reply and overwrites it later.
                            IemIfb.Mode mode = (IemIfb.Mode)msg.Payload[1];
                            QuickMenus[mode] = (QuickMenu)msg.Payload[2];
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_LED_BRIGHTNESS:
                        {
                            // The panel-configuration decoders all start at offset 1, like the
                            // other subcommand replies.
                            LedBrightness.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_DPY_DIR:
                        {
                            DisplayDirection.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_TOP_LED:
                        {
                            LedTop.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK:
                        {
                            VolumeLock.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_SHOW_VOL:
                        {
                            ShowVolume.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        case NETv2Msg.SubCmd.PANEL_CFG_VOL_LOCK_MODE:
                        {
                            VolumeLockMode.SetFromPayload(msg.Payload, 1);
                            break;
                        }
                        // Any panel subcommand not listed, including ones this class can write, is
                        // reported as unhandled.
                        default:

                            ret = false;
                            break;                            
                    }

                    break;
                #endregion
                #region AutoStatus 
                case NETv2Msg.Cmd.AUTOSTATUS:

                    // AutoStatus is decoded from offset 0; its Enabled flag is what ReaderFunction
                    // checks before queuing a status read.
                    AutoStatus.SetFromPayload(msg.Payload, 0);
                    break;
                #endregion
                #region Battery
                case NETv2Msg.Cmd.BATTERY:
                    // Voltage, charge time and type share the BATTERY command and are told apart
                    // by subcommand; IsBatteryRechargable reads the type decoded here.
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

                            ret = false;
                            break;
                    }
                    break;
                #endregion
                #region mono out

                case NETv2Msg.Cmd.AUDIO:
                    // Mono out is the only AUDIO subcommand accepted here.
                    switch (msg.SubCommand)
                    {
						case NETv2Msg.SubCmd.AUDIO_MONO_OUT: 
                             MonoOut.SetFromPayload(msg.Payload, 1);
                             break;
                         default:
                            ret = false;
                            break;
                    }
                    break;

                #endregion
                // Commands unknown here return false so HandleRxMsg can try the base processor
                // next.
                default:
                    ret = false;
                    break;
            }
            return ret;
        }
        #endregion

        #region ExecBrowse, PollwrRead
        /// <summary>
        /// Start browse cycle in derived class.
        /// </summary>
        protected override void ExecBrowse()
        {
            // Every mode except technical info opens the unit with the browse password before the
            // base browse runs.
            if (_browseData.Mode != WDevice.BrowsingMode.TECHNICAL_INFO)
            {
                SendCmd_Open(_browseData.Password);
            }

            // The base browse runs between the first open and the mode-specific reads, so its
            // commands are queued in that position.
            base.ExecBrowse();

            // Each mode queues its own read set after the base browse; UPGRADE queues nothing
            // extra.
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.OPEN:
                    // OPEN sends the password a second time and then only the config and tuning
                    // reads needed to start.
                    SendCmd_Open(_browseData.Password);
                    SendCmd_ReadConfig();
                    this.Receiver.SendCmd_ReadTuneCh();
                    // The config read is queued ahead of the RX config read, so the channel-memory
                    // manager exists by the time the RXCONFIG reply is decoded, provided replies
                    // come back in send order.
                    this.Receiver.SendCmd_ReadRxConfig();
                    break;

                case WDevice.BrowsingMode.ON_LINE:
                    // Online mode reads every mirrored parameter of the unit and then of the
                    // receiver.
                    BrowseMain();
                    Receiver.Browse();
                    break;

                case WDevice.BrowsingMode.UPGRADE:
                    break;

                case WDevice.BrowsingMode.BACKUP_RESTORE:
                    // Backup and restore reads config first for the same reason as OPEN, then the
                    // receiver name, tuning and RX config.
                    SendCmd_ReadConfig();
                    this.Receiver.SendCmd_ReadName();
                    this.Receiver.SendCmd_ReadTuneFreq();
                    this.Receiver.SendCmd_ReadTuneCh();
                    this.Receiver.SendCmd_ReadRxConfig();
                    break;

                case WDevice.BrowsingMode.PARTIAL_LOCKED:
                    // A partially locked unit gets a third open attempt after the base browse and
                    // nothing else.
                    SendCmd_Open(_browseData.Password);
                    break;
            }

            // Always the last command
            SendCmd_ReadWho();
        }

        /// <summary>
        /// Queues a read for every unit-level parameter this class mirrors. It runs on online
        /// browse and again whenever an event reports modified parameters, so adding a parameter
        /// means adding its read here.
        /// </summary>
        private void BrowseMain()
        {
            // Status goes first and at high priority, so pending errors or events are found early.
            SendCmd_ReadStatus();
            SendCmd_ReadConfig();
            SendCmd_ReadDisplay();
            SendCmd_ReadDisplayOffTimeout();
            SendCmd_ReadLedMode();
            SendCmd_ReadPwrLimit();
            SendCmd_ReadVolBoost();
            // The equalizer is read once per band, because each reply carries a single band.
            SendCmd_ReadEq(Eq2B.Band.LOW);
            SendCmd_ReadEq(Eq2B.Band.HIGH);
            SendCmd_ReadMix();
            SendCmd_ReadOutMode();
            SendCmd_ReadBalance();
            SendCmd_ReadOutLoad();
            SendCmd_ReadHPJack();
            SendCmd_ReadIemIfbOpMode();
            // One quick-menu read per mode fills both QuickMenus entries.
            SendCmd_ReadPanelCfgQuickMenu(IemIfb.Mode.IFB);
            SendCmd_ReadPanelCfgQuickMenu(IemIfb.Mode.IEM);
            SendCmd_ReadPanelCfgLedBrightness();
            SendCmd_ReadBatteryVolt();
            SendCmd_ReadBatteryCharge();
            SendCmd_ReadBatteryType();
            SendCmd_ReadPanelCfgLedTop();
            SendCmd_ReadPanelCfgDpyDir();
            SendCmd_ReadPanelCfgVolLock();
            SendCmd_ReadPanelCfgShowVol();
            SendCmd_ReadPanelCfgLockVolMode();
            SendCmd_ReadMonoOut();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Public pass-through to the base activity report, with percentage and message given
        /// unchanged.
        /// </summary>
        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Node opened.
        /// </summary>
        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            // Adds no behaviour to the base handling when the node opens.
            base.OnNodeOpened(sender, e);
        }
        #endregion

        #region SeldeVo.IUpgradable Members
        /// <summary>
        /// Handlers are attached to the upgrader directly, so they fire when it finishes.
        /// </summary>
        event ActivityDoneEventHandler IUpgradable.Done
        {
            add { _upgrader.Done += value; }
            remove { _upgrader.Done -= value; }
        }

        void IUpgradable.FwUpgrade(string fileName,
            FileType fileType,
            bool check,
            Version updatingVersion)
        {
            // The whole upgrade runs in the upgrader; its bootloader replies come back through
            // DecodeRxMsg.
            _upgrader.FwUpgrade(fileName, fileType, check, updatingVersion);
        }

        bool IUpgradable.IsBootRequired
        {
            // Both upgrade flags are stored by the upgrader, not by this class.
            get { return _upgrader.IsBootRequired; }
            set { _upgrader.IsBootRequired = value; }
        }

        bool IUpgradable.IsFwUpdateProcessActive
        {
            get { return _upgrader.IsFwUpdateProcessActive; }
            set { _upgrader.IsFwUpdateProcessActive = value; }
        }
        #endregion  
        
        #region Commands interface
        /// <summary>
        /// Send CMD_STATUS_READ.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            // The status read is the only read here sent with an explicit high priority, which
            // also applies to polls from the sampler and the background reader.
            _sender.SendCmd_ReadStatus(TxPriorityLevel.High);
        }
        
        /// <summary>
        /// Send CMD_CONFIG_READ.
        /// </summary>
        public void SendCmd_ReadConfig()
        {
            _sender.SendCmd_ReadConfig();
        }
        
        /// <summary>
        /// Send CMD_READ_WHO.
        /// </summary>
        public void SendCmd_ReadWho()
        {
            _sender.SendCmd_ReadWho();
        }
        
        /// <summary>
        /// Send CMD_ERROR_READ.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            // Skipped silently while the bootloader runs, matching the ERRORS decoder, which then
            // ignores the payload.
            if (!_node.Who.IsBLRunning)
            {
                _sender.SendCmd_ReadErrors();
            }
        }
        
        /// <summary>
        /// Send CMD_EVENT_READ.
        /// </summary>
        public void SendCmd_ReadEvents()
        {
            // Same bootloader guard as the errors read, so a status reply with pending flags sends
            // nothing during an upgrade.
            if (!_node.Who.IsBLRunning)
            {
                _sender.SendCmd_ReadEvents();
            }
        }

        /// <summary>
        /// Send CMD_DISPLAY_CFG_READ.
        /// </summary>
        public void SendCmd_ReadDisplay()
        {
            _sender.SendCmd_ReadDisplay();
        }

        /// <summary>
        /// Send CMD_DISPLAY_CFG_WRITE.
        /// </summary>
        public void SendCmd_WriteDisplay(int timeout, int contrast)
        {
            // Timeout must be 5..60 s and a multiple of 5: 25 passes, 27 and 65 throw. Contrast
            // must be 0..5. Both are sent as single bytes, contrast first.
            if (timeout < 5 || timeout > 60)
            {
                throw new InvalidParamException("Display low timeout out of range.");
            }

            if ( (timeout % 5) != 0 )
            {
                throw new InvalidParamException(
                    string.Format("Display low timeout must be mupliple of {0} seconds.", 5));
            }

            if (contrast < 0 || contrast > 5)
            {
                throw new InvalidParamException("Display contrast out of range.");
            }

            _sender.SendCmd_WriteDisplay((byte)contrast, (byte)timeout);
        }

        public void SendCmd_ReadDisplayOffTimeout()
        {
            _sender.SendCmd_ReadDisplayOffTimeout();
        }

        public void SendCmd_WriteDisplayOffTimeout(int value)
        {
            // Accepts 0..120 s in steps of 10 and sends the value in tens of seconds: 30 goes out
            // as 3, 35 throws for the step and 130 throws for the range.
            if (value >= 0 && value <= 120)
            {
                // Check multiple.
                if ((value % 10) == 0)
                {
                    _sender.SendCmd_WriteDisplayOffTimeout(value / 10);
                }
                else
                {
                    throw new InvalidParamException(
                        string.Format("Display OFF timeout must be multiple of {0} seconds.", 10));
                }
            }
            else
            {
                throw new InvalidParamException("Display OFF timeout out of range.");
            }
        }

        /// <summary>
        /// Save current configuration as preset.
        /// </summary>
        public void SendCmd_SavePreset(int index)
        {
            // The preset index goes to the sender without a range check here.
            _sender.SendCmd_SavePreset(index);
        }

        /// <summary>
        /// Load a preset.
        /// </summary>
        public void SendCmd_LoadPreset(int index)
        {
            // Same unchecked pass-through as saving a preset.
            _sender.SendCmd_LoadPreset(index);
        }

        public void SendCmd_ReadLedMode()
        {
            _sender.SendCmd_ReadLedMode();
        }

        public void SendCmd_WriteLedMode(LedMode.Mode mode)
        {
            _sender.SendCmd_WriteLedMode((byte)mode);
        }

        /// <summary>
        /// LS: 3.2.25 Power Limit - 0x03 0x11 0x01 [0x00..0x02] - OFF / 10 mW / 25 mW
        /// </summary>
        public void SendCmd_ReadPwrLimit()
        {
            _sender.SendCmd_ReadPwrLimit();
        }

        /// <summary>
        /// LS: 3.2.25 Power Limit - 0x03 0x11 0x01 [0x00..0x02] - OFF / 10 mW / 25 mW
        /// </summary>
        public void SendCmd_WritePwrLimit(PwrLimit.Limit value)
        {
            // Only enum values below PwrLimit.Limit.Num are sent; a cast integer at or above it
            // throws before anything goes out.
            if (value < PwrLimit.Limit.Num)
            {
                _sender.SendCmd_WritePwrLimit((int)value);
            }
            else
            {
                throw new InvalidParamException("Pwr limit out of range.");
            }
        }

        /// <summary>
        /// LS: 3.2.26 Volume boost - 0x03 0x12 0x01 [00;03] - OFF / 5 dB / 10 dB / 15 dB
        /// </summary>
        public void SendCmd_ReadVolBoost()
        {
            _sender.SendCmd_ReadVolBoost();
        }

        /// <summary>
        /// LS: 3.2.26 Volume boost - 0x03 0x12 0x01 [00;03] - OFF / 5 dB / 10 dB / 15 dB
        /// </summary>
        public void SendCmd_WriteVolBoost(VolBoost value)
        {
            // Same bound rule as the decoder: values at or above VolBoost_Count are rejected
            // before sending.
            if (value < VolBoost.VolBoost_Count)
            {
                _sender.SendCmd_WriteVolBoost((int)value);
            }
            else
            {
                throw new InvalidParamException("Volume boost out of range.");
            }
        }

        /// <summary>
        /// LS: 3.2.27.1 Equalizer - 0x03 0x15 0x00 [0..1] - Band
        /// </summary>
        public void SendCmd_ReadEq(Eq2B.Band band)
        {
            // The band is checked against Eq2B.Band.NUM before the read is sent.
            if (band < Eq2B.Band.NUM)
            {
                _sender.SendCmd_ReadEq((int)band);
            }
            else
            {
                throw new InvalidParamException("Invalid band selection.");
            }
        }

        /// <summary>
        /// LS: 3.2.27.2 Equalizer - 0x03 0x15 0x01 - Band, Value LSB, Value MSB 
        /// </summary>
        public void SendCmd_WriteEq(Eq2B.Band band, int value)
        {
            if (band < Eq2B.Band.NUM)
            {
                // The gain bounds are read from the Eq instance, and both ends are inclusive; a
                // value outside them throws and names the range in the message.
                if (value >= Eq.GAIN_MIN && value <= Eq.GAIN_MAX)
                {
                    _sender.SendCmd_WriteEq((int)band, value);
                }
                else
                {
                    throw new InvalidParamException(
                        string.Format("Invalid gain value ({0}). It must be comprised in [{1}..{2}] dB range.",
                            value, Eq.GAIN_MIN, Eq.GAIN_MAX));
                }
            }
            else
            {
                throw new InvalidParamException("Invalid band selection.");
            }
        }

        /// <summary>
        /// LS: 3.2.28 Mix - 0x03 0x16 0x00 - Read Mix Value
        /// </summary>
        public void SendCmd_ReadMix()
        {
            _sender.SendCmd_ReadMix();
        }
          
        /// <summary>
        /// LS: 3.2.29 Mix - 0x03 0x16 0x01 [0..100] - Write Mix Value
        /// </summary>
        public void SendCmd_WriteVolMix(int value)
        {
            // Both Mix bounds are inclusive and read from the Mix instance at call time.
            if (value >= this.Mix.MIN && value <= this.Mix.MAX)
            {
                _sender.SendCmd_WriteVolMix(value);
            }
            else
            {
                throw new InvalidParamException(
                        string.Format("Invalid mix value ({0}). It must be comprised in [{1}..{2}] range.",
                            value, this.Mix.MIN, this.Mix.MAX));
            }
        }

        /// <summary>
        /// LS: 3.2.30 Output mode - 0x03 0x17 0x00 Read Output mode
        /// </summary>
        public void SendCmd_ReadOutMode()
        {
            _sender.SendCmd_ReadOutMode();
        }

        /// <summary>
        /// LS: 3.2.31 Output mode - 0x03 0x17 0x01 [0..2] Set Output mode
        /// </summary>
        public void SendCmd_WriteOutMode(OutMode.Mode value)
        {
            // The output mode goes out as its integer value with no range check; IsBalanceEnabled
            // and IsMixEnabled depend on the mode read back.
            _sender.SendCmd_WriteOutMode((int)value);
        }

        /// <summary>
        /// LS: 3.2.32 Balance - 0x03 0x18 0x00 -  Get Balance
        /// </summary>
        public void SendCmd_ReadBalance()
        {
            _sender.SendCmd_ReadBalance();
        }

        /// <summary>
        /// LS: 3.2.33 Balance - 0x03 0x18 0x01 [-9..9] - Set Balance 
        /// </summary>
        public void SendCmd_WriteBalance(int value)
        {
            // Both Balance bounds are inclusive; the limits come from the Balance instance.
            if (value >= this.Balance.MIN && value <= this.Balance.MAX)
            {
                _sender.SendCmd_WriteBalance(value);
            }
            else
            {
                throw new InvalidParamException(
                        string.Format("Invalid balance value ({0}). It must be comprised in [{1}..{2}] range.",
                            value, this.Balance.MIN, this.Balance.MAX));
            }
        }

        public void SendCmd_ReadOutLoad()
        {
            _sender.SendCmd_ReadOutLoad();
        }
        
        public void SendCmd_WriteOutLoad(OutLoad.Load value)
        {
            // Sent unchecked as the enum's integer value, like the other enum writes without a Num
            // member.
            _sender.SendCmd_WriteOutLoad((int)value);
        }
        
        public void SendCmd_ReadHPJack()
        {
            _sender.SendCmd_ReadHPJack();
        }

        public void SendCmd_WriteHPJack(HPJack.Type value)
        {
            _sender.SendCmd_WriteHPJack((int)value);
        }
        
        public void SendCmd_ReadIemIfbOpMode()
        {
            _sender.SendCmd_ReadIemIfbOpMode();
        }
        
        public void SendCmd_WriteIemIfbOpMode(IemIfb.Mode mode)
        {
            // Written unchecked; the mode read back decides which quick-menu list applies.
            _sender.SendCmd_WriteIemIfbOpMode((int)mode);
        }

        /// <summary>
        /// Save all device parameters.
        /// </summary>
        public void SendCmd_SaveAllParam()
        {
            // Sends the save-parameters command of the sender; nothing is checked or cached here.
            _sender.SendCmd_SaveParam();
        }

        public void SendCmd_ReadPanelCfgQuickMenu(IemIfb.Mode mode)
        {
            // The mode byte selects which of the two quick menus the reply will update.
            _sender.SendCmd_ReadPanelCfgQuickMenu2((byte)mode);
        }

        public void SendCmd_WritePanelCfgQuickMenu(IemIfb.Mode mode, QuickMenu value)
        {
            // Mode and target go out as bytes; callers are expected to choose the target from the
            // matching available-items list.
            _sender.SendCmd_WritePanelCfgQuickMenu2((byte)mode, (byte)value);
        }
        
        public void SendCmd_ReadPanelCfgLedBrightness()
        {
            _sender.SendCmd_ReadPanelCfgLedBrightness();
        }

        public void SendCmd_WritePanelCfgLedBrightness(int value)
        {
            // Bounds come from the LedBrightness members and are inclusive; the value is sent as
            // one byte.
            if (value >= LedBrightness.Min && value <= LedBrightness.Max)
            {
                _sender.SendCmd_WritePanelCfgLedBrightness((byte)value);
            }
            else
            {
                throw new InvalidParamException(
                    string.Format("Led brightness value must be in {0}..{1} range", LedBrightness.Min, LedBrightness.Max));
            }
        }
        
        public void SendCmd_ReadPanelCfgDpyDir()
        {
            _sender.SendCmd_ReadPanelCfgDpyDir();
        }

        public void SendCmd_WritePanelDpyDir(DisplayDirection.Dir value)
        {
            _sender.SendCmd_WritePanelDpyDir((byte)value);
        }
        
        public void SendCmd_ReadPanelCfgLedTop()
        {
            _sender.SendCmd_ReadPanelCfgLedTop();
        }

        public void SendCmd_WritePanelLedTop(LedTop.Mode value)
        {
            _sender.SendCmd_WritePanelLedTop((byte)value);
        }
        
        public void SendCmd_ReadPanelCfgVolLock()
        {
            _sender.SendCmd_ReadPanelCfgVolLock();
        }

        public void SendCmd_WritePanelCfgVolLock(int maxVolume, int fixedVolume)
        {
            // Both values must lie in VOL_MIN..VOL_MAX, that is -64..0: -70 throws and 0 passes.
            // These throw a plain Exception rather than InvalidParamException.
            if (maxVolume < VOL_MIN || maxVolume > VOL_MAX)
            {
                throw new Exception("Max volume value invalid");
            }

            if (fixedVolume < VOL_MIN || fixedVolume > VOL_MAX)
            {
                throw new Exception("Fixed volume value invalid");
            }

            _sender.SendCmd_WritePanelCfgVolLock(maxVolume, fixedVolume);
        }
        
        public void SendCmd_ReadPanelCfgShowVol()
        {
            _sender.SendCmd_ReadPanelCfgShowVol();
        }

        public void SendCmd_WritePanelCfgShowVol(bool show)
        {
            // The flag goes to the sender unchanged.
            _sender.SendCmd_WritePanelCfgShowVol(show);
        }
        
        public void SendCmd_ReadPanelCfgLockVolMode()
        {
            _sender.SendCmd_ReadPanelCfgLockVolMode();
        }

        public void SendCmd_WritePanelCfgLockVolMode(VolumeLockMode.Mode value)
        {
            // The lock mode goes out as its integer value without a check.
            _sender.SendCmd_WritePanelCfgLockVolMode((int)value);
        }

        public void SendCmd_ReadAutoStatus()
        {
            _sender.SendCmd_ReadAutoStatus();
        }
        
        /// <summary>
        /// Enabling needs a non-zero period, so the default ms of 0 is only valid for disabling.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms = 0)
        {
            if (enabled && ms == 0)
            {
                throw new InvalidParamException("Can't enable autostatus with 0 ms period.");
            }

            // If the connection is USB, the device itself does the autostatus.
            if (((IDeviceConnection)Parent).ConnectionData.LogicalPort == ConnectionData.LogicPort.SiUSB)
            {
                // Over USB the unit itself produces autostatus, so the command goes to the device.
                _sender.SendCmd_WriteAutoStatus(enabled, ms);
            }
            else
            {
                // Over any other link the host sampler polls status instead, and nothing is sent
                // to the unit to enable it.
                if (enabled)
                {
                    _statusSampler.Start(ms);
                }
                else
                {
                    _statusSampler.Stop();
                }
            }
        }

        public void SendCmd_ReadBatteryVolt()
        {
            _sender.SendCmd_ReadBatteryVolt();
        }
        
        public void SendCmd_ReadBatteryCharge()
        {
            _sender.SendCmd_ReadBatteryCharge();
        }

        public void SendCmd_ReadBatteryType()
        {
            _sender.SendCmd_ReadBatteryType();
        }

        /// <summary>
        /// Read-only request; the reply lands in MonoOut through the AUDIO case.
        /// </summary>
        public void SendCmd_ReadMonoOut() {
            _sender.SendCmd_ReadMonoOut();
        }

        public void SendCmd_WriteMonoOut( MonoOut.Mode value ) {
            // The mode is written as a byte whether or not IsMonoOutSupported is true.
            _sender.SendCmd_WriteMonoOut( (byte)value );
        }

        #region IChMemMgr Members

        /// <summary>
        /// All channel memory has been read.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            // Subscribing dereferences the manager, so it needs the first CONFIG reply; before
            // that it throws a NullReferenceException.
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }

        /// <summary>
        /// All channel memory has been written.
        /// </summary>
        public event ActivityDoneEventHandler WrDone
        {
            // Same precondition as RdDone: the manager must exist.
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        /// <summary>
        /// R/W or abort by user.
        /// </summary>
        public event EventHandler Failed
        {
            // Failures and user aborts of either direction are raised by the manager itself.
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        /// <summary>
        /// Write chmem to device.
        /// </summary>
        /// <param name="chMem"></param>
        /// <param name="All">No meaning in this device.</param>
        /// <returns></returns>
        public bool WriteChMem(ChMem chMem, bool All = true)
        {
            // All is forwarded to the manager even though it has no meaning for this unit.
            return _chMemWrManager.WriteChMem(chMem, All);
        }

        /// <summary>
        /// Write from file.
        /// </summary>
        public bool WriteChMem(string file, bool All = true)
        {
            // File-based write, delegated entirely to the manager.
            return _chMemWrManager.WriteChMem(file, All);
        }

        /// <summary>
        /// Read and save all.
        /// </summary>
        public bool ReadChMem(string file, bool All = true)
        {
            // Reads all memory and saves it to the file, through the manager.
            return _chMemWrManager.ReadChMem(file, All);
        }

        /// <summary>
        /// Read chmem from device.
        /// </summary>
        /// <param name="firstGr">First group to read.</param>
        /// <param name="nGroups">Number of groups to read.</param>
        /// <param name="firstCh">First channel of each group to read.</param>
        /// <param name="nChannels">Number of channels to read.</param>
        /// <param name="All">No meaning in this device.</param>
        /// <returns></returns>
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels,
            bool All = true)
        {
            // Range and count arguments go to the manager without checks here.
            return _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        }

        /// <summary>
        /// Read chmem from device.
        /// </summary>
        public bool ReadChMem(bool All = true)
        {
            // Whole-memory read through the manager.
            return _chMemWrManager.ReadChMem(All);
        }

        /// <summary>
        /// Read extended ch names.
        /// </summary>
        public bool ReadChNamesExp()
        {
            // Extended channel names are not supported; every method for them throws.
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Read extended ch names.
        /// </summary>
        public bool ReadChNamesExp(int firstCh, int nChannels)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Write extended ch names.
        /// </summary>
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// NETv2 memory struct.
        /// </summary>
        public ChMem ChMem { get { return _chMemWrManager.ChMem; } }

        /// <summary>
        /// Chmem Manager in progress.
        /// </summary>
        public bool Running { get { return _chMemWrManager.Running; } }

        /// <summary>
        /// Extended ch name support.
        /// </summary>
        public bool IsChNameExpSupported { get { return _chMemWrManager.IsChNameExpSupported; } }

        /// <summary>
        /// Chmem validation.
        /// </summary>
        public ChMem.ValidationData ChMemValidationData { get { return _chMemWrManager.ValidationData; } }

        /// <summary>
        /// Like the other channel-memory properties, this needs the manager to exist.
        /// </summary>
        public bool IsChCompanderSupported { get { return _chMemWrManager.IsChCompanderSupported; } }

        /// <summary>
        /// Constant 100, also passed to the manager constructor on the first CONFIG reply.
        /// </summary>
        public int SyncGroup { get { return 100; } }

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            // Throws on every call; this unit does not support this read.
            throw new Exception("Not supported by this device.");
        }


        /// <summary>
        /// Send CMD_MEM_WCH_G_HEADER.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="locked"></param>
        /// <param name="hidden"></param>
        /// <param name="name"></param>
        /// <param name="descr">No meaning in this device.</param>
        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            // The description is passed on even though it has no meaning for this unit.
            _sender.SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        }

        /// <summary>
        /// Send CMD_MEM_RCH_G_HEADER.
        /// </summary>
        /// <param name="gr"></param>
        public void SendCmd_ReadGrHeader(int gr)
        {
            _sender.SendCmd_ReadGrHeader(gr);
        }

        /// <summary>
        /// Send CMD_MEM_RCH_RF_DATA.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="ch"></param>
        public void SendCmd_ReadCh(int gr, int ch)
        {
            // Group and channel indexes go to the sender unchecked; the reply returns as
            // MEMCHANNEL or MEMGROUP.
            _sender.SendCmd_ReadCh(gr, ch);
        }

        /// <summary>
        /// Send CMD_MEM_WCH_RF_DATA.
        /// </summary>
        /// <param name="gr"></param>
        /// <param name="ch"></param>
        /// <param name="flags"></param>
        /// <param name="freq"></param>
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            // Flags and frequency are passed through; range checks, if any, come from the
            // manager's validation data.
            _sender.SendCmd_WriteCh(gr, ch, flags, freq);
        }

        /// <summary>
        /// Send CMD_MEM_WCH_RF_DATA_EXP.
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="name"></param>
        /// <param name="nr"></param>
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Send CMD_MEM_RCH_RF_DATA_EXP.
        /// </summary>
        /// <param name="ch"></param>
        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Get all tunable chs.
        /// </summary>
        public List<ITunableChannel> TunableChannels
        {
            // Builds a new list on each call, so changing the returned list does not affect
            // _receivers.
            get { return _receivers.Cast<ITunableChannel>().ToList(); } 
        }
        #endregion

        /// <summary>
        /// Rebuilds both quick-menu target lists and clears existing ones instead of replacing
        /// them, so bindings to the same objects stay valid and repeated calls do not duplicate
        /// entries. IEM gets five targets and IFB four, without Balance/Mix; insertion order is
        /// display order.
        /// </summary>
        private void UpdateQuickMenuAvailableItems()
        {
            if (QuickMenuIemAvailableItems == null)
            {
                QuickMenuIemAvailableItems = new ParamEnumViewItems();
            }
            else
            {
                QuickMenuIemAvailableItems.Clear();
            }

            if (QuickMenuIfbAvailableItems == null)
            {
                QuickMenuIfbAvailableItems = new ParamEnumViewItems();
            }
            else
            {
                QuickMenuIfbAvailableItems.Clear();
            }

            QuickMenuIemAvailableItems.Add(new ParamEnumViewItem { Text = "Balance/Mix", Value = (int)QuickMenu.BalanceMix });
            QuickMenuIemAvailableItems.Add(new ParamEnumViewItem { Text = "Clone", Value = (int)QuickMenu.Clone });
            QuickMenuIemAvailableItems.Add(new ParamEnumViewItem { Text = "Channel", Value = (int)QuickMenu.Channel });
            QuickMenuIemAvailableItems.Add(new ParamEnumViewItem { Text = "Volume view", Value = (int)QuickMenu.Volume });
            QuickMenuIemAvailableItems.Add(new ParamEnumViewItem { Text = "OFF", Value = (int)QuickMenu.OFF });

            // No "Balance/Mix" for IFB.
            QuickMenuIfbAvailableItems.Add(new ParamEnumViewItem { Text = "Clone", Value = (int)QuickMenu.Clone });
            QuickMenuIfbAvailableItems.Add(new ParamEnumViewItem { Text = "Channel", Value = (int)QuickMenu.Channel });
            QuickMenuIfbAvailableItems.Add(new ParamEnumViewItem { Text = "Volume view", Value = (int)QuickMenu.Volume });
            QuickMenuIfbAvailableItems.Add(new ParamEnumViewItem { Text = "OFF", Value = (int)QuickMenu.OFF });
        }

        /// <summary>
        /// Callback for the status sampler, which starts only when autostatus is enabled on a
        /// non-USB link.
        /// </summary>
        private void PollStatusRead()
        {
            SendCmd_ReadStatus();
        }

        #endregion

        #region Timer handlers
        /// <summary>
        /// Timer-style handler that issues the same high-priority status read as PollStatusRead.
        /// </summary>
        private void OnTimerAutostatus_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendCmd_ReadStatus();
        }

        #endregion

        #region Background reader
        /// <summary>
        /// Starts background reading.
        /// </summary>
		public void BackgroundReaderStart() {
			// Starting and stopping only drive the reader; queued items stay until
			// BackgroundReaderClear.
			BackgroundReader.Start();
		}

        /// <summary>
        /// Stops background reading.
        /// </summary>
		public void BackgroundReaderStop() {
			BackgroundReader.Stop();
		}

        /// <summary>
        /// Adds new item to background reading.
        /// </summary>
        /// <param name="code">Command code.</param>
        /// <param name="period">Period (s).</param>
        public void BackgroundReaderAddItem(byte code, int period, byte[] param = null)
		{
			// Only the command code matters to ReaderFunction; the period and params are kept by
			// the reader.
			BackgroundReader.AddItem(code, period, param);
		}

        /// <summary>
        /// Adds new item to background reading.
        /// </summary>
        /// <param name="group">Command group.</param>
        /// <param name="code">Subcommand code.</param>
        /// <param name="period">Period (s).</param>
        /// <param name="param">payload params of the request message</param>
        public void BackgroundReaderAddItem(byte group, byte code, int period, byte[] param)
        {
            // The group-and-subcommand form is not supported and always throws.
            throw new NotImplementedException("Method not supported.");
        }
        /// <summary>
        /// Clear current content.
        /// </summary>
		public void BackgroundReaderClear() {
			// Removes all queued items from the reader.
			BackgroundReader.Clear();
		}

		/// <summary>
		/// Actual function which exectes commands stacked in items.
		/// </summary>
		/// <param name="items">Queue items.</param>
        private void ReaderFunction(List<BackgroundReaderItem> items) {
			// Execute queued messages.
			foreach (BackgroundReaderItem item in items) {
				// Only STATUS items do anything; every other code is skipped.
				switch ((NETv2Msg.Cmd)item.Code) {
					case NETv2Msg.Cmd.STATUS:
                        // While autostatus is enabled, status already arrives on its own, so no
                        // read is added.
                        if ( !AutoStatus.Enabled)
                        {
						    SendCmd_ReadStatus();
                        }
						break;
					default: 
						break;
				}
			}
		}
		#endregion


        #region IRemoteScanDevice ---
        //IRemoteScanDevice

        public RemoteScanRange RemoteScanRange { get; private set; }

        /// <summary>
        /// The one range of the receiver, RemoteScanRange.
        /// </summary>
        public RemoteScanRanges RemoteScanRanges { get; private set; }

        /// <summary>
        /// No predefined ranges and no scan steps are offered; both return null rather than empty
        /// lists.
        /// </summary>
        public List<RemoteScanRange> PredefinedSanRanges { get { return null; } }

        public List<int> ScanSteps { get { return null; } }

        /// <summary>
        /// Scanning is always reported as supported; the scan data itself arrives inside status
        /// replies.
        /// </summary>
        public bool IsScanSupported { get { return true; } }

        /// <summary>
        /// Define if freq is inside tuning range. 
        /// </summary>
        /// <param name="freqHz">Frequency to check.</param>
        public bool IsFreqInRange(int freqHz)
        {
            // Both limits are inclusive. With limits of 500000000 and 600000000 Hz, 600000000 is
            // in range and 600000001 is not; before the first RXCONFIG reply the default limits
            // apply.
            return this.RemoteScanRange.MinFreqHz <= freqHz && freqHz <= this.RemoteScanRange.MaxFreqHz;
        }

        /// <summary>
        /// Minimum time to evaluate scan point [ms/10].
        /// </summary>
        public int MinScanEvalTime { get { return 12; } }
        /// <summary>
        /// Defines if device must handle RSSI by issue autostatus.
        /// Note: IR, XSND-IR.
        /// </summary>
        public bool IsAutoStatusRequired { 
            get 
            {
                // Autostatus is required only on IR and XSND_IR links; every other logical port
                // returns false.
                IDeviceConnection modeDev = _device as IDeviceConnection;
                Debug.Assert(modeDev != null);

                switch (modeDev.ConnectionData.LogicalPort)
                {
                    case ConnectionData.LogicPort.IR:
                    case ConnectionData.LogicPort.XSND_IR:
                        return true;
                    default:
                        return false;
                }

            } 
        }

        /// <summary>
        /// Get channels number.
        /// </summary>
        public int ScanChannelsNum
        { 
            get 
            {
                // Always 1, since _receivers only ever holds Receiver.
                return _receivers.Count;
            } 
        }
        #endregion
        public bool IsRunning
        {
            // Reports the background reader state, not the channel-memory Running state.
            get { return this.BackgroundReader.IsRunning; }
        }


        #region NET V2 ----
        /// <summary>
        /// Ext sender interface.
        /// </summary>
        public override Sender Sender
        {
            set
            {
                // Builds two separate command senders on the same transport and address, one for
                // this unit and one for the receiver; only the setter is overridden.
                base._sender = new NetV2CmdSender(value, _ad[0], _endianness);

                // Receiver
                Receiver.Sender = new NetV2CmdSender(value, _ad[0], _endianness);
            }
        }        
        #endregion        

        #region Mp10/Mpr50 Specific

        /// <summary>
        /// Check if balance parameter is enabled.
        /// </summary>
        public bool IsBalanceEnabled 
        {
            get
            {
                // Balance applies only in L_R output mode, and mix only in MIX mode, so at most
                // one of the two is enabled at a time.
                return OutMode.Value == OutMode.Mode.L_R;
            }
        }

        /// <summary>
        /// Check if mix parameter is enabled.
        /// </summary>
        public bool IsMixEnabled
        {
            get
            {
                // True only for MIX output mode; it reflects the last OUT_MODE reply.
                return OutMode.Value == OutMode.Mode.MIX;
            }
        }

        #endregion

        #region Protocol

        /// <summary>
        /// Link to receiver.
        /// </summary>
        public override List<Channel> Channels
        {
            get
            {
                // Returns a new list with the single receiver on each call.
                return _receivers.Cast<Channel>().ToList();
            }
        }
        #endregion
        #region Battery
        public bool IsBatteryRechargable
        {
            get
            {
                // Only NI_MH and LIION count as rechargeable; any other type, including a default
                // before the first reply, gives false.
                switch (BatteryType.Value)
                {
                    case BatteryType.Type.NI_MH:
                    case BatteryType.Type.LIION:
                        return true;
                    default:
                        return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// False until a WHO reply is handled by the base processor, then set from the hardware
        /// revision.
        /// </summary>
        public bool IsMonoOutSupported { get; private set; }
    }
}
