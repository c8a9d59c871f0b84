/*
 * Models one receiver channel that talks over a NETv2 link. It turns replies into cached state and
 * offers typed commands that go out through a NetV2CmdSender. Replies from this channel's address
 * reach HandleRxMsg, which parses each payload into a child object such as Name, TunedFreq or an
 * output level and then raises a data-changed notification. SetStatus parses a status block found
 * at an offset inside a larger buffer and returns how many bytes it used. Status parsing triggers
 * follow-up reads of events, errors and the cal tone, and feeds walk-test samples. Browse and
 * BrowseIdentify issue batches of reads to fill the cache, and a parameters-modified event runs
 * Browse again.
 */
using System;
using System.Timers;

using Norberio.Common;
using Norberio.Common.Exceptions;
using SeldeVo;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;

namespace SeldeVo.MPR52Eng
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Holds the cached state of one receiver, identified by RxId, and builds the tuning, naming,
    /// remote-scan and walk-test channel interfaces on top of Channel.
    /// </summary>
    public class Rx : Channel,
                      ITunableChannel,
                      INamedChannel,
                      IRemoteScanChannel,
                      IWalkTestChannel
    {

        /// <summary>
        /// Parses the 6-byte receiver configuration reply into three 16-bit values: lowest
        /// frequency, highest frequency and PLL step.
        /// </summary>
        public class Config : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 6;

            /// <summary>
            /// Byte order supplied by the owning Rx; it decides whether each field is swapped
            /// before BitConverter reads it.
            /// </summary>
            private readonly WDevice.Endianness _endianness;

            public Config(WDevice.Endianness endianness)
            {
                _endianness = endianness;
            }

            // GETTERS/SETTERS
            public int MinFreqMHz { get; private set; }
            public UInt16 MaxFreqMHz { get; private set; }
            public UInt16 PllStepHz { get; private set; }

            // METHODS (ISetFromPayload)

            public void SetFromPayload(byte[] data, int index)
            {
                // Validate params
                if (data == null)
                    throw new MsgPayloadSizeException("Config: null payload data.");

                // index is the offset of the first field, and fewer than 6 bytes from there is
                // rejected; for example, a 10-byte array with index 5 leaves 5 bytes and throws.
                if ((data.Length - index) < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");

                // Read parameters

                // The fields come in the receiver's byte order (high byte first).
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    // The swap happens in place in the caller's array, so the buffer holds
                    // reordered bytes afterwards; for example, 0x01 0xF4 becomes 0xF4 0x01, which
                    // BitConverter on a little-endian host reads as 500.
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }
                // MinFreqMHz is read as an unsigned 16-bit value and widened to int, so its range
                // matches the other two fields.
                MinFreqMHz = BitConverter.ToUInt16(data, index);
                MaxFreqMHz = BitConverter.ToUInt16(data, index + 2);
                PllStepHz = BitConverter.ToUInt16(data, index + 4);
            }
        }

        internal const int NAME_SIZE = 12;
        /// <summary>
        /// Owning processor; it supplies the board ID target, the status read requested after a
        /// scan reply, and the device model used in log entries.
        /// </summary>
        private TIProc _proc;
        /// <summary>
        /// Typed view of the base sender. Each access casts base._sender, which throws
        /// InvalidCastException if it holds another sender type.
        /// </summary>
        private new NetV2CmdSender _sender => (NetV2CmdSender)base._sender;

        public RX RxId { get; private set; }
        public RxStatus Status { get; private set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public Name Name { get; protected set; }
        public TunedChannel TunedChannel { get; private set; }
        public TunedFreq TunedFreq { get; private set; }
        public TsqConfig TsqConfig { get; private set; }
        /// <summary>
        /// Raw squelch index as last reported. SquelchLevel is looked up from it and keeps its old
        /// value when the index falls outside the table.
        /// </summary>
        public int SquelchIndex { get; private set; }
        public int SquelchLevel { get; private set; }
        public NR SelectedExpander { get; private set; }
        public bool SignalInversion { get; private set; }
        public CalTone CalTone { get; private set; }
        /// <summary>
        /// The receiver's band and tuning step, read on browse.
        /// </summary>
        public Config RxConfig { get; private set; }
        public RemoteScanData RemoteScanData { get; private set; }
        public RssiDetector RssiDetector { get; private set; }
        public EvalScanData EvalScanData { get; private set; }
        public OutLevel OutLineAnLevel { get; private set; }
        public OutLevel OutLineDigLevel { get; private set; }
        public OutLevel OutComAnLevel { get; private set; }
        public OutLevel OutComDigLevel { get; private set; }
        public TsqDelay TsqDelay { get; private set; }

        /// <summary>
        /// The byte order given to the base constructor is the _endianness that every endian-aware
        /// child parser receives below, so the reply layouts are read high byte first.
        /// </summary>
        public Rx(TIProc proc, byte ad, RX rx) : base(ad, WDevice.Endianness.BIG_ENDIAN)
        {
            _proc = proc;
            RxId = rx;

            this.Name = new Name(NAME_SIZE);
            this.Errors = new Errors();
            this.Events = new Events();
            Status = new RxStatus(_endianness);
            this.TunedChannel = new TunedChannel(_endianness);
            this.TunedFreq = new TunedFreq(_endianness);
            this.TsqConfig = new TsqConfig();
            this.RxConfig = new Config(_endianness);
            this.RemoteScanData = new RemoteScanData(_endianness, true);
            this.RssiDetector = new RssiDetector();
            this.EvalScanData = new EvalScanData();
            this.CalTone = new CalTone();

            OutLineAnLevel = new OutLevel();
            OutLineDigLevel = new OutLevel();
            OutComAnLevel = new OutLevel();
            OutComDigLevel = new OutLevel();

            this.TsqDelay = new TsqDelay(_endianness, 0, 2000, 100);

            // The manager is fed samples by UpdateWalkTest and receives the detector value from
            // each DETECTOR reply.
            _walkTestMgr = new WalkTestMgr(false, null, null);
        }

        /// <summary>
        /// Parses one reply into the matching property and returns whether it was recognized.
        /// Unknown commands and subcommands return false and raise no data-changed notification.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool msgHandlerFound = false;
            NETv2Msg recvMsg = msg as NETv2Msg;

            // Messages from any other address are left alone, and the method returns false for
            // them.
            if (recvMsg.Header.Source == this.Address)
            {
                try
                {
                    // The base class gets the first chance; only messages it does not handle reach
                    // the switch below.
                    msgHandlerFound = base.HandleRxMsg(recvMsg);
                    if (!msgHandlerFound)
                    {
                        // Assumed handled unless a case below resets it. If a case throws, the
                        // flag stays true, so the method returns true even though OnDataChanged is
                        // skipped.
                        msgHandlerFound = true;
                        switch (recvMsg.Command)
                        {
                            case NETv2Msg.Cmd.STATUS:
                                UpdateStatus(recvMsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.ID:
                                // The ID reply is stored on the processor's RfBoardID, not on this
                                // channel.
                                _proc.RfBoardID.SetFromNetv2Payload(recvMsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.NAME:
                                this.Name.SetFromPayload(recvMsg.Payload, 0);
                                // Name, channel and frequency replies also raise
                                // TunedChannelParameterChanged, ahead of the general data-changed
                                // notification.
                                OnTunedChannelParameterChanged();
                                break;
                            case NETv2Msg.Cmd.TUNECHANNEL:
                                this.TunedChannel.SetFromPayload(recvMsg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;
                            case NETv2Msg.Cmd.TUNEFREQUENCY:
                                this.TunedFreq.SetFromPayload(recvMsg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;
                            case NETv2Msg.Cmd.SQUELCH:
                                if (recvMsg.PayloadSize == 1)
                                {
                                    this.SquelchIndex = recvMsg.Payload[0];
                                    // For example, index 3 sets SquelchLevel to SQUELCH_VALUES[3],
                                    // while an index past the table stores SquelchIndex but leaves
                                    // SquelchLevel at its previous value.
                                    if (this.SquelchIndex >= 0 && this.SquelchIndex < TIProc.SQUELCH_TAB.Length)
                                        this.SquelchLevel = TIProc.SQUELCH_VALUES[this.SquelchIndex];
                                }
                                else
                                    throw new MsgPayloadSizeException("Invalid squelch payload size.");
                                break;
                            case NETv2Msg.Cmd.NRSYSTEM:
                                // Only the select subcommand is parsed, with the expander in the
                                // second of two bytes; any other NR subcommand is reported as
                                // unhandled.
                                if (recvMsg.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_SELECT)
                                {
                                    if (recvMsg.PayloadSize == 2)
                                        this.SelectedExpander = (NR)recvMsg.Payload[1];
                                    else
                                        throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
                                }
                                else
                                    msgHandlerFound = false;
                                break;
                            case NETv2Msg.Cmd.SCAN:
                                this.RemoteScanData.SetFromPayload(recvMsg.Payload, 0);
                                // After a scan reply, a status read is requested through the
                                // processor rather than through this channel's sender.
                                _proc.SendCmd_ReadStatus();
                                break;
                            case NETv2Msg.Cmd.RXCONFIG:
                                this.RxConfig.SetFromPayload(recvMsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.AUDIOMATRIX:
                                this.TsqConfig.SetFromPayload(recvMsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.DETECTOR:
                                this.RssiDetector.SetFromPayload(recvMsg.Payload, 0);

                                // Keeps the walk-test manager's detector in step with the detector
                                // the device reports.
                                _walkTestMgr.RssiDetector = this.RssiDetector.Value;
                                break;
                            case NETv2Msg.Cmd.CAL_TONE:
                                this.CalTone.SetFromPayload(recvMsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.SIG_INVERSION:
                                if (recvMsg.PayloadSize == 1)
                                    SignalInversion = recvMsg.Payload[0] == 0 ? false : true;
                                else
                                    throw new MsgPayloadSizeException("Invalid SignalInversion payload size.");
                                break;
                            case NETv2Msg.Cmd.AUDIO:

                                switch (recvMsg.SubCommand)
                                {
                                    case NETv2Msg.SubCmd.AUDIO_OUT_GAIN:
                                        // Byte 1 selects the output, byte 2 the mode, and the
                                        // level starts at byte 3. An unknown output or mode stores
                                        // nothing but still counts as handled, and a payload that
                                        // is too short throws when indexed and is reported as a
                                        // raised exception.
                                        OutSel outSel = (OutSel)recvMsg.Payload[1];
                                        LineMode.Mode outMode;

                                        switch (outSel)
                                        {
                                            case OutSel.Line:
                                                outMode = (LineMode.Mode)recvMsg.Payload[2];
                                                switch (outMode)
                                                {
                                                    case LineMode.Mode.DIG_LINE_MODE:
                                                        OutLineDigLevel.SetFromPayload(recvMsg.Payload, 3);
                                                        break;
                                                    case LineMode.Mode.ANALOG_LINE_MODE:
                                                        OutLineAnLevel.SetFromPayload(recvMsg.Payload, 3);
                                                        break;
                                                }
                                                break;
                                            case OutSel.Com:
                                                outMode = (LineMode.Mode)recvMsg.Payload[2];
                                                switch (outMode)
                                                {
                                                    case LineMode.Mode.DIG_LINE_MODE:
                                                        OutComDigLevel.SetFromPayload(recvMsg.Payload, 3);
                                                        break;
                                                    case LineMode.Mode.ANALOG_LINE_MODE:
                                                        OutComAnLevel.SetFromPayload(recvMsg.Payload, 3);
                                                        break;
                                                }
                                                break;
                                        }
                                        break;
                                    case NETv2Msg.SubCmd.AUDIO_TSQ_DELAY:
                                        // The delay is parsed from offset 1, skipping the first
                                        // payload byte.
                                        TsqDelay.SetFromPayload(recvMsg.Payload, 1);
                                        break;
                                    default:
                                        msgHandlerFound = false;
                                        break;
                                }
                                break;
                            case NETv2Msg.Cmd.ERRORS: 
                                // Errors need at least one byte; an empty payload is reported as a
                                // wrong payload size.
                                if (recvMsg.PayloadSize >= 1)
                                    this.Errors.SetFromPayload(recvMsg.Payload, 0);
                                else
                                    throw new MsgPayloadSizeException("Invalid Errors payload size.");
                                break;
                            case NETv2Msg.Cmd.EVENTS: 
                                if (recvMsg.PayloadSize >= 0)
                                {
                                    this.Events.SetFromPayload(recvMsg.Payload, 0);
                                    // A parameters-modified event triggers a full re-read of the
                                    // channel.
                                    if (this.Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                                        Browse();
                                }
                                else
                                    throw new MsgPayloadSizeException("Invalid Events payload size.");
                                break;
                            default:
                                msgHandlerFound = false;
                                break;
                        }
                    }

                    if (msgHandlerFound)
                    {
                        // Raised for every handled message, including those the base class
                        // handled, and carries the command and subcommand so listeners can tell
                        // what changed.
                        OnDataChanged((byte)recvMsg.Command, (byte)recvMsg.SubCommand);
                    }
                }
                catch (MsgPayloadSizeException e)
                {
                    // Size errors and every other exception are both logged and reported through
                    // OnErrorResponse with different parse error codes; neither reaches the
                    // caller.
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(recvMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, e);
                }
                catch (Exception e)
                {
                    Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(recvMsg, Msg.ParseError.RAISED_EX, e);
                }
            }

            return msgHandlerFound;
        }

        /// <summary>
        /// Parses a status block that starts at index inside a larger buffer and returns its
        /// length, so the caller can step to the next block. Pending flags in the new status
        /// trigger reads of events and errors.
        /// </summary>
        internal int SetStatus(byte[] data, int index, bool raiseEvt)
        {
            UpdateStatus(data, index);

            // With raiseEvt false the status is updated silently, though pending events and errors
            // are still requested.
            if (raiseEvt)
                base.OnDataChanged((byte)NETv2Msg.Cmd.STATUS, (byte)NETv2Msg.SubCmd.UNDEF);

            if (Status.Common.EventsPending)
            {
                SendCmd_ReadEvents();
            }

            if (Status.Common.ErrorsPending)
            {
                SendCmd_ReadErrors();
            }

            // The length is chosen from the status just parsed, so IsScanData describes this
            // block. For example, scan data gives 2 + 3 = 5 bytes, otherwise 2 + 7 = 9.
            int readBytes = 2; // info + rssi
            if (Status.Common.IsScanData)
                readBytes += 3; // whatToScan + remTotScan;
            else
                readBytes += 7; // tsq + tones + rms + peak + battery + heartbeat;

            return readBytes;
        }

        private void UpdateStatus(byte[] data, int index)
        {
            bool prevCalToneOn = false;
            bool updateCalTone = false;

            // Cached cal tone value
            if (!Status.Common.IsScanRunning)
            {
                // The NoScan fields are read only while no scan was running, so the previous
                // cal-tone state is captured just in that case.
                prevCalToneOn = Status.NoScan.CalToneOn;
                updateCalTone = true;
            }

            Status.SetFromPayload(data, index);

            if (!Status.Common.IsScanData)
            {
                // Walk-test samples come only from non-scan status, since scan blocks carry a
                // different layout.
                UpdateWalkTest(Status);
            }

            // Update cal tone value if it was changed by user
            if (updateCalTone && !Status.Common.IsScanRunning && prevCalToneOn != Status.NoScan.CalToneOn)
            {
                // Compared only when no scan ran before or after the update; for example,
                // CalToneOn going from false to true triggers a cal-tone read so that CalTone
                // catches up.
                SendCmd_ReadCalTone();
            }
        }



        // METHODS

        public void SendCmd_ReadStatus()
        {
           // Only the status read passes an explicit priority, High.
           _sender.SendCmd_ReadStatus(TxPriorityLevel.High);
        }
        public void SendCmd_ReadErrors()
        {
            _sender.SendCmd_ReadErrors();
        }
        public void SendCmd_ReadEvents()
        {
            _sender.SendCmd_ReadEvents();
        }
        private void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }
        public void SendCmd_ReadName()
        {
            _sender.SendCmd_ReadName();
        }
        public void SendCmd_WriteName(string name)
        {
            // The size passed along comes from the Name object, which is created with NAME_SIZE.
            _sender.SendCmd_WriteName(name, Name.Size);
        }
        public void SendCmd_ReadTuneCh()
        {
            _sender.SendCmd_ReadTuneCh();
        }
        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            _sender.SendCmd_WriteTuneCh(gr, ch);
        }
        public void SendCmd_ReadTuneFreq()
        {
            _sender.SendCmd_ReadTuneFreq();
        }
        public void SendCmd_WriteTuneFreq(double freq)
        {
            _sender.SendCmd_WriteTuneFreq(freq);
        }
        public void SendCmd_ReadTsq()
        {
            _sender.SendCmd_ReadTsq();
        }
        public void SendCmd_WriteTsq(TsqConfig.Type type)
        {
            _sender.SendCmd_WriteTsq(type);
        }
        public void SendCmd_WriteTsqConfig(TsqConfig config)
        {
            _sender.SendCmd_WriteTsqConfig(config);
        }
        public void SendCmd_ReadRxConfig()
        {
            _sender.SendCmd_ReadRxConfig();
        }
        public void SendCmd_ReadSquelch()
        {
            _sender.SendCmd_ReadSquelch();
        }
        public void SendCmd_WriteSquelch(int index)
        {
            // Indices of 15 or more throw InvalidParamException and nothing is sent.
            if (index < 15)
                _sender.SendCmd_WriteSquelch(index);
            else
                throw new InvalidParamException("Invalid squelch indx.");
        }
        public void SendCmd_ReadSelectedNr()
        {
            _sender.SendCmd_ReadSelectedNr();
        }
        public void SendCmd_WriteSelectNr(NR nr)
        {
            _sender.SendCmd_WriteSelectNr(nr);
        }
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
        {
            // This model cannot set a scan filter bandwidth, so any value other than None is
            // refused.
            if (bw != ScanFilterBw.None)
                throw new Exception("Filter bandwidth not supported.");
            else
                _sender.SendCmd_StartRemoteScan(start, stop, step, timeout);
        }
        public void SendCmd_StopRemoteScan()
        {
            _sender.SendCmd_StopRemoteScan();
        }
        public void SendCmd_ReadRssiDetector()
        {
            _sender.SendCmd_ReadRssiDetector();
        }
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
            // The detector enum is sent as a single byte; the cal-tone mode below is cast the same
            // way.
            _sender.SendCmd_WriteRssiDetector((byte)detector);
        }
        public void SendCmd_ReadCalTone()
        {
            _sender.SendCmd_ReadCalTone();
        }
        public void SendCmd_WriteCalTone(CalTone.Mode mode)
        {
            _sender.SendCmd_WriteCalTone((byte)mode);
        }
        public void SendCmd_ReadSigInversion()
        {
            _sender.SendCmd_ReadSigInversion();
        }
        public void SendCmd_WriteSigInversion(bool invert)
        {
            _sender.SendCmd_WriteSigInversion(invert);
        }
        public void SendCmd_ReadOutGain(OutSel outSel, LineMode.Mode outMode)
        {
            _sender.SendCmd_ReadOutGain((int)outSel, (int)outMode);
        }
        /// <summary>
        /// Only the level is range-checked, per mode; outSel is passed through unchecked.
        /// </summary>
        public void SendCmd_WriteOutGain(OutSel outSel, LineMode.Mode outMode, int value)
        {
            switch (outMode)
            {
                case LineMode.Mode.DIG_LINE_MODE:
                    if (value >= -30 && value <= 0)
                        _sender.SendCmd_WriteOutGain((int)outSel, (int)outMode, value);
                    else
                        throw new InvalidParamException("Invalid digital LINE out level.");
                    break;
                case LineMode.Mode.ANALOG_LINE_MODE:
                    // && binds tighter than ||, so two ranges are accepted: -5 to 18 and -35 to
                    // -12. For example, 10 and -20 are sent, while -8 and 20 throw.
                    if (value >= -5 && value <= 18 || value >= -35 && value <= -12)
                        _sender.SendCmd_WriteOutGain((int)outSel, (int)outMode, value);
                    else
                        throw new InvalidParamException("Invalid analog LINE out level.");
                    break;
                default:
                    // Any mode other than digital or analog throws before anything is sent.
                    throw new InvalidParamException("Invalid LINE out mode.");
            }
        }
        public void SendCmd_ReadTsqDelay()
        {
            _sender.SendCmd_ReadTsqDelay();
        }
        public void SendCmd_WriteTsqDelay(int value)
        {
            _sender.SendCmd_WriteTsqDelay(value);
        }




        // auto browses
        internal void Browse()
        {
            // Requests each cached setting in turn, and HandleRxMsg stores the replies. The COM
            // output gains are read only for RX1, so other receivers never fill OutComAnLevel or
            // OutComDigLevel through Browse.
            SendCmd_ReadName();
            SendCmd_ReadRxConfig();
            SendCmd_ReadStatus();
            SendCmd_ReadSelectedNr();
            SendCmd_ReadTsq();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadSquelch();
            
            SendCmd_ReadOutGain(OutSel.Line, LineMode.Mode.ANALOG_LINE_MODE);
            SendCmd_ReadOutGain(OutSel.Line, LineMode.Mode.DIG_LINE_MODE);
            if (this.RxId == RX.RX1)
            {
                SendCmd_ReadOutGain(OutSel.Com, LineMode.Mode.ANALOG_LINE_MODE);
                SendCmd_ReadOutGain(OutSel.Com, LineMode.Mode.DIG_LINE_MODE);
            }
            
            SendCmd_ReadTsqDelay();
            SendCmd_ReadCalTone();
            SendCmd_ReadSigInversion();
        }

        internal void BrowseIdentify()
        {
            // A shorter read set of board ID, name, tuned frequency and tuned channel.
            SendCmd_ReadID();
            SendCmd_ReadName();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadTuneCh();
        }





        // EVENTS

        public event EventHandler ScanData;

        /// <summary>
        /// Raised on name, tuned-channel and tuned-frequency replies.
        /// </summary>
        public event EventHandler TunedChannelParameterChanged;

        // GETTERS/SETTERS

        public bool IsScanRunning
        {
            get
            {
                // Reflects the last parsed status, so it changes only when a status reply or a
                // SetStatus block arrives.
                return Status.Common.IsScanRunning;
            }
        }

        internal void OnNewScanData(int rssiA, int rssiB, int freq)
        {
            // Send new rssi only for 'A' channel
            if (this.RxId == RX.RX1)
            {
                // The values are stored before the event fires, so handlers read them from
                // EvalScanData; other receivers ignore the call.
                this.EvalScanData.FreqHz = freq;
                this.EvalScanData.RssiA = rssiA;
                this.EvalScanData.RssiB = rssiB;

                if (ScanData != null)
                    ScanData(this, EventArgs.Empty);
            }
        }



        private void OnTunedChannelParameterChanged()
        {
            // Skipped when nobody is subscribed.
            if (TunedChannelParameterChanged != null)
                TunedChannelParameterChanged(this, EventArgs.Empty);
        }






        // IWalkTestChannel

        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
        {
            // Subscriptions go straight to the walk-test manager, which raises the event itself.
            add { _walkTestMgr.SampleDataReceived += value; }
            remove { _walkTestMgr.SampleDataReceived -= value; }
        }

        public WalkTestMgr _walkTestMgr;

        internal void UpdateWalkTest(RxStatus status)
        {
            if (_walkTestMgr.IsRunning && !status.Common.IsScanData)
            {
                // Only RSSI A, battery, audio deviation and the TSQ flag come from the status; the
                // B channel, noise and margin fields are fixed at zero.
                WalkTestDataItem WTdata = new WalkTestDataItem()
                {
                    RssiA = status.Common.Rssi,
                    RssiB = 0,
                    ChannelNoiseA = 0,
                    ChannelNoiseB = 0,
                    ChannelMarginA = 0,
                    ChannelMarginB = 0,
                    BatteryLevel = status.NoScan.TrasmitterBatteryPercentage,
                    AudioDevRms = status.NoScan.AudioDevLevel,
                    AudioDevPeak = status.NoScan.AudioDevPeak,
                    SubCarrier = status.NoScan.TsqDetected,
                };
                _walkTestMgr.AddData(WTdata);
            }
        }

        public void StartWalkTest(RssiDetector.Detector detector)
        {
            // The detector is written to the device before the manager starts. WalkTestDetector
            // still returns RssiDetector.Value, which changes only when a DETECTOR reply is
            // parsed.
            SendCmd_WriteRssiDetector(detector);
            _walkTestMgr.Start(detector);
        }
        public void StopWalkTest()
        {
            _walkTestMgr.Stop();
        }
        public bool IsWalkTestRunning
        {
            get
            {
                return _walkTestMgr.IsRunning;
            }
        }
        public bool IsLinkQSupported
        {
            get
            {
                return _walkTestMgr.IsLinkQualitySupported;
            }
        }
        /// <summary>
        /// Battery, PTT and modulation-peak support are reported as available unconditionally.
        /// </summary>
        public bool IsTxBatterySupported { get { return true; } }
        public bool IsPttSupported { get { return true; } }
        public bool IsModPeakSupported { get { return true; } }
        public WalkTestDataItem GetData()
        {
            return _walkTestMgr.GetData();
        }
        public RssiDetector.Detector WalkTestDetector
        {
            get
            {
                return this.RssiDetector.Value;
            }
        }

        public double GetRfSquelchLevel()
        {
            // Returns the looked-up level, not the raw index, widened to double.
            return SquelchLevel;
        }

        public double GetNoiseSquelchLevel()
        {
            // Always 0; this channel tracks no noise squelch value.
            return 0;
        }

        /// <summary>
        /// False until SetPowerOn is called; IsPowered returns it without asking the device.
        /// </summary>
        bool _powered;
        internal void SetPowerOn(bool powered)
        {
            _powered = powered;
        }

        public override bool IsPowered
        {
            get
            {
                return _powered;
            }
        }
    }
}
