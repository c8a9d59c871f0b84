/*
 * Decodes NETv2 replies for the MPR50 IEM unit and its receiver, which share the one address
 * `_ad[0]`. `HandleRxMsg` drops foreign or failed replies and decodes status, config and display
 * itself. It passes RXCONFIG and unknown commands to the receiver, and anything the receiver
 * declines goes to the base processor. The first CONFIG reply creates the channel memory manager,
 * which every channel memory member then delegates to. `ExecBrowse` queues reads by browse mode
 * and always ends with a WHO read.
 */
using System;
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPR50Iem {
    /// <summary>
    /// Main processor of the MPR50 IEM: one NETv2 address serves the unit and its RF receiver.
    /// Status, config and display replies are decoded here, the rest by the receiver.
    /// </summary>
    public class TIProc : Processor, IChMemMgr, IChMemProcessor {
        /// <summary>
        /// Squelch level by squelch index; index 0 (off) is -10.
        /// </summary>
        internal static int[] SQUELCH_VALUES = { -10, 0, 3, 6, 9, 12, 15, 18, 21, 24, 28, 32, 36, 40, 46 };

        public RfRx Receiver { get; private set; }
        public Status Status { get; private set; }
        public Config Config { get; private set; }
        public Display Display { get; private set; }

        /// <summary>
        /// Stays null until the first CONFIG reply is handled, so the channel memory events and
        /// members below need that reply first.
        /// </summary>
        private ChMemMgr _chMemWrManager;

        public TIProc(WDevice device)
            : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 1 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MPR50IEM) {
            Status = new Status(_endianness);
            Config = new Config();
            Display = new Display();
            // The receiver is given the same address as the processor, the single entry in the
            // address array passed to the base constructor.
            Receiver = new RfRx(this, _ad[0]);
        }

        public override Sender Sender {
            set {
                // Each side gets its own command sender on the same transport and address; a null
                // value clears both.
                _sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
                Receiver.Sender = (value == null) ? null : new NetV2CmdSender(value, _ad[0], _endianness);
            }
        }

        /// <summary>
        /// Builds a new one-entry list on each call.
        /// </summary>
        public override List<Channel> Channels => new List<Channel> { Receiver };

        public override bool HandleRxMsg(Msg msg) {
            var netMsg = msg as NETv2Msg;
            // Non-NETv2 messages and replies from other sources return false without raising an
            // error.
            if (netMsg == null || !IsMsgForMe(netMsg.Header.Source))
                return false;
            // A negative response is reported as `RAISED_EX` and never decoded.
            if (!NetMsg.IsPositiveResponse(netMsg.ResponseCode)) {
                OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, null);
                return false;
            }

            // Stays true for every command decoded in this switch, including memory replies the
            // manager declines, which still raise `DataChanged` below.
            bool handled = true;
            try {
                switch (netMsg.Command) {
                    case NETv2Msg.Cmd.APPVER:
                        // The main firmware version, which firmware upgrade and channel-memory writes check.
                        _verMain = Version.CreateFromPayload(false, netMsg.Payload, 0, _device.DeviceModel, true);
                        break;
                    case NETv2Msg.Cmd.STATUS:
                        Status.SetFromPayload(netMsg.Payload, 0);
                        // A status reply carries either a scan sample or walk-test data, never
                        // both for the receiver.
                        if (Status.IsScanData)
                            Receiver.OnNewScanData(Status.RssiA, Status.RssiB, Status.Scan.Freq);
                        else
                            Receiver.UpdateWalkTest(Status);
                        break;
                    case NETv2Msg.Cmd.CONFIG:
                        Config.SetFromPayload(netMsg.Payload, 0);
                        // Later CONFIG replies update `Config` but do not rebuild the manager, so
                        // the memory size is fixed by the first reply.
                        if (_chMemWrManager == null)
                            _chMemWrManager = new ChMemMgr(this, Config.ChMemGroups, Config.ChMemChannels, 250, _endianness, SyncGroup);
                        break;
                    case NETv2Msg.Cmd.DISPLAY:
                        Display.SetFromPayload(netMsg.Payload, 0);
                        break;
                    case NETv2Msg.Cmd.MEMCHANNEL:
                    case NETv2Msg.Cmd.MEMGROUP:
                        // The channel memory manager reports its progress through its own events.
                        if (_chMemWrManager != null && _chMemWrManager.RxMsg(netMsg))
                            return true;
                        break;
                    case NETv2Msg.Cmd.RXCONFIG:
                        // The receiver's band in MHz gives the channel memory limits in Hz.
                        handled = Receiver.HandleRxMsg(netMsg);
                        // If RXCONFIG arrives before CONFIG, the validation limits stay unset
                        // until the next RXCONFIG reply. For example, a 470 MHz minimum becomes
                        // 470000000 Hz.
                        if (_chMemWrManager != null && Receiver.RxConfig != null)
                            _chMemWrManager.ValidationData = new ChMem.ValidationData(Receiver.RxConfig.MinFreqMHz * 1000000,
                                Receiver.RxConfig.MaxFreqMHz * 1000000, Receiver.RxConfig.PllStepHz, null);
                        // Returns without raising `DataChanged` here.
                        return handled;
                    default:
                        // The receiver raises its own data changed event.
                        return Receiver.HandleRxMsg(netMsg) || base.HandleRxMsg(netMsg);
                }
                // Raised only for the commands that break out of the switch above.
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }
            catch (MsgPayloadSizeException ex) {
                Norberio.Common.Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            return handled;
        }

        /// <summary>
        /// The base browse runs first. `FwUpgrade` and `ChMemAccess` add no reads, and `Identify`
        /// reads only the receiver name and tuned channel.
        /// </summary>
        protected override void ExecBrowse() {
            base.ExecBrowse();
            switch (_browseData.Mode) {
                case WDevice.BrowsingMode.FwUpgrade:
                case WDevice.BrowsingMode.ChMemAccess:
                    break;
                case WDevice.BrowsingMode.Identify:
                    Receiver.SendCmd_ReadName();
                    Receiver.SendCmd_ReadTuneCh();
                    break;
                default:
                    SendCmd_ReadConfig();
                    SendCmd_ReadStatus();
                    Receiver.Browse();
                    break;
            }
            ((NetV2CmdSender)_sender).SendCmd_ReadWho();
        }

        /// <summary>
        /// Needs `Sender` to have been set, since `_sender` is cast and used directly.
        /// </summary>
        public void SendCmd_ReadStatus() {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus();
        }

        public void SendCmd_ReadConfig() {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        #region IChMemMgr, IChMemProcessor
        /// <summary>
        /// Subscribing goes straight to the manager, so it needs the manager to exist and ties the
        /// handlers to that instance.
        /// </summary>
        public event ActivityDoneEventHandler RdDone {
            add { _chMemWrManager.AllChMemRead += value; }
            remove { _chMemWrManager.AllChMemRead -= value; }
        }

        public event ActivityDoneEventHandler WrDone {
            add { _chMemWrManager.AllChMemWritten += value; }
            remove { _chMemWrManager.AllChMemWritten -= value; }
        }

        public event EventHandler Failed {
            add { _chMemWrManager.Failed += value; }
            remove { _chMemWrManager.Failed -= value; }
        }

        /// <summary>
        /// All channel memory calls are passed unchanged to the manager, with the `All` flag as
        /// given.
        /// </summary>
        public bool WriteChMem(ChMem chMem, bool All = true) => _chMemWrManager.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => _chMemWrManager.WriteChMem(file, All);
        public bool ReadChMem(string file, bool All = true) => _chMemWrManager.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => _chMemWrManager.ReadChMem(All);
        /// <summary>
        /// Extended channel names are refused with `NotSupportedException` rather than delegated.
        /// </summary>
        public bool ReadChNamesExp() => throw new NotSupportedException("Not supported by this device.");
        public bool ReadChNamesExp(int firstCh, int nChannels) => throw new NotSupportedException("Not supported by this device.");
        public bool WriteChChNamesExp(Dictionary<int, ChMem.ChNameExp> chNamesExp) => throw new NotSupportedException("Not supported by this device.");
        public ChMem ChMem => _chMemWrManager.ChMem;
        public bool Running => _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager.ValidationData;
        /// <summary>
        /// The same value is passed to the manager when it is created.
        /// </summary>
        public int SyncGroup => 100;
        /// <summary>
        /// A new list holding only the receiver on each call.
        /// </summary>
        public List<ITunableChannel> TunableChannels => new List<ITunableChannel> { Receiver };

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr) => ((NetV2CmdSender)_sender).SendCmd_WriteGrHeader(gr, locked, hidden, name, descr);
        public void SendCmd_ReadGrHeader(int gr) => ((NetV2CmdSender)_sender).SendCmd_ReadGrHeader(gr);
        public void SendCmd_ReadCh(int gr, int ch) => ((NetV2CmdSender)_sender).SendCmd_ReadCh(gr, ch);
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq) => ((NetV2CmdSender)_sender).SendCmd_WriteCh(gr, ch, flags, freq);
        /// <summary>
        /// Multi-channel reads are refused, so the manager has to read channels one at a time
        /// through `SendCmd_ReadCh`.
        /// </summary>
        public void SendCmd_ReadNCh(int gr, int ch) => throw new NotSupportedException("Multiple channels read not supported by this device.");
        public void SendCmd_ReadChNameExp(int ch) => throw new NotSupportedException("Not supported by this device.");
        public void SendCmd_WriteChNameExp(int ch, string name, byte nr) => throw new NotSupportedException("Not supported by this device.");

        /// <summary>
        /// Hides the base method with a public one that only forwards to it, so the manager can
        /// report progress.
        /// </summary>
        public new void OnActivity(int percentage, string msg) {
            base.OnActivity(percentage, msg);
        }
        #endregion
    }
}
