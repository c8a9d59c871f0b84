/*
 * Turns old-protocol replies for one receiver address into the parsed data objects below, and
 * sends this receiver's read and write commands through the shared sender. HandleRxMsg picks the
 * parser by command code, and afterwards raises OnDataChanged unless another component took the
 * reply. Channel memory work goes to a ChMemMgr, which calls back into this object as its
 * IChMemProcessor. Channel memory reads are paired with replies through a FIFO queue, so replies
 * must come back in the order the requests were sent. Browse sends its reads with the ID read
 * last, and the ID reply completes the browse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MRK920
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// One receiver of the concentrator, answering at its own old-protocol address. Replies carry
    /// ASCII fields in the forms MRKOldCmdSender writes them.
    /// </summary>
    public class Rx : Processor, IChMemMgr, IChMemProcessor
    {
        /// <summary>
        /// 16 factory groups (G) followed by 16 user groups (U), 16 channels each.
        /// </summary>
        public const int GR_NUM = 32;
        public const int CH_NUM = 16;
        /// <summary>
        /// Flat group numbers at or above this count are user groups, e.g. flat group 19 becomes
        /// user group 3 (19 % 16), and group 5 stays factory group 5.
        /// </summary>
        private const int FACTORY_GR_NUM = 16;

        /// <summary>
        /// Serves both reading and writing of channel memory; every IChMemMgr member below
        /// delegates to it.
        /// </summary>
        private ChMemMgr _chMemWrManager;
        // Channel memory replies carry only the frequency; requests are answered in order.
        private readonly Queue<RdChData> _pendingRdCh = new Queue<RdChData>();

        #region Nested classes

        /// <summary>
        /// Group and channel of a channel memory read request.
        /// </summary>
        public class RdChData
        {
            /// <summary>
            /// Flat group index 0 to 31 as channel memory uses it, not the on-wire group number
            /// within its type.
            /// </summary>
            public int Gr { get; set; }
            public int Ch { get; set; }
        }

        /// <summary>
        /// One status byte: bit 0 PLL locked, bit 1 remote control active.
        /// </summary>
        public class StatusData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 1;

            /// <summary>
            /// Reads as locked until the first status reply arrives.
            /// </summary>
            public bool PllLocked { get; private set; } = true;
            public bool RemoteControl { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("Rx status: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Rx status: invalid payload data length.");

                // A status byte of 0x03 sets both flags; 0x02 gives PllLocked false and
                // RemoteControl true.
                PllLocked = (data[index] & 0x01) != 0;
                RemoteControl = (data[index] & 0x02) != 0;
            }
        }

        /// <summary>
        /// Squelch level as two ASCII digits, e.g. "05" gives 5.
        /// </summary>
        public class SquelchData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 2;

            /// <summary>
            /// Squelch steps in dBuV by level ("OFF" is level 0), as the MRK9x0 receivers have them.
            /// </summary>
            public static readonly string[] SQUELCH_TAB = {
                "OFF", "0", "3", "6", "9", "12", "15", "18", "21", "24", "28", "32", "36", "40", "46" };

            /// <summary>
            /// Stays -1 until the first squelch reply; a valid level indexes SQUELCH_TAB, e.g.
            /// level 5 gives "12".
            /// </summary>
            public int Level { get; private set; } = -1;

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("Squelch: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Squelch: invalid payload data length.");

                // Characters that do not parse make Convert.ToInt32 throw FormatException, which
                // HandleRxMsg reports as RAISED_EX.
                Level = Convert.ToInt32(Encoding.Default.GetString(data, index, PAYLOAD_SIZE));
            }
        }

        /// <summary>
        /// Tuned channel as 'G' or 'U', two group digits and two channel digits, e.g. "U0307".
        /// </summary>
        public class TunedChannelData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 5;

            public GrType GrType { get; private set; }
            public int Group { get; private set; }
            public int Channel { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("TunedChannel: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("TunedChannel: invalid payload data length.");

                // Any first byte other than 'U' counts as factory, e.g. "G0307" gives Factory,
                // group 3, channel 7; Group is the number within its type, not the flat index.
                GrType = data[index] == (byte)'U' ? GrType.User : GrType.Factory;
                Group = Convert.ToInt32(Encoding.Default.GetString(data, index + 1, 2));
                Channel = Convert.ToInt32(Encoding.Default.GetString(data, index + 3, 2));
            }
        }

        /// <summary>
        /// Live values of a receiver, in the read reply and in the concentrator's status object:
        /// RF level A, RF level B, deviation in kHz, a LED byte (bit 0 RF A, 1 RF B, 2 line, 3 COM,
        /// 4 GPI, 5 TSQ, 6 TSQ active), a battery byte (bit 7 valid, bits 0-2 level) and two
        /// reserved bytes.
        /// </summary>
        public class AutoRunData : ISetFromPayload
        {
            /// <summary>
            /// Internal because SetAutoRun returns it as the stride of one receiver's block in the
            /// concentrator status object.
            /// </summary>
            internal const int PAYLOAD_SIZE = 7;

            public int RfA { get; private set; }
            public int RfB { get; private set; }
            public int DevKHz { get; private set; }
            public bool RfALed { get; private set; }
            public bool RfBLed { get; private set; }
            public bool LineLed { get; private set; }
            public bool ComLed { get; private set; }
            public bool GpiLed { get; private set; }
            public bool TsqLed { get; private set; }
            public bool TsqActiveLed { get; private set; }
            public bool BatteryValid { get; private set; }
            public int BatteryLevel { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("AutoRun: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("AutoRun: invalid payload data length.");

                // The first three bytes are used raw (0 to 255), with no scaling.
                RfA = data[index];
                RfB = data[index + 1];
                DevKHz = data[index + 2];
                byte leds = data[index + 3];
                RfALed = (leds & 0x01) != 0;
                RfBLed = (leds & 0x02) != 0;
                LineLed = (leds & 0x04) != 0;
                ComLed = (leds & 0x08) != 0;
                GpiLed = (leds & 0x10) != 0;
                TsqLed = (leds & 0x20) != 0;
                TsqActiveLed = (leds & 0x40) != 0;
                // A battery byte of 0x85 gives BatteryValid true and BatteryLevel 5 (0x85 & 0x07).
                BatteryValid = (data[index + 4] & 0x80) != 0;
                BatteryLevel = data[index + 4] & 0x07;
            }
        }

        #endregion

        /// <summary>
        /// The single byte ad is this receiver's protocol address. The channel memory manager is
        /// built for 32 groups of 16 channels with a frequency base unit of 1000 Hz.
        /// </summary>
        public Rx(WDevice device, byte ad)
            : base(device, ConnectionData.ApplicationProtocol.OldMRK, new byte[] { ad }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MRK920)
        {
            Name = new Name(Concentrator.NAME_SIZE);
            Status = new StatusData();
            Squelch = new SquelchData();
            TunedChannel = new TunedChannelData();
            TunedFreq = new FreqData();
            AutoRun = new AutoRunData();
            // Invalid until an ID reply supplies the band character.
            Band = Band.Invalid;
            Upgrader = new OldMrkFwUpgrader(this);
            _chMemWrManager = new ChMemMgr(this, GR_NUM, CH_NUM, 1000, _endianness);
        }

        #region Data

        public Name Name { get; private set; }
        public StatusData Status { get; private set; }
        public SquelchData Squelch { get; private set; }
        public TunedChannelData TunedChannel { get; private set; }
        public FreqData TunedFreq { get; private set; }
        public AutoRunData AutoRun { get; private set; }
        public Band Band { get; private set; }

        internal OldMrkFwUpgrader Upgrader { get; private set; }

        public bool IsFwUpgradeRunning { get { return Upgrader.Running; } }

        #endregion

        #region Msg decoding

        /// <summary>
        /// Returns false only for commands not listed in the switch; a reply that fails to parse is
        /// still reported as handled, after OnErrorResponse.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = true;
            bool raiseEvt = true;
            var rxMsg = msg as MRKOldMsg;
            try
            {
                switch (rxMsg.Header.Command)
                {
                    // Firmware upgrade replies belong to the upgrader and raise no data-changed
                    // event.
                    case MRKOldMsg.Cmd.NULL: // fw upgrade answer
                    case MRKOldMsg.Cmd.BOOT_WR:
                        Upgrader.RxMsg(msg);
                        raiseEvt = false;
                        break;
                    case MRKOldMsg.Cmd.ID_RD:
                        // In the ID payload the node ID starts at offset 0, the band character
                        // sits at offset 8 and the version starts at offset 11.
                        _node.ID.SetFromNetv1Payload(rxMsg.Payload, 0);
                        _verMain = SeldeVo.Version.CreateFromPayload(false, rxMsg.Payload, 11, WDevice.Device.MRK920, false);
                        Band = MRK920.GetBand((char)rxMsg.Payload[8]);
                        // Browse asks for the ID last, so this reply marks the end of a browse.
                        if (_browseData.Browsing)
                            OnBrowseCompleted();
                        break;
                    case MRKOldMsg.Cmd.NAME_RD:
                        Name.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.STATUS_RD:
                        Status.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.READ_RD:
                        AutoRun.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.SQUELCH_RD:
                        Squelch.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.CH_RD:
                        TunedChannel.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.FREQ_RD:
                        TunedFreq.SetFromPayload(rxMsg.Payload, 0);
                        break;
                    case MRKOldMsg.Cmd.WCH_RD:
                        // The dequeue comes first so that LastRdChData names the request this
                        // reply answers; on an empty queue the previous request's group and
                        // channel are used again. The manager returns true when it counted the
                        // reply for a running read or write, and then no data-changed event is
                        // raised.
                        if (_pendingRdCh.Count > 0)
                            _chMemWrManager.LastRdChData = _pendingRdCh.Dequeue();
                        raiseEvt = !_chMemWrManager.RxMsg(rxMsg);
                        break;
                    case MRKOldMsg.Cmd.OPEN:
                    case MRKOldMsg.Cmd.NAME_WR:
                    case MRKOldMsg.Cmd.SQUELCH_WR:
                    case MRKOldMsg.Cmd.CH_WR:
                    case MRKOldMsg.Cmd.FREQ_WR:
                    case MRKOldMsg.Cmd.WCH_WR:
                    case MRKOldMsg.Cmd.REMOTE_WR:
                    case MRKOldMsg.Cmd.LOCAL_WR:
                        // Write and open acknowledgements carry nothing to parse, but they still
                        // raise a data-changed event with their command code.
                        break;
                    default:
                        handled = false;
                        break;
                }

                if (handled && raiseEvt)
                    OnDataChanged((byte)rxMsg.Header.Command, 0xFF);
            }
            catch (MsgPayloadSizeException ex)
            {
                // A payload too short for its parser is reported as WRONG_PAYLOAD_SIZE.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a digit field that does not parse, is reported as
                // RAISED_EX.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                OnErrorResponse(rxMsg, Msg.ParseError.RAISED_EX, ex);
            }

            return handled;
        }

        /// <summary>
        /// Takes this receiver's block of the concentrator status object and returns its size.
        /// </summary>
        internal int SetAutoRun(byte[] data, int index, bool raiseEvt)
        {
            // The index points at this receiver's block, and the returned size lets the caller
            // step to the next one, e.g. blocks at 0, 7 and 14 for three receivers.
            AutoRun.SetFromPayload(data, index);
            if (raiseEvt)
                OnDataChanged((byte)MRKOldMsg.Cmd.READ_RD, 0xFF);
            return AutoRunData.PAYLOAD_SIZE;
        }

        #endregion

        #region Browse

        /// <summary>
        /// Reads the receiver's settings; the ID reply, asked last, completes the browse.
        /// </summary>
        public override void Browse(WDevice.BrowsingMode mode, string psw)
        {
            // A sender must be assigned through AppMsgSender before browsing.
            if (_sender == null) throw new Exception("Null reference for sender class.");

            _browseData.Mode = mode;
            _browseData.Password = psw;
            _browseData.Browsing = true;
            _browseData.Browsed = false;

            SendCmd_ReadName();
            SendCmd_ReadStatus();
            SendCmd_ReadSquelch();
            SendCmd_ReadTunedChannel();
            SendCmd_ReadTunedFreq();
            // Must stay last: its reply is what calls OnBrowseCompleted.
            SendCmd_ReadID();
        }

        #endregion

        #region Commands

        public void SendCmd_ReadName() { CmdSender.SendCmd_ReadName(); }
        public void SendCmd_ReadStatus() { CmdSender.SendCmd_ReadStatus(); }
        /// <summary>
        /// Asks for the live values that arrive as a READ_RD reply and fill AutoRun; Browse does
        /// not send it.
        /// </summary>
        public void SendCmd_ReadRead() { CmdSender.SendCmd_ReadRead(); }
        public void SendCmd_ReadSquelch() { CmdSender.SendCmd_ReadSquelch(); }
        public void SendCmd_ReadTunedChannel() { CmdSender.SendCmd_ReadCh(); }
        public void SendCmd_ReadTunedFreq() { CmdSender.SendCmd_ReadTunedFreq(); }

        /// <summary>
        /// Remote control on or back to local, followed by a status read to show the new state.
        /// </summary>
        public void SendCmd_RemoteLock(bool active)
        {
            if (active)
                CmdSender.SendCmd_WriteRemote();
            else
                CmdSender.SendCmd_WriteLocal();
            // The status reply refreshes StatusData.RemoteControl, which shows whether the switch
            // took effect.
            SendCmd_ReadStatus();
        }

        /// <summary>
        /// The receiver's name, kept over power off, followed by a read to show it.
        /// </summary>
        public void SendCmd_WriteName(string name)
        {
            CmdSender.SendCmd_WriteName(name, true);
            SendCmd_ReadName();
        }

        /// <summary>
        /// The squelch level (index of SQUELCH_TAB), kept over power off, followed by a read.
        /// </summary>
        public void SendCmd_WriteSquelch(int level)
        {
            CmdSender.SendCmd_WriteSquelch(level, true);
            SendCmd_ReadSquelch();
        }

        /// <summary>
        /// Tunes a channel of a factory or user group, followed by reads of the tuned channel and
        /// frequency.
        /// </summary>
        public void SendCmd_WriteTunedChannel(GrType grType, int gr, int ch)
        {
            CmdSender.SendCmd_WriteCh(grType == GrType.User, gr, ch);
            SendCmd_ReadTunedChannel();
            // Both reads follow because tuning a channel changes both the tuned channel and the
            // tuned frequency.
            SendCmd_ReadTunedFreq();
        }

        /// <summary>
        /// The cast throws InvalidCastException if the assigned sender is not an MRKOldCmdSender.
        /// </summary>
        private MRKOldCmdSender CmdSender { get { return (MRKOldCmdSender)_sender; } }

        public override AppMsgSender AppMsgSender
        {
            get { return _sender; }
            set { _sender = value; }
        }

        #endregion

        #region IChMemMgr

        /// <summary>
        /// Each of these events is forwarded to the manager, so handlers subscribe directly to its
        /// events.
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

        public bool WriteChMem(ChMem chMem, bool All = true) => _chMemWrManager.WriteChMem(chMem, All);
        public bool WriteChMem(string file, bool All = true) => _chMemWrManager.WriteChMem(file, All);
        public bool ReadChMem(string file, bool All = true) => _chMemWrManager.ReadChMem(file, All);
        public bool ReadChMem(int firstGr, int nGroups, int firstCh, int nChannels, bool All = true) => _chMemWrManager.ReadChMem(firstGr, nGroups, firstCh, nChannels, All);
        public bool ReadChMem(bool All = true) => _chMemWrManager.ReadChMem(All);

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

        public ChMem ChMem => _chMemWrManager.ChMem;
        public bool Running => _chMemWrManager.Running;
        public bool IsChNameExpSupported => _chMemWrManager.IsChNameExpSupported;
        public bool IsChCompanderSupported => _chMemWrManager.IsChCompanderSupported;
        public ChMem.ValidationData ChMemValidationData => _chMemWrManager.ValidationData;
        public int SyncGroup => 100;

        #endregion

        #region IChMemProcessor

        /// <summary>
        /// Returns null, as this receiver gives no list of tunable channels.
        /// </summary>
        public List<ITunableChannel> TunableChannels => null;

        /// <summary>
        /// Groups below 16 are factory groups (G), the others user groups (U) numbered from 0.
        /// </summary>
        public void SendCmd_ReadCh(int gr, int ch)
        {
            // Enqueued before sending so the request is already waiting when its reply arrives.
            // Flat group 19, channel 4 is sent as user group 3, channel 4, while the queue keeps
            // 19 for the manager.
            _pendingRdCh.Enqueue(new RdChData { Gr = gr, Ch = ch });
            CmdSender.SendCmd_ReadMemCh(gr >= FACTORY_GR_NUM, gr % FACTORY_GR_NUM, ch);
        }

        /// <summary>
        /// Each write is followed by a read; its answer confirms the channel to the channel memory
        /// manager.
        /// </summary>
        public void SendCmd_WriteCh(int gr, int ch, byte flags, double freq)
        {
            CmdSender.SendCmd_WriteMemCh(gr >= FACTORY_GR_NUM, gr % FACTORY_GR_NUM, ch, freq);
            // The read-back gives each written channel one WCH_RD reply, which the manager counts
            // toward write completion; it also stores the frequency the receiver actually holds.
            SendCmd_ReadCh(gr, ch);
        }

        public void SendCmd_ReadNCh(int gr, int ch)
        {
            throw new NotSupportedException("Mulpiple channels read not supported by MRK920.");
        }

        public void SendCmd_WriteGrHeader(int gr, bool locked, bool hidden, string name, string descr)
        {
            throw new NotSupportedException("Group headers not supported by MRK920.");
        }

        public void SendCmd_ReadGrHeader(int gr)
        {
            throw new NotSupportedException("Group headers not supported by MRK920.");
        }

        public void SendCmd_WriteChNameExp(int ch, string name, byte nr)
        {
            throw new Exception("Not supported by this device.");
        }

        public void SendCmd_ReadChNameExp(int ch)
        {
            throw new Exception("Not supported by this device.");
        }

        /// <summary>
        /// Hides the base method to make it public; the channel memory manager calls it through
        /// IChMemProcessor to report completion at 100 percent.
        /// </summary>
        public new void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        #endregion
    }
}
