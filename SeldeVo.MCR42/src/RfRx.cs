/*
 * Models one RF receiver channel on a network device. HandleRxMsg accepts only replies whose
 * source equals Address and parses OK payloads into properties according to the command. Commands
 * it does not parse go to the base Channel, handled replies raise DataChanged, and error replies
 * go to OnErrorResponse. The SendCmd_ methods issue reads and writes through _sender cast to
 * NetV2CmdSender, and several first check values against processor parameters or hardware state.
 * Status records arrive through SetStatus or STATUS replies and are routed either to the ScanData
 * event or to the walk-test manager. Browse reads the status and then every parameter, while a
 * power-on event triggers the same parameter reads without the status.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Norberio;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Physical.Net;
using Norberio.Common.Exceptions;

namespace SeldeVo.MCR42
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// RF Receiver Channel.
    /// </summary>
    public class RfRx : Channel, ITunableChannel, INamedChannel, IWalkTestChannel, IRemoteScanChannel
    {
        // Fixed internal vars -------------------------------------------------
        internal const int NAME_SIZE = 12;
        /// <summary>
        /// These COM bounds only build the error text in SendCmd_WriteComLevel; the check itself
        /// reads the first range of DeviceParams[38].
        /// </summary>
        internal const int OUT_COM_DBU_MIN = -18;
        internal const int OUT_COM_DBU_MAX = 12;
        internal const int OUT_LINE_MIN_DBU = -8;
        internal const int OUT_LINE_MAX_DBU = 12;
        internal const int OUT_MIC_MIN_DBU = -30;
        internal const int OUT_MIC_MAX_DBU = -10;
        /// <summary>
        /// SendCmd_WriteAes3Level checks against these directly, so -30 to 0 dBFS inclusive is
        /// accepted.
        /// </summary>
        internal const int OUT_AES3_MIN_DB = -30;
        internal const int OUT_AES3_MAX_DB = 0;

        // -------------------------------------------------
        #region -= Internal Classes =-
        // -------------------------------------------------
        public class RxConfig : DeviceData, ISetFromPayload
        {
            // Internal constants ----------------------------------------------
            internal const int PAYLOAD_SIZE = 3 * 2;

            // Public fields ---------------------------------------------------
            //   Min Freq In MHz.
            public int MinFreqMHz;
            //   Max Freq In MHz
            public int MaxFreqMHz;
            //   Pll Step In Hz.
            public int PllStepHz;

            /// <summary>
            /// The endianness given to DeviceData decides, in SetFromPayload, whether each 16-bit
            /// word is byte-swapped before BitConverter reads it.
            /// </summary>
            public RxConfig(WDevice.Endianness endianness) : base(endianness)
            {
            }

            // ISetFromPayload Implementation
            public void SetFromPayload(byte[] data, int index)
            {
                // Check payload data length
                if (data == null)
                {
                    throw new MsgPayloadSizeException("RxConfig: null payload data.");
                }

                // Six bytes hold three unsigned 16-bit words: minimum MHz, maximum MHz and PLL
                // step in Hz. Any bytes beyond these are ignored.
                if ((data.Length - index) < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("RxConfig: invalid payload data length.");
                }

                // Set fields
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    // The swap happens in place in the caller's buffer, so the same bytes must not
                    // be parsed twice. For example, when a reverse is needed, 0x02 0x58 becomes
                    // 0x58 0x02 and then reads as 600.
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }
                MinFreqMHz = BitConverter.ToUInt16(data, index);
                MaxFreqMHz = BitConverter.ToUInt16(data, index + 2);
                // Because each value is read as a 16-bit word, PllStepHz can only be 0 to 65535.
                PllStepHz = BitConverter.ToUInt16(data, index + 4);
            }
        }

        // --------------------------------------
        #endregion

        // =========================================
        #region -= Private Properties =-
        // =========================================
        private TIProc _processor;
        // Walk test
        public WalkTestMgr _walkTestMgr;
        // =========================================
        #endregion

        // =========================================
        #region -= Events =-
        // =========================================
        public event EventHandler TunedChannelParameterChanged;
        // =========================================
        #endregion

        // =========================================
        #region -= Public Properties =-
        // =========================================
        public bool Powered { get; internal set; }

        /// <summary>
        /// Name
        /// </summary>
        public Name Name { get; protected set; }

        /// <summary>
        /// The RX Config
        /// </summary>
        public RxConfig Config { get; private set; }

        /// <summary>
        /// The TSQ Config
        /// </summary>
        public TsqConfig TsqConfig { get; private set; }

        /// <summary>
        /// Tuned Channel
        /// </summary>
        public TunedChannel TunedChannel { get; private set; }

        /// <summary>
        /// Tuned Frequency
        /// </summary>
        public TunedFreq TunedFreq { get; private set; }

        /// <summary>
        /// Selected Expander
        /// </summary>
        public NR SelectedExpander { get; private set; }

        /// <summary>
        /// Squelch Index
        /// </summary>
        public int SquelchIndex { get; private set; }

        /// <summary>
        /// Output Com Level
        /// </summary>
        public int OutComLevel { get; private set; }

        /// <summary>
        /// Output Line Level
        /// </summary>
        public int OutLineLevel { get; private set; }

        /// <summary>
        /// Output Aes3 Level
        /// </summary>
        public int OutAes3Level { get; private set; }

        /// <summary>
        /// Status
        /// </summary>
        public RxStatus Status { get; private set; }

        /// <summary>
        /// Remote Scan Data
        /// </summary>
        public RemoteScanData RemoteScanData { get; private set; }

        /// <summary>
        /// RSSI Detector
        /// </summary>
        public ScanRssiDet RssiDetector { get; private set; }

        /// <summary>
        /// Error Code
        /// </summary>
        public Errors Errors { get; private set; }

        /// <summary>
        /// Event Code
        /// </summary>
        public Events Events { get; private set; }

        /// <summary>
        /// Signal inversion.
        /// </summary>
        public bool SignalInversion { get; private set; }

        /// <summary>
        /// Output config.
        /// </summary>
        public bool BaseOutIsLine { get; private set; }
        /// <summary>
        /// This is set from PANEL_CFG top-feed replies; the internal setter also allows other code
        /// in the assembly to change it.
        /// </summary>
        public bool TopFeedOutIsLine { get; internal set; }

        /// <summary>
        /// Refreshed by CAL_TONE replies. UpdateStatus also requests a CalTone read when the
        /// cal-tone flag in the status changes.
        /// </summary>
        public CalTone CalTone { get; private set; }

        /// <summary>
        /// Looked up in TIProc.SQUELCH_VALUES by SquelchIndex and returned by GetRfSquelchLevel. It
        /// keeps its previous value when a reply carries an index outside the table.
        /// </summary>
        public int SquelchLevel { get; private set; }
        // =========================================
        #endregion

        // -------------------------------------------------
        // -------------------------------------------------
        #region -= Constrcutor =-
        // -------------------------------------------------
        // -------------------------------------------------
        public RfRx(TIProc processor, byte ad) : base(ad, WDevice.Endianness.Big)
        {
            // The base Channel receives address ad and big-endian order, and the inherited
            // _endianness is passed to every payload object built below.
            _processor = processor;

            // The name holds up to NAME_SIZE (12) characters, and SendCmd_WriteName passes that
            // size on to the sender.
            Name = new Name(NAME_SIZE);
            Config = new RxConfig(_endianness);
            TsqConfig = new TsqConfig();
            TunedChannel = new TunedChannel(_endianness);
            TunedFreq = new TunedFreq(_endianness);
            Status = new RxStatus(_endianness);
            RemoteScanData = new RemoteScanData(_endianness, true);
            RssiDetector = new ScanRssiDet();
            Errors = new Errors();
            Events = new Events();
            CalTone = new CalTone();
            // The manager's IsRunning gates UpdateWalkTest, and its detector is set again on every
            // DETECTOR reply.
            _walkTestMgr = new WalkTestMgr(false,null,null);
        }
        // -------------------------------------------------
        #endregion

        // =========================================
        #region -= Public Interface =-
        // =========================================
        // -------------------------------------------------
        // -------------------------------------------------
        #region -= IMsgHandler Implementation =-
        // -------------------------------------------------
        // -------------------------------------------------
        /// <summary>
        /// Message handler.
        /// </summary>
        /// <returns></returns>
        public override bool HandleRxMsg(Msg msg)
        {
            // Starts false, so a message from another address returns false and is left for other
            // handlers.
            bool msgHandled = false;
            NETv2Msg netMsg = msg as NETv2Msg;

            // Check for match address
            if (netMsg.Header.Source == Address)
            {
                // A message is claimed by address match alone. The flag goes back to false only
                // for commands or sub-commands the switch does not parse, and those are then
                // offered to the base Channel.
                msgHandled = true;

                // Response is ok
                if (netMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    // Check command and parse payload
                    switch (netMsg.Command)
                    {
                        case NETv2Msg.Cmd.STATUS:
                            // Decodes the status without the 0xFF DataChanged that SetStatus
                            // raises. Instead, the generic DataChanged below fires with the
                            // reply's command and sub-command.
                            UpdateStatus(netMsg.Payload, 0);
                            break;
                        case NETv2Msg.Cmd.NAME:
                            Name.SetFromPayload(netMsg.Payload, 0);
                            // Name, tuned channel and tuned frequency replies also raise
                            // TunedChannelParameterChanged, and they do so before DataChanged.
                            OnTunedChannelParameterChanged();
                            break;
                        case NETv2Msg.Cmd.AUDIOMATRIX:
                            TsqConfig.SetFromPayload(netMsg.Payload, 0);
                            break;
                        case NETv2Msg.Cmd.TUNECHANNEL:
                            TunedChannel.SetFromPayload(netMsg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            break;
                        case NETv2Msg.Cmd.TUNEFREQUENCY:
                            TunedFreq.SetFromPayload(netMsg.Payload, 0);
                            OnTunedChannelParameterChanged();
                            break;
                        case NETv2Msg.Cmd.DETECTOR:
                            RssiDetector.SetFromPayload(netMsg.Payload, 0);
                            // The detector reported by the receiver is handed to the walk-test
                            // manager, converted to RssiDetector.Detector by its numeric value.
                            _walkTestMgr.RssiDetector = (SeldeVo.RssiDetector.Detector)RssiDetector.Value;
                            break;
                        case NETv2Msg.Cmd.NRSYSTEM:
                            /*Scan engine commands*/
                            if (netMsg.SubCommand == NETv2Msg.SubCmd.NRSYSTEM_SELECT)
                            {
                                // Two bytes are expected. Byte 0 is not read, and the payload size
                                // error escapes HandleRxMsg, so no DataChanged is raised for this
                                // reply.
                                if (netMsg.PayloadSize == 2)
                                {
                                    // payload = ext ID.
                                    SelectedExpander = (NR)netMsg.Payload[1];
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
                                }
                            }
                            else
                            {
                                msgHandled = false;
                            }
                            break;
                        case NETv2Msg.Cmd.SCAN:
                            // After a scan command reply, the status is read again at high
                            // priority, so IsScanRunning follows the new state once that reply is
                            // decoded.
                            RemoteScanData.SetFromPayload(netMsg.Payload, 0);
                            SendCmd_ReadStatus();
                            break;
                        case NETv2Msg.Cmd.SQUELCH:
                            if (netMsg.PayloadSize == 1)
                            {
                                // The index is stored even when it is out of range, in which case
                                // SquelchLevel stays unchanged. The bound uses SQUELCH_TAB while
                                // the value comes from SQUELCH_VALUES, so the two tables must have
                                // the same length.
                                SquelchIndex = netMsg.Payload[0];

                                if (SquelchIndex >= 0 && SquelchIndex < TIProc.SQUELCH_TAB.Length)
                                {
                                    SquelchLevel = TIProc.SQUELCH_VALUES[SquelchIndex];
                                }
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Invalid Nr Selection payload size.");
                            }
                            break;
                        case NETv2Msg.Cmd.RXCONFIG:
                            Config.SetFromPayload(netMsg.Payload, 0);

                            // Only the channel at address 0 sets the channel-memory validation
                            // data. MHz are scaled to Hz, for example 470 becomes 470000000, and
                            // no frequency-range list is given.
                            if (Address == 0)
                            {
                                _processor.ChMemMgr.ValidationData = new ChMem.ValidationData(Config.MinFreqMHz * 1000000,
                                    Config.MaxFreqMHz * 1000000, Config.PllStepHz, (List<FreqRange>)null);
                            }
                            break;
                        case NETv2Msg.Cmd.COM_LEVEL:
                            if (netMsg.PayloadSize == 1)
                            {
                                // The byte is read as signed, so 0xF6 gives -10 dBu and 0x0C gives
                                // 12 dBu; the LINE and AES3 cases below decode the same way.
                                OutComLevel = (sbyte)netMsg.Payload[0];
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Invalid Out COM level payload size.");
                            }
                            break;
                        case NETv2Msg.Cmd.LINE_LEVEL:
                            if (netMsg.PayloadSize == 1)
                            {
                                OutLineLevel = (sbyte)netMsg.Payload[0];
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Invalid Out LINE level payload size.");
                            }
                            break;
                        case NETv2Msg.Cmd.AES3_LEVEL:
                            if (netMsg.PayloadSize == 1)
                            {
                                OutAes3Level = (sbyte)netMsg.Payload[0];
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Invalid Out AES3 level payload size.");
                            }
                            break;
                        case NETv2Msg.Cmd.CAL_TONE:
                            CalTone.SetFromPayload(netMsg.Payload, 0);
                            break;
                        case NETv2Msg.Cmd.PRESET:
                            // A PRESET reply stores nothing here; it only makes the processor read
                            // the loaded preset.
                            _processor.SendCmd_ReadLoadedPreset();
                            break;
                        case NETv2Msg.Cmd.SIG_INVERSION:
                            if (netMsg.PayloadSize == 1)
                            {
                                // Any nonzero byte means the signal is inverted.
                                SignalInversion = netMsg.Payload[0] != 0;
                            }
                            else
                            {
                                throw new MsgPayloadSizeException("Invalid SignalInversion payload size.");
                            }
                            break;
                        case NETv2Msg.Cmd.PANEL_CFG:
                            /*Top feed out config commands*/
                            if (netMsg.SubCommand == NETv2Msg.SubCmd.PANEL_CFG_TOP_FEED_SEL_OUT)
                            {
                                if (netMsg.PayloadSize == 2)
                                {
                                    // Byte 1 holds the selection, with nonzero meaning line
                                    // output; byte 0 is not read. The BASE case below uses the
                                    // same layout.
                                    TopFeedOutIsLine = netMsg.Payload[1] != 0;
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Invalid Top feed out cfg payload size.");
                                }
                            }
                            else
                            {
                                msgHandled = false;
                            }
                            break;
                        case NETv2Msg.Cmd.BASE:
                            /*Base out config commands*/
                            if (netMsg.SubCommand == NETv2Msg.SubCmd.BASE_OUT_CFG)
                            {
                                if (netMsg.PayloadSize == 2)
                                {
                                    BaseOutIsLine = netMsg.Payload[1] != 0;
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("Invalid Base out cfg payload size.");
                                }
                            }
                            else
                            {
                                msgHandled = false;
                            }
                            break;
                        default:
                            msgHandled = false;
                            break;
                    }

                    // Check handled
                    if (!msgHandled)
                    {
                        // The base Channel's result decides both the return value and whether
                        // DataChanged is raised below.
                        msgHandled = base.HandleRxMsg(netMsg);
                    }

                    // Check handled
                    if (msgHandled)
                    {
                        // Exactly one DataChanged is raised per handled reply, carrying the
                        // command and sub-command as bytes.
                        OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
                    }
                }
                // Response error.
                else
                {
                    // Non-OK replies from this address are reported here, and HandleRxMsg still
                    // returns true for them.
                    OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, null);
                }
            }

            return msgHandled;
        }
        // -------------------------------------------------
        #endregion

        // -------------------------------------------------------
        #region -= Messages Builders & Sender =-
        // -------------------------------------------------------
        internal int SetStatus(byte[] data, int index, bool raiseEvt)
        {
            // Decodes a status record found at any index of a larger payload. DataChanged with
            // sub-command 0xFF is raised only when raiseEvt is true.
            UpdateStatus(data, index);

            if (raiseEvt)
            {
                OnDataChanged((byte)NETv2Msg.Cmd.STATUS, 0xFF);
            }

            /*If there are events pending read them*/
            if (Status.Common.EventsPending)
            {
                // Pending events are fetched at once. SetEvents then decodes them and may start a
                // parameter browse.
                SendCmd_ReadEvents();
            }

            // The return value depends only on the ScanData flag just decoded: 6 when it is set
            // and 9 when it is not.
            return Status.Common.ScanData ? 6 : 9;
        }

        private void UpdateStatus(byte[] data, int index)
        {
            // The cal-tone flag is compared only across two non-scan statuses. The old value is
            // captured only if the previous status was not scanning, and it is checked only if the
            // new one is not scanning either.
            bool oldCalToneOn = false;
            bool takeTimeStamp = false;

            // Check config. Revert cal tone to original state after
            // scan action is done. Note scanning skip cal tone state.
            if (!Status.Common.ScanRunning)
            {
                oldCalToneOn = Status.NoScan.CalToneOn;
                takeTimeStamp = true;
            }

            Status.SetFromPayload(data, index);

            // Check config.
            if (takeTimeStamp && !Status.Common.ScanRunning)
            {
                if (oldCalToneOn != Status.NoScan.CalToneOn)
                {
                    // A change in the status cal-tone flag triggers a full CalTone read, so the
                    // CalTone property follows the unit.
                    SendCmd_ReadCalTone();
                }
            }

            if (Status.Common.ScanData)
            {
                // A scan status carries the frequency scanned and the RSSI there.
                OnNewScanData(Status.Common.RssiA, Status.Common.RssiB, Status.Scan.Freq);
            }

            // Update walk test data.
            if (!Status.Common.ScanData)
            {
                // Walk-test samples come only from non-scan statuses, so each status goes either
                // to ScanData listeners or to the walk test, never to both.
                UpdateWalkTest(Status);
            }
        }

        /// <summary>
        /// Decodes errors from an external payload and raises DataChanged with sub-command 0xFF,
        /// the same marker that SetStatus uses.
        /// </summary>
        internal void SetErrors(byte[] data, int index)
        {
            Errors.SetFromPayload(data, index);
            OnDataChanged((byte)NETv2Msg.Cmd.ERRORS, 0xFF);
        }

        /// <summary>
        /// Events are decoded first, so Events.Codes already holds the new codes when PWR_ON is
        /// checked.
        /// </summary>
        internal void SetEvents(byte[] data, int index)
        {
            Events.SetFromPayload(data, index);
            OnDataChanged((byte)NETv2Msg.Cmd.EVENTS, 0xFF);

            /*Power on (restart) event, trigger a memory browse*/
            if (Events.Codes.Contains(Events.Code.PWR_ON))
            {
                // A power-on event means the module may have lost its settings, so all channel
                // parameters are read again; the status itself is not re-read here.
                BrowseData();
            }
        }

        // -----------------------------------------------------------------

        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors(Address);
        }

        /// <summary>
        /// Passes Address explicitly, as ReadErrors and SaveRxParam also do. Every SendCmd_ method
        /// casts _sender to NetV2CmdSender, so that sender type must be in place before any command
        /// is sent.
        /// </summary>
        public void SendCmd_ReadEvents() => ((NetV2CmdSender)_sender).SendCmd_ReadEvents(Address);

        /// <summary>
        /// This is the only command here that is given a priority, High.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.High);
        }

        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        /// <summary>
        /// The sender receives the field size of 12 along with the text.
        /// </summary>
        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadRxConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRxConfig();
        }

        public void SendCmd_ReadTsq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTsq();
        }

        public void SendCmd_WriteTsq(TsqConfig.Type type)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsq(type);
        }

        public void SendCmd_WriteTsqConfig(TsqConfig config)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteTsqConfig(config);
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

        public void SendCmd_ReadRssiDetector()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRssiDetector();
        }

        public void SendCmd_WriteRssiDetector(ScanRssiDet.Detector detector)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRssiDetector((byte)detector);
        }

        /// <summary>
        /// Maps the walk-test detector enum onto the scan detector enum by numeric value, so both
        /// enums must keep matching values.
        /// </summary>
        public void SendCmd_WriteRssiDetector(RssiDetector.Detector detector)
        {
            SendCmd_WriteRssiDetector((ScanRssiDet.Detector)detector);
        }

        public void SendCmd_ReadSelectedNr()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSelectedNr();
        }

        /// <summary>
        /// Blocks the calling thread for 100 ms after the command is handed to the sender.
        /// </summary>
        public void SendCmd_WriteSelectNr(NR nr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteSelectNr(nr);

            // Wait a bit, the receiver cut the RF signal and reconnect it.
            Thread.Sleep(100);
        }

        public void SendCmd_StartRemoteScan(int start, int stop, int step, int timeout)
        {
            ((NetV2CmdSender)_sender).SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        public void SendCmd_StopRemoteScan()
        {
            ((NetV2CmdSender)_sender).SendCmd_StopRemoteScan();
        }

        // =========================================
        #region -= IRemoteScanChannel =-
        // =========================================
        public event EventHandler ScanData;

        /// <summary>
        /// The last scan reading: frequency and RSSI of both antennas (dBm), as the status gives them.
        /// </summary>
        public EvalScanData EvalScanData { get; } = new EvalScanData();

        /// <summary>
        /// Reads the last decoded status, so the value changes only when a STATUS reply or a
        /// SetStatus call arrives.
        /// </summary>
        public bool IsScanRunning => Status.Common.ScanRunning;

        /// <summary>
        /// The receiver has no scan filter choice: bw is not sent.
        /// </summary>
        void IRemoteScanChannel.SendCmd_StartRemoteScan(int start, int stop, int step, int timeout, ScanFilterBw bw)
        {
            SendCmd_StartRemoteScan(start, stop, step, timeout);
        }

        /// <summary>
        /// Overwrites the single EvalScanData object and then raises ScanData, so handlers must
        /// copy any values they want to keep. For example, a reading at 600000000 Hz with RSSI -70
        /// and -72 replaces the previous point.
        /// </summary>
        internal void OnNewScanData(int rssiA, int rssiB, int freq)
        {
            EvalScanData.FreqHz = freq;
            EvalScanData.RssiA = rssiA;
            EvalScanData.RssiB = rssiB;
            ScanData?.Invoke(this, EventArgs.Empty);
        }
        // =========================================
        #endregion

        public void SendCmd_ReadSquelch()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSquelch();
        }

        public void SendCmd_WriteSquelch(int index)
        {
            // Only the upper bound is checked: index 14 is sent, while 15 throws before anything
            // is sent.
            if (index < 15)
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteSquelch(index);
            }
            else
            {
                throw new InvalidParamException("Invalid squelch indx.");
            }
        }

        public void SendCmd_ReadComLevel()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadComLevel();
        }

        public void SendCmd_WriteComLevel(int dbu)
        {
            // The range comes from the first range of DeviceParams[38], and both bounds are
            // inclusive. For example, with -18 to 12, a value of 12 is sent and 13 throws.
            DeviceParam deviceParam = _processor.DeviceParams[38];

            if (dbu >= deviceParam.Ranges[0].Min && dbu <= deviceParam.Ranges[0].Max)
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteComLevel(dbu);
            }
            else
            {
                throw new InvalidParamException("Invalid COM level.\n" +
                    string.Format("Level must be in {0}dBu and {1}dBu range.", OUT_COM_DBU_MIN, OUT_COM_DBU_MAX));
            }
        }

        public void SendCmd_ReadLineLevel()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadLineLevel();
        }

        public void SendCmd_WriteLineLevel(int dBu)
        {
            // Stays false when the line output is not analog, which leads to the final "analogic
            // mode" exception.
            bool valid = false;

            if (_processor.IsLineAnalogic)
            {
                // The second range, when present, is checked first. A value lying in both ranges
                // is therefore treated as MIC and needs hardware revision 21 or above.
                DeviceParam deviceParam = _processor.DeviceParams[39];

                // Mic level is special case for hw rev high.
                if (deviceParam.Ranges.Count > 1 && dBu >= deviceParam.Ranges[1].Min && dBu <= deviceParam.Ranges[1].Max)
                {
                    // Older revisions throw here instead of falling back to range 0, even if the
                    // value also lies in that range.
                    if (_processor.DeviceData.ID.HWRev >= 21)
                    {
                        valid = true;
                    }
                    else
                    {
                        throw new InvalidParamException("MIC range not supported");
                    }
                }
                // Line range.
                else if (dBu >= deviceParam.Ranges[0].Min && dBu <= deviceParam.Ranges[0].Max)
                {
                    valid = true;
                }
                else
                {
                    // The error text lists range 1 before range 0.
                    string s = "Invalid LINE level.\n";

                    if (deviceParam.Ranges.Count > 1)
                    {
                        s += string.Format("Level must be in {0}dBu and {1}dBu range or {2}dBu and {3}dBu range.",
                        deviceParam.Ranges[1].Min, deviceParam.Ranges[1].Max, deviceParam.Ranges[0].Min, deviceParam.Ranges[0].Max);
                    }
                    else
                    {
                        s += string.Format("Level must be in {0}dBu and {1}dBu range.",
                        deviceParam.Ranges[0].Min, deviceParam.Ranges[0].Max);

                    }
                    throw new InvalidParamException(s);
                }
            }

            if (valid)
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteLineLevel(dBu);
            }
            else
            {
                throw new InvalidParamException("LINE out must be in analogic mode.");
            }
        }

        public void SendCmd_ReadAes3Level()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadAes3Level();
        }

        /// <summary>
        /// The level is accepted only when the line output is not analog, and only from -30 to 0
        /// dBFS inclusive.
        /// </summary>
        public void SendCmd_WriteAes3Level(int dbfs)
        {
            // AES3.
            if (!_processor.IsLineAnalogic)
            {
                if (dbfs >= OUT_AES3_MIN_DB && dbfs <= OUT_AES3_MAX_DB)
                {
                    ((NetV2CmdSender)_sender).SendCmd_WriteAes3Level(dbfs);
                }
                else
                {
                    throw new InvalidParamException("Invalid AES3 level.\n" +
                    string.Format("Level must be in {0}dBFS and {1}dBFS range.", OUT_AES3_MIN_DB, OUT_AES3_MAX_DB));
                }
            }
            else
            {
                throw new InvalidParamException("LINE out must be in AES-3 mode.");
            }
        }

        public void SendCmd_ReadCalTone() => ((NetV2CmdSender)_sender).SendCmd_ReadCalTone();

        /// <summary>
        /// Mode None switches the tone off. Every mode is sent with the level fixed at Minus20, so
        /// this method cannot choose the level.
        /// </summary>
        public void SendCmd_WriteCalTone(CalTone.Mode mode)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteCalTone(mode != CalTone.Mode.None, (byte)mode, (byte)CalTone.ToneLevel.Minus20);
        }

        public void SendCmd_SaveRxParam()
        {
            ((NetV2CmdSender)_sender).SendCmd_SaveParam(Address);
        }

        /*Inversion*/
        public void SendCmd_ReadSigInversion()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadSigInversion();
        }

        public void SendCmd_WriteSigInversion(bool invert)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteSigInversion(invert);
        }

        // TOP FEED -----
        public void SendCmd_ReadPanelCfgTopFeedSelOut()
        {
            // The read is skipped silently unless the top feed model is XYZ, which is the only
            // model TopFeed.IsOutSelectionEnabled accepts. The write below throws instead.
            if (_processor.DeviceConfig.TopFeed.IsOutSelectionEnabled)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadPanelCfgTopFeedSelOut();
            }
        }

        public void SendCmd_WritePanelCfgTopFeedSelOut(bool line)
        {
            if (_processor.DeviceConfig.TopFeed.IsOutSelectionEnabled)
            {
                ((NetV2CmdSender)_sender).SendCmd_WritePanelCfgTopFeedSelOut((byte)(line ? 1 : 0));
            }
            else
            {
                throw new Exception("Top feed installed doesn't support output selection.");
            }
        }

        // BASE -----
        public void SendCmd_ReadBaseOutCfg()
        {
            // The read is skipped silently when the base does not support output configuration,
            // while the write below throws.
            if (_processor.IsBaseOutConfigSupported)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadBaseOutCfg();
            }
        }

        public void SendCmd_WriteBaseOutCfg(bool line)
        {
            if(_processor.IsBaseOutConfigSupported)
            {
                ((NetV2CmdSender)_sender).SendCmd_WriteBaseOutCfg((byte)(line ? 1 : 0));
            }
            else
            {
                throw new Exception("Current base doesn't support out configuration.");
            }
        }
        // -------------------------------------------------------
        #endregion

        // -------------------------------------------------------
        #region -= Memory operations =-
        // -------------------------------------------------------
        internal void Browse()
        {
            // Reads the status first and then every parameter; after a power-on event only
            // BrowseData runs.
            SendCmd_ReadStatus();
            BrowseData();
        }

        private void BrowseData()
        {
            // Fifteen reads are issued in a fixed order. HandleRxMsg handles each reply on its
            // own, and the base and top-feed reads may be skipped.
            SendCmd_ReadName();
            SendCmd_ReadTsq();
            SendCmd_ReadRxConfig();
            SendCmd_ReadTuneCh();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadSelectedNr();
            SendCmd_ReadSquelch();
            SendCmd_ReadComLevel();
            SendCmd_ReadLineLevel();
            SendCmd_ReadAes3Level();
            SendCmd_ReadRssiDetector();
            SendCmd_ReadSigInversion();
            SendCmd_ReadBaseOutCfg();
            SendCmd_ReadPanelCfgTopFeedSelOut();
            SendCmd_ReadCalTone();
        }
        // -------------------------------------------------------
        #endregion
        #endregion

        // -------------------------------------------------
        // -------------------------------------------------
        #region -= Private Implementation =-
        // -------------------------------------------------
        // -------------------------------------------------
        private void OnTunedChannelParameterChanged()
        {
            if (TunedChannelParameterChanged != null)
            {
                TunedChannelParameterChanged(this, EventArgs.Empty);
            }
        }
        // -------------------------------------------------
        #endregion

        // =========================================
        #region -= Walk test =-
        // =========================================
        public event EventHandler<SampleDataReceivedArgument> SampleDataReceived
        {
            // Subscriptions are forwarded to the walk-test manager, which raises the samples; RfRx
            // keeps no handler list.
            add { _walkTestMgr.SampleDataReceived += value; }
            remove { _walkTestMgr.SampleDataReceived -= value; }
        }


        internal void UpdateWalkTest(RxStatus status)
        {
            // The scan flag is checked again, so a scan status passed in from elsewhere still adds
            // no sample.
            if (_walkTestMgr.IsRunning && !status.Common.ScanData)
            {
                // The noise and margin fields are filled with 0; only RSSI, battery, deviation and
                // TSQ detection come from the status.
                WalkTestDataItem data = new WalkTestDataItem()
                {
                    RssiA = status.Common.RssiA,
                    RssiB = status.Common.RssiB,
                    ChannelNoiseA = 0,
                    ChannelNoiseB = 0,
                    ChannelMarginA = 0,
                    ChannelMarginB = 0,
                    BatteryLevel = status.NoScan.BatteryPercentage,
                    AudioDevRms = status.NoScan.DevRmsPerc,
                    AudioDevPeak = status.NoScan.DevPeakPerc,
                    SubCarrier = status.NoScan.TsqDetected,
                };

                _walkTestMgr.AddData(data);
            }
        }

        public void StartWalkTest(RssiDetector.Detector detector)
        {
            // The detector is written to the receiver before the manager starts, and the DETECTOR
            // reply later sets the manager's detector again from RssiDetector.Value.
            SendCmd_WriteRssiDetector(detector);
            _walkTestMgr.Start(detector);
        }


        public void StopWalkTest()
        {
            _walkTestMgr.Stop();
        }


        public bool IsWalkTestRunning => _walkTestMgr.IsRunning;


        #region -= Walk Test Capabilities =-
        public bool IsLinkQSupported => _walkTestMgr.IsLinkQualitySupported;
        /// <summary>
        /// Battery, PTT and modulation peak are always reported as supported, while link quality
        /// depends on the manager.
        /// </summary>
        public bool IsTxBatterySupported => true;
        public bool IsPttSupported => true;
        public bool IsModPeakSupported => true;
        #endregion

        public WalkTestDataItem GetData()
        {
            return _walkTestMgr.GetData();
        }


        /// <summary>
        /// Follows the last DETECTOR reply, so it differs from the value passed to StartWalkTest
        /// until that reply arrives.
        /// </summary>
        public RssiDetector.Detector WalkTestDetector => (RssiDetector.Detector)RssiDetector.Value;

        public double GetRfSquelchLevel()
        {
            // Returns 0 until a SQUELCH reply with an in-range index has been handled.
            return SquelchLevel;
        }

        public double GetNoiseSquelchLevel()
        {
            // No noise squelch value is kept, so this always returns 0.
            return 0;
        }
        // =========================================
        #endregion
    }
}
