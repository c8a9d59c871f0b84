using System;
using System.Collections.Generic;
using Norberio.Protocol;
using ArgException = Norberio.Common.Exceptions.InvalidParamException;
using LenException = Norberio.Common.Exceptions.MsgPayloadSizeException;
using Common = Norberio.Common;


namespace SeldeVo.MPR50Iem {
    /// <summary>
    /// One RF receive channel of the device; it only handles messages whose source matches its own
    /// address.
    /// </summary>
    public class RfRx : Channel, ITunableChannel, INamedChannel, IRemoteScanChannel,  IWalkTestChannel {

        /// <summary>
        /// Object encapsulating the unit config command response
        /// </summary>
        public class Config {
            internal const int PAYLOAD_SIZE = 6;

            #region Private/Internal
            /// <summary>
            /// The layout is three little-endian 16-bit values: min MHz at bytes 0-1, max MHz at
            /// 2-3, PLL step at 4-5.
            /// </summary>
            public UInt16 _minFreqMHz;
            public UInt16 _maxFreqMHz;
            public UInt16 _pllStepHz;

            private Config() {
            }
            #endregion

            #region Static methods
            /// <summary>
            /// Create instance from payload.
            /// </summary>
            /// <param name="payload">Message payload</param>
            internal static Config CreteFormPalyload(byte[] payload) {
                Config ret = new Config();

                // BitConverter uses host byte order, so this decode relies on a little-endian
                // host.
                ret._minFreqMHz = BitConverter.ToUInt16(payload, 0);
                ret._maxFreqMHz = BitConverter.ToUInt16(payload, 2);
                ret._pllStepHz = BitConverter.ToUInt16(payload, 4);

                return ret;
            }
            #endregion

            #region Public
            public UInt16 MinFreqMHz { get { return _minFreqMHz; } }
            public UInt16 MaxFreqMHz { get { return _maxFreqMHz; } }
            public UInt16 PllStepHz { get { return _pllStepHz; } }
            #endregion
        }
        #region Constructors
        internal const int NAME_SIZE = 12;	// 12-character name

        private TIProc _proc;
        public WalkTestMgr _walkTestMgr;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="proc">Parent processor.</param>
        /// <param name="ad"> Address</param> 
        public RfRx(TIProc proc, byte ad)
            : base(ad, WDevice.Endianness.Little) {

            _proc = proc;

            Name = new Name(NAME_SIZE);
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
            PilotTone = new Dictionary<IemIfb.Mode, BoolData>();
            PilotTone.Add(IemIfb.Mode.A, new BoolData());
            PilotTone.Add(IemIfb.Mode.IFB, new BoolData());
           
            RemoteScanData = new RemoteScanData(_endianness, true); ;

            RssiDetector = new RssiDetector();
            EvalScanData = new EvalScanData();

            // The manager is built with false and no extra data sources, so link quality support
            // comes from its own defaults.
            _walkTestMgr = new WalkTestMgr(false, null, null);
        }
        #endregion

        #region Properties
        public Name Name { get; protected set; }
        public TunedChannel TunedChannel { get; private set; }
        public TunedFreq TunedFreq { get; private set; }
        public Config RxConfig { get; private set; }
        public int SquelchIndex { get; private set; }
        public int SquelchLevel { get; private set; }
        public Dictionary<IemIfb.Mode, BoolData> PilotTone { get; private set; }
        public RemoteScanData RemoteScanData { get; private set; }
        public RssiDetector RssiDetector { get; private set; }
        public EvalScanData EvalScanData { get; private set; }
        #endregion

        #region Message response handling
        public override bool HandleRxMsg(Msg msg) {
            bool validMsg = false;

            NETv2Msg netV2Msg = msg as NETv2Msg;
            // This cast returns null for a message that is not NETv2, and the Header access would
            // then throw outside the try block.
            if (netV2Msg.Header.Source == Address) {
                try {
                    // The base class handles the shared commands first; only a message it rejects
                    // is decoded here.
                    validMsg = base.HandleRxMsg(msg);
                    if (!validMsg) {
                        // Assumed valid up front; the default and unknown branches set it back to
                        // false.
                        validMsg = true;

                        switch (netV2Msg.Command) {
                            #region Message decoding
                            case NETv2Msg.Cmd.NAME:
                                Name.SetFromPayload(netV2Msg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.TUNECHANNEL:
                                TunedChannel.SetFromPayload(netV2Msg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.TUNEFREQUENCY:
                                TunedFreq.SetFromPayload(netV2Msg.Payload, 0);
                                OnTunedChannelParameterChanged();
                                break;

                            case NETv2Msg.Cmd.RXCONFIG:
                                // A wrong-sized config reply is reported without throwing, and the
                                // previous RxConfig is kept.
                                if (netV2Msg.PayloadSize == Config.PAYLOAD_SIZE) {
                                    RxConfig = Config.CreteFormPalyload(netV2Msg.Payload);
                                }
                                else
                                    OnErrorResponse(netV2Msg, Msg.ParseError.WRONG_PAYLOAD_SIZE, null);
                                break;

                            case NETv2Msg.Cmd.SQUELCH:
                                if (netV2Msg.PayloadSize == 1) {
                                    SquelchIndex = netV2Msg.Payload[0];
                                    // An index outside the table is still stored, but SquelchLevel
                                    // keeps its previous value.
                                    if ((SquelchIndex >= 0) && (SquelchIndex < TIProc.SQUELCH_VALUES.Length)) {
                                        SquelchLevel = TIProc.SQUELCH_VALUES[SquelchIndex];
                                    }
                                }
                                else
                                    throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Invalid squelch payload size.");
                                break;

                            case NETv2Msg.Cmd.SCAN:
                                RemoteScanData.SetFromPayload(netV2Msg.Payload, 0);
                                // A status read follows each scan payload so that IsScanRunning
                                // stays current.
                                _proc.SendCmd_ReadStatus();
                                break;

                            case NETv2Msg.Cmd.DETECTOR:
                                RssiDetector.SetFromPayload(netV2Msg.Payload, 0);
                                // The walk test uses the detector the device reports, not the one
                                // that was requested.
                                _walkTestMgr.RssiDetector = RssiDetector.Value;
                                break;

                            case NETv2Msg.Cmd.RF_SETTINGS:
                                if (netV2Msg.SubCommand == NETv2Msg.SubCmd.RF_SETTINGS_PILOT_SQUELCH) {
                                    // Payload byte 1 holds the mode and byte 2 on holds the flag;
                                    // modes outside the dictionary are ignored but still count as
                                    // valid.
                                    IemIfb.Mode mode = (IemIfb.Mode)netV2Msg.Payload[1];
                                    if (PilotTone.ContainsKey(mode)) {
                                        PilotTone[mode].SetFromPayload(netV2Msg.Payload, 2);
                                    }
                                }
                                else {
                                    validMsg = false;
                                }
                                break;

                            default:
                                validMsg = false;
                                break;
                            #endregion
                        }
                    }

                    if (validMsg) {
                        // Listeners are notified only for messages this channel accepted.
                        OnDataChanged((byte)netV2Msg.Command, (byte)netV2Msg.SubCommand);
                    }
                } 
                catch (Norberio.Common.Exceptions.MsgPayloadSizeException e) {
                    Common.Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(netV2Msg, Msg.ParseError.WRONG_PAYLOAD_SIZE,e);
                }
                catch (Exception e) {
                    Common.Log.TraceException(e, WDevice.GetCommercialName(_proc.Parent.DeviceModel));
                    OnErrorResponse(netV2Msg, Msg.ParseError.RAISED_EX, e);
                }

            }

            return validMsg;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Prepare the read RF unit name command with the channel address, add it to the send queue.
        /// </summary>
        public void SendCmd_ReadName() {
            (_sender as NetV2CmdSender).SendCmd_ReadName();
        }

        /// <summary>
        /// Write the RF unit name.
        /// Issue the command immediately.
        /// </summary>
        /// <param name="name">New name.</param>
        public void SendCmd_WriteName(string name) {
            (_sender as NetV2CmdSender).SendCmd_WriteName(name, Name.Size);
        }

        /// <summary>
        /// Prepare the read tuned channel command with the channel address, add it to the send queue.
        /// </summary>
        public void SendCmd_ReadTuneCh() {
            (_sender as NetV2CmdSender).SendCmd_ReadTuneCh();
        }

        /// <summary>
        /// Write the tuned channel.
        /// Issue the command immediately.
        /// </summary>
        /// <param name="gr">Group.</param>
        /// <param name="ch">Channel.</param>
        public void SendCmd_WriteTuneCh(int gr, int ch) {
            (_sender as NetV2CmdSender).SendCmd_WriteTuneCh(gr, ch);
        }

        /// <summary>
        /// Prepare the read tuned frequency command with the channel address, add it to the send queue.
        /// </summary>
        public void SendCmd_ReadTuneFreq() {
            (_sender as NetV2CmdSender).SendCmd_ReadTuneFreq();
        }

        /// <summary>
        /// Write the tuned RF frequency.
        /// Issue the command immediately.
        /// </summary>
        /// <param name="freq">RF frequency in MHz. Resolution is 1 kHz. Max 4 decimals. Extra decimals are discarded.</param>
        public void SendCmd_WriteTuneFreq(double freq) {
            (_sender as NetV2CmdSender).SendCmd_WriteTuneFreq(freq);
        }

        /// <summary>
        /// Prepare the read RF unit configuration parameters command with the channel address, add it to the send queue.
        /// </summary>
        public void SendCmd_ReadRxConfig() {
            (_sender as NetV2CmdSender).SendCmd_ReadRxConfig();
        }

        /// <summary>
        /// Prepare the read squelch command with the channel address, add it to the send queue.
        /// </summary>
        public void SendCmd_ReadSquelch() {
            (_sender as NetV2CmdSender).SendCmd_ReadSquelch();
        }

        /// <summary>
        /// Write the squelch.
        /// Issue the command immediately.
        /// </summary>
        /// <param name="index">Squelch index: 0 = OFF; 1 to 8 = -65 to -93 dBm; 9 = audio. </param>
        public void SendCmd_WriteSquelch(int index) {
            // Only an upper bound is checked; negative values reach the sender unchanged.
            if (index < 15) {
                (_sender as NetV2CmdSender).SendCmd_WriteSquelch(index);
            }
            else
                throw new Norberio.Common.Exceptions.InvalidParamException("Invalid squelch indx.");
        }

        /// <summary>
        /// Prepare the read pilot tone detection enabled status command with the channel address, 
        /// add it to the send queue.
        /// </summary>
        public void SendCmd_ReadPilotTone() {
            (_sender as NetV2CmdSender).SendCmd_ReadPilotTone();
        }

        /// <summary>
        /// Write the pilot tone detection enabled status.
        /// Issue the command immediately.
        /// </summary>
        /// <param name="enabled">New status.</param>
        public void SendCmd_WritePilotTone(bool enabled) {
            (_sender as NetV2CmdSender).SendCmd_WritePilotTone(enabled);
        }

        /// <summary>
        /// Issue the command to start a remote scan on the RF unit channel.
        /// </summary>
        /// <param name="start">Start address in MHz.</param>
        /// <param name="stop">Stop address in MHz.</param>
        /// <param name="step">Step in kHz.</param>
        /// <param name="timeout">Planned duration in milliseconds.</param>
        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw = ScanFilterBw.None) {

            // This unit has no selectable scan filter, so any bandwidth other than None is refused.
            if(bw != ScanFilterBw.None)
                throw new Exception("Filter bandwidth not supported.");

            (_sender as NetV2CmdSender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }
        /// <summary>
        /// Issue the command to stop a remote scan in progress.
        /// </summary>
        public void SendCmd_StopRemoteScan() {
            (_sender as NetV2CmdSender).SendCmd_StopRemoteScan();
        }

        /// <summary>
        /// Issue the command to read the RSSI detector.
        /// </summary>
        public void SendCmd_ReadRssiDetector() {
            (_sender as NetV2CmdSender).SendCmd_ReadRssiDetector();
        }

        /// <summary>
        /// Issue the command to write the RSSI detector.
        /// </summary>
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector) {
            (_sender as NetV2CmdSender).SendCmd_WriteRssiDetector((byte)detector);
        }

        /// <summary>
        /// Issue the command to read the pilot tone and squelch settings.
        /// </summary>
        public void SendCmd_ReadRfSettingsPilotSquelch(IemIfb.Mode mode) {
            (_sender as NetV2CmdSender).SendCmd_ReadRfSettingsPilotSquelch((byte)mode);
        }

        /// <summary>
        /// Issue the command to write the pilot tone and squelch settings.
        /// </summary>
        public void SendCmd_WriteRfSettingsPilotSquelch(IemIfb.Mode mode, bool on) {
            (_sender as NetV2CmdSender).SendCmd_WriteRfSettingsPilotSquelch((byte)mode, on);
        }
        #endregion

        #region Processor interface

        /// <summary>
        /// Browse the device current configuration and post all corresponding messages in 
        /// the send queue. The corresponding responses to the sent commands will be handled 
        /// in the HandleRxMsg method.
        /// </summary>
        internal void Browse() {
            // The order decides the order of the queued requests and of the replies HandleRxMsg
            // sees.
            SendCmd_ReadName();
            SendCmd_ReadRxConfig();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadSquelch();
            // Pilot settings are read once for each mode held in PilotTone.
            SendCmd_ReadRfSettingsPilotSquelch(IemIfb.Mode.A);
            SendCmd_ReadRfSettingsPilotSquelch(IemIfb.Mode.IFB);
        }

        /// <summary>
        /// Scan data acquisition event.
        /// </summary>
        public event EventHandler ScanData;

        /// <summary>
        /// Is the RF unit performing a scan?
        /// </summary>
        public bool IsScanRunning { get { return _proc.Status.IsScanRunning; } }

        /// <summary>
        /// New scan data acquisition handler.
        /// </summary>
        internal void OnNewScanData(int rssiA, int rssiB, int freq) {
            // These fields are overwritten each time, so a handler must copy them before the next
            // sample arrives.
            EvalScanData.FreqHz = freq;
            EvalScanData.RssiA = rssiA;
            EvalScanData.RssiB = rssiB;
            
            if (ScanData != null) {
              
                ScanData(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Tuned channel parameters changed handling
        /// <summary>
        /// Event raised when a tuned channel parameter changed.
        /// </summary>
        public event EventHandler TunedChannelParameterChanged;

        /// <summary>
        /// Event raising and forwarding.
        /// </summary>
        private void OnTunedChannelParameterChanged() {
            if (TunedChannelParameterChanged != null)
                TunedChannelParameterChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Walk Test handling
        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived {
            add {
                _walkTestMgr.SampleDataReceived += value;
            }
            remove {
                _walkTestMgr.SampleDataReceived -= value;
            }
        }

        /// <summary>
        /// Called whenever Status data is received by any channel so 
        /// to be able to update Walk test data for this channel
        /// </summary>
        internal void UpdateWalkTest(Status status) {

            // Status frames that carry scan data have no audio fields, so they are skipped.
            if (_walkTestMgr.IsRunning) {
                if (!status.IsScanData) {

                    WalkTestDataItem dataItem = new WalkTestDataItem() {
                        RssiA = status.RssiA,
                        RssiB = status.RssiB,
                        ChannelNoiseA = 0,                      // MPR50IEM has no channel noise measurement
                        ChannelNoiseB = 0,
                        ChannelMarginA = 0,                     // MPR50IEM has no channel margin measurement
                        ChannelMarginB = 0,
                        BatteryLevel = 0,                       // MPR50IEM has no battery level measurement
                        AudioDevRms = status.NoScan.AudioDevLevel,
                        AudioDevPeak = status.NoScan.AudioDevPeak,
                        SubCarrier = false
                    };
                    _walkTestMgr.AddData(dataItem);
                }
            }

        }

        public void StartWalkTest(RssiDetector.Detector detector) {
            // The detector is written to the device before the manager starts, so samples are
            // taken with the requested detector.
            SendCmd_WriteRssiDetector(detector);
            _walkTestMgr.Start(detector);
        }

        public void StopWalkTest() {
            _walkTestMgr.Stop();
        }

        public bool IsWalkTestRunning { get { return _walkTestMgr.IsRunning; } }

        /// <summary>
        ///  Walk Test link quality measurement support.
        /// </summary>
        public bool IsLinkQSupported { get { return _walkTestMgr.IsLinkQualitySupported; } }
        /// <summary>
        ///  Walk Test battery level is not supported.
        /// </summary>
        public bool IsTxBatterySupported { get { return false; } }

        /// <summary>
        ///  Walk Test PTT status is not supported. 
        /// </summary>
        public bool IsPttSupported { get { return false; } }

        /// <summary>
        /// Walk Test modulation/audio peak is supported.
        /// </summary>
        public bool IsModPeakSupported { get { return true; } }

        /// <summary>
        /// Get stored data item from Walk Test 
        /// </summary>
        public WalkTestDataItem GetData() {
            return _walkTestMgr.GetData();
        }

        public RssiDetector.Detector WalkTestDetector {
            get {
                // This reflects the last value the device reported, which may lag behind a write.
                return RssiDetector.Value;
            }
        }

        public double GetRfSquelchLevel() {
            // This is the dBm level from the squelch table; it stays 0 until a valid squelch reply
            // arrives.
            int squelchDbm = SquelchLevel;
            return squelchDbm;
        }

        public double GetNoiseSquelchLevel() {
            int squelchRms = 0; // MPR50IEM does not support AF squelch
            return squelchRms;
        }


        #endregion

    }
}
