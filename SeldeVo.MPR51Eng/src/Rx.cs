/*
 * Models one receiver channel of the device. Messages from the processor reach HandleRxMsg, which
 * keeps only those whose source is this channel's address and lets the base Channel try each one
 * first. The rest are decoded into the channel's state objects, which raise change events.
 * Outgoing requests are built by casting the inherited _sender to NetV2CmdSender, and Browse
 * queues the reads that fill the state. Scan and walk-test data arrive through OnNewScanData and
 * UpdateWalkTest. The walk-test side shares its detector value with RssiDetector.
 */
using System;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    using Log = Norberio.Common.Log;

    public class Rx : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel, IWalkTestChannel
    {
        internal const int NAME_SIZE = 12;

        /// <summary>
        /// Receiver frequency limits and PLL step, decoded from a six-byte RXCONFIG payload.
        /// </summary>
        public class Config : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 6;

            public int MinFreqMHz
            {
                get;
                private set;
            }

            public UInt16 MaxFreqMHz
            {
                get;
                private set;
            }

            public UInt16 PllStepHz
            {
                get;
                private set;
            }

            /// <summary>
            /// Requires PAYLOAD_SIZE bytes after index. The three 16-bit values use BitConverter,
            /// so they follow the host byte order; on a little-endian host, bytes 0x10, 0x27 give
            /// 10000.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("Config: null payload data.");
                }

                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");
                }

                MinFreqMHz = BitConverter.ToUInt16(data, 0);
                MaxFreqMHz = BitConverter.ToUInt16(data, 2);
                PllStepHz = BitConverter.ToUInt16(data, 4);
            }
        }

        /// <summary>
        /// Raised after a name, tuned channel or tuned frequency reply, not after the other
        /// parameters.
        /// </summary>
        public event EventHandler TunedChannelParameterChanged;
        public Name Name { get; protected set; }
        public TunedChannel TunedChannel { get; private set; }
        public TunedFreq TunedFreq { get; private set; }
        public TsqConfig TsqConfig { get; private set; }
        public Config RxConfig { get; private set; }

        /// <summary>
        /// Raw squelch index as last received; SquelchLevel holds the value looked up for it.
        /// </summary>
        public int SquelchIndex { get; private set; }
        public int SquelchLevel { get; private set; }
        public NR SelectedExpander { get; private set; }
        public OutLevel OutLineAnLevel { get; private set; }
        public OutLevel OutLineDigLevel { get; private set; }
        public bool SignalInversion { get; private set; }
        public CalTone CalTone { get; private set; }
        public RemoteScanData RemoteScanData { get; private set; }
        public RssiDetector RssiDetector { get; private set; }
        public EvalScanData EvalScanData { get; private set; }
        public TsqDelay TsqDelay { get; private set; }
        public bool IsTsqDelaySupported { get; internal set; } = false;

        /// <summary>
        /// Owning processor. It is used to request status after scan replies, to read the scan flag
        /// and to find the device model for logging.
        /// </summary>
        private TIProc _proc;
        public WalkTestMgr _walkTestMgr;

        /// <summary>
        /// Every state object is created here, so none of the properties is null before the first
        /// reply arrives.
        /// </summary>
        public Rx(TIProc proc, byte ad)
            : base(ad, proc.Endianness)
        {
            _proc = proc;

            Name = new Name(NAME_SIZE);
            RxConfig = new Config();
            TsqConfig = new TsqConfig();
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
            RemoteScanData = new RemoteScanData(_endianness, true);
            RssiDetector = new RssiDetector();
            EvalScanData = new EvalScanData();
            CalTone = new CalTone();
            OutLineAnLevel = new OutLevel();
            OutLineDigLevel = new OutLevel();
            TsqDelay = new TsqDelay(_endianness, 0, 2000, 100);

            _walkTestMgr = new WalkTestMgr(false);
        }

        /// <summary>
        /// Returns true only when this channel or its base handled the message, and only then
        /// raises OnDataChanged. Messages from other addresses are ignored and return false.
        /// Payload-size faults and any other exception are caught, logged and reported through
        /// OnErrorResponse rather than thrown to the caller.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool isValid = false;
            NETv2Msg m = msg as NETv2Msg;

            if (m.Header.Source == this.Address)
            {
                try
                {
                    // The base class handles the commands common to all channels; the switch below
                    // runs only for messages it did not accept.
                    isValid = base.HandleRxMsg(m);

                    // Parse the more specialized commands.
                    if (!isValid)
                    {
                        // Assumed handled, so every case that does not recognise its subcommand
                        // must set isValid back to false itself.
                        isValid = true;
                        switch (m.Command)
                        {
                            case NETv2Msg.Cmd.NAME:
                                Name.SetFromPayload(m.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.AUDIOMATRIX:
                                TsqConfig.SetFromPayload(m.Payload, 0);
                                break;

                            case NETv2Msg.Cmd.TUNECHANNEL:
                                TunedChannel.SetFromPayload(m.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.TUNEFREQUENCY:
                                TunedFreq.SetFromPayload(m.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.RXCONFIG:
                                RxConfig.SetFromPayload(m.Payload, 0);
                                break;

                            // Exactly one byte is accepted. An index outside the table still
                            // updates SquelchIndex but keeps the previous SquelchLevel.
                            case NETv2Msg.Cmd.SQUELCH:
                                if (m.PayloadSize == 1)
                                {
                                    SquelchIndex = m.Payload[0];
                                    if ((SquelchIndex >= 0) && (SquelchIndex < TIProc.SQUELCH_TAB.Length))
                                    {
                                        SquelchLevel = TIProc.SQUELCH_VALUES[SquelchIndex];
                                    }
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Invalid squelch payload size.");
                                }
                                break;

                            // Only the select subcommand is decoded. Its second byte is the
                            // expander and the first byte is not read.
                            case NETv2Msg.Cmd.NRSYSTEM:
                                if (m.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_SELECT)
                                {
                                    if (m.PayloadSize == 2)
                                    {
                                        SelectedExpander = (NR)m.Payload[1];
                                    }
                                    else
                                    {
                                        throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
                                    }
                                }
                                else
                                {
                                    isValid = false;
                                }
                                break;

                            // Each scan reply triggers a status read. IsScanRunning is taken from
                            // the processor's Status, not from RemoteScanData.
                            case NETv2Msg.Cmd.SCAN:
                                RemoteScanData.SetFromPayload(m.Payload, 0);
                                _proc.SendCmd_ReadStatus();
                                break;

                            // The detector is copied into the walk-test manager so samples it
                            // produces match the receiver's current detector.
                            case NETv2Msg.Cmd.DETECTOR:
                                RssiDetector.SetFromPayload(m.Payload, 0);
                                _walkTestMgr.RssiDetector = RssiDetector.Value;
                                break;

                            case NETv2Msg.Cmd.CAL_TONE:
                                CalTone.SetFromPayload(m.Payload, 0);
                                break;

                            // Any nonzero byte means inverted.
                            case NETv2Msg.Cmd.SIG_INVERSION:
                                if (m.PayloadSize == 1)
                                {
                                    SignalInversion = m.Payload[0] != 0;
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Invalid SignalInversion payload size.");
                                }
                                break;

                            case NETv2Msg.Cmd.AUDIO:
                                switch (m.SubCommand)
                                {
                                    // Byte 1 must be 0, the same first argument
                                    // SendCmd_ReadOutGain sends. Byte 2 selects digital or analog
                                    // and the signed level starts at byte 3. A nonzero byte 1 is
                                    // reported as a payload-size error.
                                    case NETv2Msg.SubCmd.AUDIO_OUT_GAIN:
                                        if (m.Payload[1] == 0)
                                        {
                                            LineMode.Mode outMode = (LineMode.Mode)m.Payload[2];
                                            switch (outMode)
                                            {
                                                case LineMode.Mode.DIG:
                                                    OutLineDigLevel.SetFromPayload(m.Payload, 3);
                                                    break;

                                                case LineMode.Mode.AN:
                                                    OutLineAnLevel.SetFromPayload(m.Payload, 3);
                                                    break;

                                                // An unknown output mode is skipped but the message
                                                // still counts as handled.
                                                default:
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            throw new MsgPayloadSizeException("Invalid out selection.");
                                        }
                                        break;

                                    case NETv2Msg.SubCmd.AUDIO_TSQ_DELAY:
                                        // The first payload byte is skipped; the delay value
                                        // starts after it.
                                        TsqDelay.SetFromPayload(m.Payload, sizeof(byte));
                                        break;

                                    default:
                                        isValid = false;
                                        break;
                                }
                                break;

                            default:
                                isValid = false;
                                break;
                        }
                    }

                    // Unrecognised commands and subcommands reach here with isValid false and
                    // raise no DataChanged.
                    if (isValid)
                    {
                        OnDataChanged((byte)m.Command, (byte)m.SubCommand);
                    }
                }
                catch (MsgPayloadSizeException ex)
                {
                    // Payload-size problems and other exceptions are reported with different
                    // ParseError values so listeners can tell them apart.
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(m, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(m, Msg.ParseError.RAISED_EX, ex);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Each SendCmd method casts the inherited sender to NetV2CmdSender; a sender of another
        /// type throws InvalidCastException. Replies come back later through HandleRxMsg.
        /// </summary>
        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadTuneCh()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneCh();
        }

        public void SendCmd_WriteTuneCh(int gr, int ch)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneCh(gr, ch);
        }

        public void SendCmd_ReadTuneFreq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneFreq();
        }

        public void SendCmd_WriteTuneFreq(double freq)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTuneFreq(freq);
        }

        public void SendCmd_ReadTsq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTsq();
        }

        public void SendCmd_WriteTsq(TsqConfig.Type type)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsq(type);
        }

        public void SendCmd_ReadRxConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRxConfig();
        }

        public void SendCmd_ReadSquelch()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSquelch();
        }

        /// <summary>
        /// Only indexes below 15 are sent; larger ones throw InvalidParamException before anything
        /// is transmitted.
        /// </summary>
        public void SendCmd_WriteSquelch(int index)
        {
            if (index < 15)
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteSquelch(index);
            }
            else
            {
                throw new InvalidParamException("Invalid squelch indx.");
            }
        }

        public void SendCmd_ReadSelectedNr()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSelectedNr();
        }

        public void SendCmd_WriteSelectNr(NR nr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteSelectNr(nr);
        }

        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None)
        {
            // This receiver has no scan filter bandwidth option, so only None is accepted.
            if (bw != ScanFilterBw.None)
                throw new Exception("Filter bandwidth not supported.");

            ((NetV2CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV2CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        public void SendCmd_ReadRssiDetector()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRssiDetector();
        }

        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRssiDetector((byte)detector);
        }

        public void SendCmd_ReadCalTone()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadCalTone();
        }

        public void SendCmd_WriteCalTone(CalTone.Mode mode)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteCalTone((byte)mode);
        }

        public void SendCmd_ReadSigInversion()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSigInversion();
        }

        public void SendCmd_WriteSigInversion(bool invert)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteSigInversion(invert);
        }

        /// <summary>
        /// The leading 0 is the same output selector that HandleRxMsg requires in byte 1 of the
        /// reply.
        /// </summary>
        public void SendCmd_ReadOutGain(LineMode.Mode outMode)
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadOutGain(0, (int)outMode);
        }

        /// <summary>
        /// Checks the level against the selected output's range before sending. Any mode other than
        /// DIG or AN throws InvalidParamException.
        /// </summary>
        public void SendCmd_WriteOutGain(LineMode.Mode outMode, int value)
        {
            switch (outMode)
            {
                case LineMode.Mode.DIG:
                    // Digital accepts -30 to 0 inclusive.
                    if (value >= -30 && value <= 0)
                    {
                        ((NetV2CmdSender)_sender).SendCmd_WriteOutGain(0, (int)outMode, value);
                    }
                    else
                    {
                        throw new InvalidParamException("Invalid digital LINE out level.");
                    }
                    break;

                case LineMode.Mode.AN:
                    // Analog accepts two separate ranges, -35 to -12 and -5 to 18. So -12 and -5
                    // pass, while -8 throws.
                    if ((value >= -5 && value <= 18) ||
                        (value >= -35 && value <= -12))
                    {
                        ((NetV2CmdSender)_sender).SendCmd_WriteOutGain(0, (int)outMode, value);
                    }
                    else
                    {
                        throw new InvalidParamException("Invalid analog LINE out level.");
                    }
                    break;

                default:
                    throw new InvalidParamException("Invalid LINE out mode.");
            }
        }

        public void SendCmd_ReadTsqDelay()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTsqDelay();
        }

        public void SendCmd_WriteTsqDelay(int value)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsqDelay(value);
        }

        /// <summary>
        /// Queues twelve read requests without waiting for replies. Each reply updates its state
        /// through HandleRxMsg in whatever order it arrives. The RSSI detector and scan data are
        /// not requested here.
        /// </summary>
        internal void Browse()
        {
            SendCmd_ReadName();
            SendCmd_ReadRxConfig();
            SendCmd_ReadSelectedNr();
            SendCmd_ReadTsq();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadSquelch();
            SendCmd_ReadOutGain(LineMode.Mode.AN);
            SendCmd_ReadOutGain(LineMode.Mode.DIG);
            SendCmd_ReadTsqDelay();
            SendCmd_ReadCalTone();
            SendCmd_ReadSigInversion();
        }

        #region IRemoteScanChannel Members

        public event EventHandler ScanData;

        /// <summary>
        /// Comes from the processor's last decoded status, so it changes only when a status reply
        /// arrives.
        /// </summary>
        public bool IsScanRunning
        {
            get
            {
                return _proc.Status.Common.IsScanRunning;
            }
        }

        /// <summary>
        /// EvalScanData is filled before ScanData fires, so handlers read the new frequency and
        /// RSSI values.
        /// </summary>
        internal void OnNewScanData(int rssiA, int rssiB, int freq)
        {
            EvalScanData.FreqHz = freq;
            EvalScanData.RssiA = rssiA;
            EvalScanData.RssiB = rssiB;

            if (ScanData != null)
            {
                ScanData(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Subscriptions are passed to the walk-test manager, which raises this event itself.
        /// </summary>
        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
        {
            add { _walkTestMgr.SampleDataReceived += value; }
            remove { _walkTestMgr.SampleDataReceived -= value; }
        }

        /// <summary>
        /// The detector is written to the device before the manager starts. Starting does not wait
        /// for the device to confirm the write.
        /// </summary>
        public void StartWalkTest(RssiDetector.Detector detector)
        {
            SendCmd_WriteRssiDetector(detector);
            _walkTestMgr.Start(detector);
        }

        private void OnTunedChannelParameterChanged()
        {
            if (TunedChannelParameterChanged != null)
            {
                TunedChannelParameterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only status frames without scan data add a sample, and only while a walk test is
        /// running. Noise and margin are zeroed, and battery, deviation and subcarrier come from
        /// the NoScan part.
        /// </summary>
        internal void UpdateWalkTest(Status status)
        {
            if (_walkTestMgr.IsRunning && !status.Common.IsScanData)
            {
                WalkTestDataItem item = new WalkTestDataItem();

                item.RssiA = status.Common.RssiA;
                item.RssiB = status.Common.RssiB;

                item.ChannelNoiseA = 0;
                item.ChannelNoiseB = 0;
                item.ChannelMarginA = 0;
                item.ChannelMarginB = 0;
                item.BatteryLevel = status.NoScan.TrasmitterBatteryPercentage;
                item.AudioDevRms = status.NoScan.AudioDevLevel;
                item.AudioDevPeak = status.NoScan.AudioDevPeak;
                // SubCarrier reports whether the tone squelch signal is detected.
                item.SubCarrier = status.NoScan.TsqDetected;

                _walkTestMgr.AddData(item);
            }
        }

        public void StopWalkTest()
        {
            _walkTestMgr.Stop();
        }

        public bool IsWalkTestRunning
        {
            get { return _walkTestMgr.IsRunning; }
        }

        public bool IsLinkQSupported
        {
            get { return _walkTestMgr.IsLinkQualitySupported; }
        }

        /// <summary>
        /// The three capability flags below are fixed to true for this receiver.
        /// </summary>
        public bool IsTxBatterySupported
        {
            get { return true; }
        }

        public bool IsPttSupported
        {
            get { return true; }
        }

        public bool IsModPeakSupported
        {
            get { return true; }
        }


        public WalkTestDataItem GetData()
        {
            return _walkTestMgr.GetData();
        }

        public RssiDetector.Detector WalkTestDetector
        {
            get { return RssiDetector.Value; }
        }

        /// <summary>
        /// Returns the level looked up from the last squelch index, or 0 if no valid index has been
        /// received yet.
        /// </summary>
        public double GetRfSquelchLevel()
        {
            return SquelchLevel;
        }

        /// <summary>
        /// Always 0.0; the receiver reports no noise squelch level.
        /// </summary>
        public double GetNoiseSquelchLevel()
        {
            return 0.0;
        }
        #endregion
    }
}
