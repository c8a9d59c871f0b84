/*
 * TIProc drives a two-receiver unit over NETv2. The constructor creates one RfRx per address, and
 * the Sender setter gives the processor and each receiver its own command sender bound to that
 * address. HandleRxMsg picks the receiver by source address and routes errors, events and
 * channel-memory replies. For address-0 replies it lets DecodeMainMsg store unit-level data,
 * falling back to the receiver and then the base class. ExecBrowse queues the reads that fill
 * these objects, and the first CONFIG reply creates the ChMemMgr to which the channel-memory
 * members delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MCR42
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Main processor of the MCR42 (NETv2, big-endian): its two receivers answer on addresses 0 and
    /// 1, the unit itself on address 0. The extended status holds the unit status byte and then the
    /// status blocks of both receivers.
    /// </summary>
    public class TIProc : Processor, IChMemMgr, IChMemProcessor, IRemoteScanDevice
    {
        /// <summary>
        /// Values are indices into Receivers and into the address array given to the base; RxA is
        /// an alias, so it equals 0 like Rx1.
        /// </summary>
        public enum RX
        {
            Rx1 = 0,
            Rx2 = 1,
            RxA = Rx1,
        }

        /// <summary>
        /// Display strings aligned index for index with SQUELCH_VALUES; both arrays have 15
        /// entries, so an edit to one needs the same edit to the other.
        /// </summary>
        public static string[] SQUELCH_TAB = {
            "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" };

        /// <summary>
        /// Squelch level by index of SQUELCH_TAB; "OFF" is -10.
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        /// <summary>
        /// Filled in the constructor in address order, and that order matters: STATUS_EXT parsing
        /// reads the receiver blocks in list order.
        /// </summary>
        public List<RfRx> Receivers { get; } = new List<RfRx>();
        public MainStatus Status { get; } = new MainStatus();
        public Config DeviceConfig { get; } = new Config();
        public Display Display { get; } = new Display();
        public HPConfig HPConfig { get; } = new HPConfig();
        public BaseWarning BaseWarning { get; } = new BaseWarning();
        public LineMode LineMode { get; } = new LineMode();

        /// <summary>
        /// Output level ranges in dBu: 38 is the COM output, 39 the LINE output (line range, then
        /// the mic range).
        /// </summary>
        public Dictionary<int, DeviceParam> DeviceParams { get; } = new Dictionary<int, DeviceParam>
        {
            { 38, new DeviceParam { ID = 38, Ranges = new List<ParamRange> { new ParamRange { Min = RfRx.OUT_COM_DBU_MIN, Max = RfRx.OUT_COM_DBU_MAX, Step = 1 } } } },
            { 39, new DeviceParam { ID = 39, Ranges = new List<ParamRange> {
                new ParamRange { Min = RfRx.OUT_LINE_MIN_DBU, Max = RfRx.OUT_LINE_MAX_DBU, Step = 1 },
                new ParamRange { Min = RfRx.OUT_MIC_MIN_DBU, Max = RfRx.OUT_MIC_MAX_DBU, Step = 1 } } } },
        };

        /// <summary>
        /// Stays null until the first CONFIG reply is decoded; the channel-memory events and
        /// delegating members dereference it, so using them earlier throws NullReferenceException.
        /// </summary>
        public ChMemMgr ChMemMgr { get; private set; }

        /// <summary>
        /// Reflects LineMode's initial value until a LINE_MODE reply has been decoded.
        /// </summary>
        public bool IsLineAnalogic => LineMode.Value == LineMode.Mode.AN;

        /// <summary>
        /// The output of the base can be set once a working base is detected.
        /// </summary>
        public bool IsBaseOutConfigSupported => DeviceConfig.Base != Base.Error;

        /// <summary>
        /// Both receivers are created here, so Receivers.Count is always 2 after construction.
        /// </summary>
        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1 }, new List<DeviceMemory>(), WDevice.Endianness.Big, WDevice.Device.MCR42, new List<WDevice.Device> { WDevice.Device.MCR42, WDevice.Device.MCR4206 })
        {
            Receivers.Add(new RfRx(this, _ad[0]));
            Receivers.Add(new RfRx(this, _ad[1]));
        }

        public override Sender Sender
        {
            set
            {
                // The processor's sender and the first receiver's sender both target _ad[0]; a
                // null value clears every sender.
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                foreach (var rx in Receivers)
                    rx.Sender = (value == null) ? null : new NetV2CmdSender(value, rx.Address, _endianness);
            }
        }

        /// <summary>
        /// Builds a new list on each call, casting each RfRx to Channel.
        /// </summary>
        public override List<Channel> Channels => Receivers.Cast<Channel>().ToList();

        public override bool HandleRxMsg(Msg msg)
        {
            var netMsg = msg as NETv2Msg;
            // Messages that are not NETv2 or not accepted by IsMsgForMe are left to other handlers
            // by returning false.
            if (netMsg == null || !IsMsgForMe(netMsg.Header.Source))
                return false;
            // First throws if no receiver has this source address, so this needs every source
            // accepted by IsMsgForMe to be one of the receivers' addresses.
            var rx = Receivers.First(r => r.Address == netMsg.Header.Source);
            // Negative responses go straight to the receiver, without any unit-level decoding.
            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode))
                return rx.HandleRxMsg(netMsg);

            try
            {
                switch (netMsg.Command)
                {
                    // A reply from address 0 lands in the first receiver, since the unit and that
                    // receiver share the address.
                    case NETv2Msg.Cmd.ERRORS:
                        rx.SetErrors(netMsg.Payload, 0);
                        return true;
                    case NETv2Msg.Cmd.EVENTS:
                        rx.SetEvents(netMsg.Payload, 0);
                        return true;
                    case NETv2Msg.Cmd.MEMCHANNEL:
                    case NETv2Msg.Cmd.MEMGROUP:
                        // The channel memory manager reports its progress through its own events;
                        // a reply it doesn't use (a write of the channel memory's own) is reported
                        // as data changed, as the other processors do.
                        if (ChMemMgr == null || !ChMemMgr.RxMsg(netMsg))
                            OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                        return true;
                }
                // Unit-level decoding is tried only for address-0 replies; otherwise the
                // receiver's result, or failing that the base class's result, is returned directly
                // and no data-changed event is raised here.
                if (netMsg.Header.Source != _ad[0] || !DecodeMainMsg(netMsg))
                    return rx.HandleRxMsg(netMsg) || base.HandleRxMsg(netMsg);
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }
            catch (MsgPayloadSizeException ex)
            {
                // A payload-size error from any decoder above is logged and reported as an error
                // response, and the message still counts as handled.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            // Reached after a unit-level decode or after a payload-size error; both consume the
            // message.
            return true;
        }

        private bool DecodeMainMsg(NETv2Msg msg)
        {
            switch (msg.Command)
            {
                case NETv2Msg.Cmd.APPVER:
                    // The main firmware version, which firmware upgrade and channel-memory writes check.
                    _verMain = Version.CreateFromPayload(false, msg.Payload, 0, _device.DeviceModel, true);
                    break;
                case NETv2Msg.Cmd.STATUS_EXT:
                    Status.SetFromPayload(msg.Payload, 0);
                    // The unit status block comes first; SetStatus returns the bytes each receiver
                    // consumed, so the second receiver's block starts at PAYLOAD_SIZE plus the
                    // first block's length.
                    int index = MainStatus.PAYLOAD_SIZE;
                    foreach (var rx in Receivers)
                        index += rx.SetStatus(msg.Payload, index, true);
                    // The ERRORS reply to this read comes back through HandleRxMsg's ERRORS case.
                    if (Status.ErrorsPending)
                        ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
                    break;
                case NETv2Msg.Cmd.CONFIG:
                    DeviceConfig.SetFromPayload(msg.Payload, 0);
                    // Created only once, with the group and channel counts of the first CONFIG
                    // reply; later CONFIG replies update DeviceConfig but do not rebuild the
                    // manager.
                    if (ChMemMgr == null)
                        ChMemMgr = new ChMemMgr(this, DeviceConfig.ChMemGroups, DeviceConfig.ChMemChannels, 250, _endianness, SyncGroup);
                    break;
                case NETv2Msg.Cmd.DISPLAY:
                    Display.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.HPCONFIG:
                    HPConfig.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.LINE_MODE:
                    LineMode.SetFromPayload(msg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.PRESET:
                    // Preset replies only notify; the receivers read their settings again on the
                    // events that follow a preset load.
                    break;
                case NETv2Msg.Cmd.BASE:
                    // Other BASE subcommands return false, so HandleRxMsg passes them to the
                    // receiver and the base class.
                    if (msg.SubCommand != NETv2Msg.SubCmd.BASE_WARNING)
                        return false;
                    BaseWarning.SetFromPayload(msg.Payload, 1);
                    break;
                default:
                    return false;
            }
            return true;
        }

        protected override void ExecBrowse()
        {
            // The base browse runs first and the mode-specific reads follow; every mode then ends
            // with a who read.
            base.ExecBrowse();
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    foreach (var rx in Receivers)
                    {
                        rx.SendCmd_ReadName();
                        rx.SendCmd_ReadTuneCh();
                    }
                    break;
                // A full browse reads the configuration (which creates ChMemMgr), the line mode
                // and the extended status, then lets each receiver browse itself.
                default:
                    ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
                    ((NetV2CmdSender)_sender).SendCmd_ReadLineMode();
                    SendCmd_ReadStatusExt();
                    foreach (var rx in Receivers)
                        rx.Browse();
                    break;
            }
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Also used outside browsing; queued at Medium priority.
        /// </summary>
        public void SendCmd_ReadStatusExt()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatusEx(CommMgr.TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadLoadedPreset()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadLoadedPreset();
        }

        #region IChMemMgr, IChMemProcessor

        /// <summary>
        /// These accessors forward to ChMemMgr, so subscribing before the first CONFIG reply throws
        /// NullReferenceException.
        /// </summary>
        public event ActivityDoneEventHandler RdDone
        {
            add { ChMemMgr.AllChMemRead += value; }
            remove { ChMemMgr.AllChMemRead -= value; }
        }

        public event ActivityDoneEventHandler WrDone
        {
            add { ChMemMgr.AllChMemWritten += value; }
            remove { ChMemMgr.AllChMemWritten -= value; }
        }

        public event EventHandler Failed
        {
            add { ChMemMgr.Failed += value; }
            remove { ChMemMgr.Failed -= value; }
        }

        public bool WriteChMem(ChMem chMem, bool All = true) => ChMemMgr.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => ChMemMgr.WriteChMem(file, All);
        public bool ReadChMem(string file, bool All = true) => ChMemMgr.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => ChMemMgr.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => ChMemMgr.ReadChMem(All);
        /// <summary>
        /// Expanded channel names are not offered here: these members throw NotSupportedException,
        /// consistent with IsChNameExpSupported coming from the manager.
        /// </summary>
        public bool ReadChNamesExp() => throw new NotSupportedException("Not supported by this device.");
        public bool ReadChNamesExp(int firstCh, int nChannels) => throw new NotSupportedException("Not supported by this device.");
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) => throw new NotSupportedException("Not supported by this device.");
        public ChMem ChMem => ChMemMgr.ChMem;
        public bool Running => ChMemMgr.Running;
        public bool IsChNameExpSupported => ChMemMgr.IsChNameExpSupported;
        public bool IsChCompanderSupported => ChMemMgr.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => ChMemMgr.ValidationData;
        /// <summary>
        /// This value is also passed to the ChMemMgr constructor when CONFIG is decoded.
        /// </summary>
        public int SyncGroup => 100;
        /// <summary>
        /// A new list on each call, one entry per receiver.
        /// </summary>
        public List<ITunableChannel> TunableChannels => Receivers.Cast<ITunableChannel>().ToList();

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr) => ((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        public void SendCmd_ReadGrHeader(int gr) => ((NetV2CmdSender)_sender).SendCmd_ReadGrHeader(gr);
        public void SendCmd_ReadCh(int gr, int ch) => ((NetV2CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq) => ((NetV2CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        public void SendCmd_ReadNCh(int gr, int ch) => throw new NotSupportedException("Multiple channels read not supported by this device.");
        public void SendCmd_ReadChNameExp(int ch) => throw new NotSupportedException("Not supported by this device.");
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr) => throw new NotSupportedException("Not supported by this device.");

        /// <summary>
        /// Hides the base method with a public one so the channel-memory manager can report
        /// progress through the interface; it only forwards.
        /// </summary>
        public new void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        #endregion

        #region IRemoteScanDevice

        /// <summary>
        /// The bands of the receivers, as their RF configuration gives them (empty until it is read).
        /// </summary>
        public RemoteScanRanges RemoteScanRanges
        {
            get
            {
                var ranges = new RemoteScanRanges();
                // Receivers whose MaxFreqMHz is 0 are skipped, and the rest are taken in ascending
                // order of their lower edge. A band is added unless both of its edges already fall
                // in a collected range, so two receivers on the same 470–608 MHz band give one
                // range of 470000000–608000000 Hz.
                foreach (var config in Receivers.Select(rx => rx.Config).Where(c => c.MaxFreqMHz > 0).OrderBy(c => c.MinFreqMHz))
                {
                    if (!ranges.IsFreqInRange(config.MinFreqMHz * 1000000) || !ranges.IsFreqInRange(config.MaxFreqMHz * 1000000))
                        ranges.Add(new RemoteScanRange { MinFreqHz = config.MinFreqMHz * 1000000, MaxFreqHz = config.MaxFreqMHz * 1000000 });
                }
                return ranges;
            }
        }

        /// <summary>
        /// Rebuilds the ranges from the receiver configurations on each call.
        /// </summary>
        public bool IsFreqInRange(int freqHz) => RemoteScanRanges.IsFreqInRange(freqHz);

        /// <summary>
        /// layout not in the code: 5, as the other NETv2 receivers of this family (MPR51Eng).
        /// </summary>
        public int MinScanEvalTime => 5;

        /// <summary>
        /// The unit has no auto status: its scan readings come with the statuses read from it.
        /// </summary>
        public bool IsAutoStatusRequired => false;

        /// <summary>
        /// One scan channel per receiver, so 2.
        /// </summary>
        public int ScanChannelsNum => Receivers.Count;

        /// <summary>
        /// Returns null rather than an empty list, so callers must check for null; ScanSteps does
        /// the same.
        /// </summary>
        public List<RemoteScanRange> PredefinedSanRanges => null;

        public List<int> ScanSteps => null;

        /// <summary>
        /// Always true; whether a scan can cover any band still depends on RemoteScanRanges, which
        /// is empty until the receivers' RF configurations are read.
        /// </summary>
        public bool IsScanSupported => true;

        #endregion
    }
}
