/*
 * Models a concentrator that fronts up to eight receivers on one link. It decodes replies
 * addressed to itself, forwards replies for addresses '1'..'8' to the matching Rx object, and
 * keeps the latest status, configuration, name, antenna bias, supply and RF band data in nested
 * payload classes. Outgoing commands go through an MRKOldCmdSender bound to the concentrator
 * address, so Sender must be assigned before Browse. Browsing is driven by replies: a status reply
 * runs ExecBrowse, the configuration reply rebuilds the receivers and starts their browse, and the
 * ID reply completes it. Receiver status replies feed a tri-state lock summary that raises
 * AllRxLockedChanged when it changes.
 */
namespace SeldeVo.MRK920
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Norberio.Common;
    using Norberio.Common.Exceptions;
    using Norberio.Protocol;
    using Transport = Norberio.Transport;

    #region Concentrator

    /// <summary>
    /// Processor bound to nine fixed addresses: _ad[0] is the concentrator and _ad[1].._ad[8] are
    /// receiver slots 0..7. HandleRxMsg routing and the CONFIG_RD receiver creation both rely on
    /// this index mapping.
    /// </summary>
    public class Concentrator : Processor
    {
        /// <summary>
        /// Length of the concentrator name; it is also the first term of ConfigData.PAYLOAD_SIZE.
        /// </summary>
        public const int NAME_SIZE = 8;

        /// <summary>
        /// One entry per receiver slot; null means no receiver is present or the configuration has
        /// not been read yet.
        /// </summary>
        private List<Rx> _receivers;
        /// <summary>
        /// Run flags from the most recent SendCmd_WriteRun. They become Autostatus only when the
        /// device answers RUN_RD with EOT.
        /// </summary>
        private bool[] _autostatusPending;
        /// <summary>
        /// Null until the first AreAllRxLocked call, then false, true or null depending on how many
        /// present receivers are locked.
        /// </summary>
        private bool? _allRxRemoteLocked;

        /// <summary>
        /// Raised from the AllRxRemoteLocked setter, and only when the newly computed value differs
        /// from the stored one.
        /// </summary>
        public event EventHandler AllRxLockedChanged;

        /// <summary>
        /// The concentrator answers at address '0' (0x30) and its receivers at '1'..'8' (0x31..0x38).
        /// Receiver slots stay empty until a configuration read during browsing fills them.
        /// </summary>
        public Concentrator(WDevice device)
            : base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.OldMRK, new byte[] { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 }, new List<DeviceMemory>(), WDevice.Endianness.Little, WDevice.Device.MRK920)
        {
            // Building the list from an eight-element array gives it Count 8 at once, so slots can
            // be assigned by index. A list that only had capacity 8 would throw on that
            // assignment.
            _receivers = new List<Rx>(new Rx[8]);
            _autostatusPending = new bool[8];
            Autostatus = new bool[8];
            Name = new Name(NAME_SIZE);
            Status = new StatusData();
            Config = new ConfigData();
            LastError = new ErrorData();
            Abias = new AbiasData();
            Supplies = new SupplyData();
            RfBand = new RfBandData();
            Upgrader = new OldMrkFwUpgrader(this);
        }

        #region Firmware upgrader

        /// <summary>
        /// Gets BOOT_WR replies and, while it is Running, every NULL-command message before any
        /// receiver sees it.
        /// </summary>
        internal OldMrkFwUpgrader Upgrader { get; private set; }

        #endregion

        #region Concentrator status data stored 

        public Name Name { get; private set; }
        public StatusData Status { get; private set; }
        public ConfigData Config { get; private set; }
        public ErrorData LastError { get; private set; }
        public AbiasData Abias { get; private set; }
        public SupplyData Supplies { get; private set; }
        public RfBandData RfBand { get; private set; }
        /// <summary>
        /// Run flags committed by an EOT reply to RUN_RD; all false until then.
        /// </summary>
        public bool[] Autostatus { get; private set; }

        /// <summary>
        /// Both are filled from the ID reply and stay null or default until that reply arrives.
        /// </summary>
        public string Region { get; private set; }
        public Band Band { get; private set; }

        public bool? AllRxRemoteLocked
        {
            get { return _allRxRemoteLocked; }
            private set
            {
                // The value is compared before it is assigned, so repeated identical results from
                // AreAllRxLocked raise no event.
                if (_allRxRemoteLocked != value)
                {
                    _allRxRemoteLocked = value;
                    if (AllRxLockedChanged != null)
                        AllRxLockedChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Msg decoding

        /// <summary>
        /// Evaluate msg data - Do data decoding
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;
            bool raiseEvt = true;

            var rxMsg = msg as MRKOldMsg;
            try
            {
                // Receiver fw upgrading update check
                if (rxMsg.Header.Command == MRKOldMsg.Cmd.NULL)
                {
                    // While the concentrator's own upgrader runs, it consumes every NULL-command
                    // message and no receiver sees it. Otherwise, receivers with an upgrade in
                    // progress are tried in slot order, and the first one that accepts the message
                    // ends the search.
                    if (Upgrader.Running)
                    {
                        Upgrader.RxMsg(msg);
                        handled = true;
                        raiseEvt = false;
                    }
                    else
                    {
                        for (int i = 0; i < 8; i++)
                            if (_receivers[i] != null && _receivers[i].IsFwUpgradeRunning)
                            {
                                handled = _receivers[i].HandleRxMsg(msg);
                                raiseEvt = false;
                                if (handled)
                                    break;
                            }
                    }
                }
                else
                {
                    // Until browsing has finished, RUN_RD autostatus messages are swallowed and
                    // returned as handled. This keeps them from being decoded and from being
                    // reported as unhandled errors.
                    if (rxMsg.Header.Command == MRKOldMsg.Cmd.RUN_RD)
                        if (!_browseData.Browsed)
                        {
                            handled = true;
                            return handled; // Ignore receivers status when concentrator is browsing
                        }

                    // Routing is by header address: _ad[0] (0x30) is the concentrator itself, and
                    // 0x31..0x38 map to receiver slots 0..7. Any other address falls through with
                    // handled false and no error report.
                    byte add = rxMsg.Header.Ad;
                    if (add == _ad[0])
                    {
                        raiseEvt = true;
                        // DecodeRxMsg sees the message first. Only commands it rejects are offered
                        // to the base Processor, and UNHANDLED_CMD is reported only when neither
                        // accepts the message.
                        handled = DecodeRxMsg(rxMsg, out raiseEvt);
                        if (!handled)
                            handled = base.HandleRxMsg(rxMsg);
                        if (!handled)
                            base.OnErrorResponse(rxMsg, Msg.ParseError.UNHANDLED_CMD, null); // error on concentrator itself. This message is not processed.
                        else
                            if (raiseEvt)
                            base.OnDataChanged((byte)rxMsg.Header.Command, 0xFF); // DataChanged event from concentrator
                    }
                    else if (add > _ad[0] && add <= _ad[8])
                    {
                        // Example: address 0x33 ('3') gives slot 2. A message for an empty slot is
                        // dropped with handled false.
                        byte rxad = (byte)(add - 0x31);
                        if (_receivers[rxad] != null)
                        {
                            handled = _receivers[rxad].HandleRxMsg(msg);
                            if (handled)
                                switch (rxMsg.Header.Command)
                                {
                                    // Only READ_RD and STATUS_RD trigger a recount, and only after
                                    // the receiver has decoded them, so the summary reflects the
                                    // updated Rx.Status.
                                    case MRKOldMsg.Cmd.READ_RD:
                                    case MRKOldMsg.Cmd.STATUS_RD:
                                        AreAllRxLocked();
                                        break;
                                    default:
                                        break;
                                }
                        }
                    }
                }
            }
            catch (MsgPayloadSizeException ex)
            {
                // The payload classes throw MsgPayloadSizeException on null or short payloads,
                // which is reported as WRONG_PAYLOAD_SIZE; any other exception is reported as
                // RAISED_EX. Either way the method returns the handled value that was set before
                // the throw.
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                base.OnErrorResponse(rxMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
            }
            catch (Exception ex)
            {
                Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                base.OnErrorResponse(rxMsg, Msg.ParseError.RAISED_EX, ex);
            }
            
            return handled;
        }

        /// <summary>
        /// Evaluate read event
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool DecodeRxMsg(MRKOldMsg msg, out bool raiseEvt)
        {
            bool handled = false;
            raiseEvt = true;
            // The message counts as handled unless the switch reaches default. A NACK is therefore
            // reported once here, and HandleRxMsg neither offers it to the base nor adds an
            // UNHANDLED_CMD report.
            handled = true;
            if (msg.Status == MRKOldMsg.MsgStatus.NACK)
            {
                base.OnErrorResponse(msg, Msg.ParseError.UNHANDLED_CMD, null);
                return handled;
            }

            switch (msg.Header.Command)
            {
                case MRKOldMsg.Cmd.RUN_RD: // Status concentrator
                    // An EOT answer commits the pending run flags. This assigns the array
                    // reference, so Autostatus and _autostatusPending share one array until
                    // SendCmd_WriteRun stores a new one.
                    if (msg.Status == MRKOldMsg.MsgStatus.EOT)
                    {
                        Autostatus = _autostatusPending;
                        break;
                    }
                    // Replies with any status other than ACK or EOT are accepted without decoding.
                    if (msg.Status != MRKOldMsg.MsgStatus.ACK)
                        break;

                    // Byte 0 of an ACK payload is the concentrator status byte; receiver blocks
                    // start at byte 1.
                    Status.SetFromPayload(msg.Payload, 0);
                    OnStatusUpdated();

                    // Concentrator can send Status messages to update its autostatus array and
                    //                                                          its rx's status in 1 msg

                    for (int pl = 1; pl < msg.PayloadSize;)
                    {
                        byte rxad = (byte)(msg.Payload[pl] - 49);
                        if (rxad >= 0 && rxad < 8)
                        {
                            if (_receivers[rxad] != null)
                                pl += _receivers[rxad].SetAutoRun(msg.Payload, pl + 1, base.StreamingNotify) + 1;
                            else
                                pl += 8;
                        }
                        else
                            pl += 8;
                    }

                    break;
                case MRKOldMsg.Cmd.STATUS_RD: // Status concentrator
                    Status.SetFromPayload(msg.Payload, 0);

                    // During browsing, this reply to the status read sent by Browse starts
                    // ExecBrowse. In that case the error-flag check in OnStatusUpdated is skipped.
                    if (_browseData.Browsing)
                    {
                        ExecBrowse();
                        break;
                    }
                    OnStatusUpdated();

                    break;
                case MRKOldMsg.Cmd.NAME_RD: // Name of concentrator
                    Name.SetFromPayload(msg.Payload, 0);
                    break;
                case MRKOldMsg.Cmd.ABIAS_RD: // Abias state
                    Abias.SetFromPayload(msg.Payload, 0);
                    break;

                case MRKOldMsg.Cmd.CONFIG_RD:
                    // The configuration reply repeats the status byte at offset 0, so the
                    // configuration itself starts at offset 1.
                    Status.SetFromPayload(msg.Payload, 0);
                    Config.SetFromPayload(msg.Payload, 1);

                    if (_browseData.Browsing)
                    {
                        // While browsing, the parent's channel processor list is rebuilt from
                        // scratch. Each receiver marked present gets a new Rx at its own address
                        // (slot 0 uses 0x31) and a command sender that shares the concentrator's
                        // transport but addresses that receiver.
                        Parent.ListChMemProc.Clear();

                        for (int i = 0; i < 8; i++)
                            if (Config.RxPresent[i])
                            {
                                if (_receivers[i] != null)
                                    _receivers[i] = null;

                                _receivers[i] = new Rx(_device, _ad[1 + i]); // create new receiver class
                                _receivers[i].AppMsgSender =
                                    new MRKOldCmdSender(_sender.Sender, _ad[1 + i], _endianness);

                                Parent.ListChMemProc.Add(_receivers[i]);

                                // In SwitchOpening mode receivers are created but not browsed.
                                if (_browseData.Mode != WDevice.BrowsingMode.SwitchOpening)
                                    _receivers[i].Browse(_browseData.Mode, _browseData.Password);
                            }

                        // The ID read is the last step; its reply completes the browse. The break
                        // also skips the error-flag check for this reply.
                        SendCmd_ReadID();           // ID concentrator and receivers
                        break;
                    }
                    
                    OnStatusUpdated();
                    break;
                case MRKOldMsg.Cmd.ERROR_RD:
                    LastError.SetFromPayload(msg.Payload, 0);
                    break;
                case MRKOldMsg.Cmd.ID_RD:
                    _node.ID.SetFromNetv1Payload(msg.Payload, 0);
                    // The firmware version is parsed from payload offset 11 onward.
                    _verMain = SeldeVo.Version.CreateFromPayload(false, msg.Payload, 11, WDevice.Device.MRKC, false);

                    // ToString on the byte gives its decimal value, e.g. a byte of 5 gives "5".
                    // Band, by contrast, casts byte 8 to a char before the lookup.
                    Region = msg.Payload[7].ToString();
                    Band = MRK920.GetBand((char)msg.Payload[8]);

                    // The node serial comes from the Ethernet MAC in the owning device's
                    // connection data, not from the payload.
                    _node.Serial.Value = (_device as MRK920).ConnectionData.Eth.MAC;

                    // During browsing, the ID reply is the final step and reports the browse as
                    // completed.
                    if (_browseData.Browsing)
                    {
                        OnBrowseCompleted();
                        break;
                    }
                    break;
                case MRKOldMsg.Cmd.PARAMETERS_RD:
                    Supplies.SetFromPayload(msg.Payload, 0);
                    break;

                case MRKOldMsg.Cmd.RFBAND_RD:
                    RfBand.SetFromPayload(msg.Payload, 0);
                    break;

                // These replies are accepted without decoding, so HandleRxMsg raises DataChanged
                // instead of reporting them as unhandled.
                case MRKOldMsg.Cmd.OPEN:
                case MRKOldMsg.Cmd.PSS_RD:
                case MRKOldMsg.Cmd.ABIAS_WR:
                case MRKOldMsg.Cmd.NAME_WR:
                case MRKOldMsg.Cmd.RUN_WR:
                    break;

                #region Firmware Upgrade

                case MRKOldMsg.Cmd.BOOT_WR: // Remote Upgrade
                    Upgrader.RxMsg(msg);
                    break;
                #endregion

                // Returning false lets HandleRxMsg offer the message to the base Processor.
                default:
                    handled = false;
                    break;
            }

            return handled;
        }

        void OnStatusUpdated()
        {
            // When a decoded status byte has its error bit (0x80) set, the error details are
            // requested; the ERROR_RD reply fills LastError.
            if (Status.ErrorActive) SendCmd_ReadError();
        }

        /// <summary>
        /// Manages the cross msg composition of the Receivers RemoteLocked state
        /// </summary>
        void AreAllRxLocked()
        {
            // Only non-null slots count. Example: three receivers present with two locked gives
            // null, all three locked gives true, and no receiver present gives false because
            // numLockedRx stays 0.
            int numLockedRx = 0;
            int nPresRx = 0;
            foreach (var rx in Receivers)
            {
                if (rx != null)
                {
                    nPresRx++; // number of receivers present
                    if (rx.Status.RemoteControl) numLockedRx++;              // number of rx locked
                }
            }


            if (numLockedRx == 0) AllRxRemoteLocked = false;
            else if (numLockedRx == nPresRx) AllRxRemoteLocked = true;
            else AllRxRemoteLocked = null;
        }
        #endregion

        #region Commands methods

        public void SendCmd_ReadName()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name, bool saveE2)
        {
            (_sender as MRKOldCmdSender).SendCmd_WriteName(name, saveE2);
            // The name is read back right after the write, so Name is refreshed from the device's
            // NAME_RD reply rather than from the argument.
            SendCmd_ReadName();
        }

        public void SendCmd_ReadAbias()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadAbias();
        }

        public void SendCmd_WriteAbias(bool rfAOn, bool rfBOn)
        {
            (_sender as MRKOldCmdSender).SendCmd_WriteAbias(rfAOn, rfBOn);
            // A read-back follows the write so that Abias holds what the device reports after the
            // change.
            SendCmd_ReadAbias();
        }

        public void SendCmd_ReadStatus()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadStatus();
        }

        public void SendCmd_ReadConfig()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadError()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadError();
        }

        public void SendCmd_WritePassword(string oldPsw, string newPsw)
        {
            (_sender as MRKOldCmdSender).SendCmd_WritePassword(oldPsw, newPsw);
        }

        public void SendCmd_ReadPss()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadPss();
        }

        public void SendCmd_ReadRfBand()
        {
            (_sender as MRKOldCmdSender).SendCmd_ReadRfBand();
        }
        public void SendCmd_WriteRfBand(byte config)
        {
            (_sender as MRKOldCmdSender).SendCmd_WriteRfBand(config);
            // The band is read back so RfBand reflects the device's own reply to the new setting.
            SendCmd_ReadRfBand();
        }

        /// <summary>
        /// Exactly eight flags are required, one per receiver slot. The array is stored by
        /// reference as pending, and Autostatus takes it only when a RUN_RD EOT arrives, so later
        /// changes to the caller's array show there too.
        /// </summary>
        public void SendCmd_WriteRun(bool[] run)
        {
            if (run == null) throw new InvalidParamException("Null reference of run status array.");
            if (run.Length != 8) throw new InvalidParamException("Invalid length of run status array.");

            (_sender as MRKOldCmdSender).SendCmd_WriteRun(run);

            _autostatusPending = run;
        }

        /// <summary>
        /// Sends a message to all receivers for set the 
        /// remote lock function.
        /// </summary>
        /// <param name="active"></param>
        public void SendCmd_AllRxRemoteControl(bool active)
        {
            // Empty slots are skipped. AllRxRemoteLocked is not set here; it is recomputed when
            // the receivers' READ_RD or STATUS_RD replies arrive.
            foreach (var rx in Receivers)
            {
                if (rx != null) rx.SendCmd_RemoteLock(active);
            }
        }

        #endregion

        #region Browse

        /// <summary>
        /// Browses concentrator and all its stages
        /// </summary>
        /// <param name="mode">parameters restore mode</param>
        /// <param name="psw">switch password</param>
        public override void Browse(WDevice.BrowsingMode mode, string psw)
        {
            // Browse only sets flags and sends one status read, and the rest of the sequence runs
            // from reply handling. It therefore needs a sender already set through the Sender
            // property.
            if (_sender == null) throw new Exception("Null reference for sender class.");

            _browseData.Mode = mode;
            _browseData.Password = psw;
            _browseData.Browsing = true;
            // While Browsed is false, HandleRxMsg drops RUN_RD messages.
            _browseData.Browsed = false;

            // Receivers interrogation status command for browsing mode and do we open the switch
            SendCmd_ReadStatus();
        }

        /// <summary>
        /// Runs from the STATUS_RD reply while browsing, after Status has been decoded, so
        /// IsPswRequired is current.
        /// </summary>
        protected override void ExecBrowse()
        {
            bool sendId = true;

            // Browsing start - desactivating concentrator autostatus msg
            bool[] autostatus = new bool[8];
            for (int i = 0; i < 8; i++) autostatus[i] = false;
            // Writing all-false run flags turns autostatus off for every slot. These flags also
            // become pending, so a later EOT sets Autostatus to all false.
            SendCmd_WriteRun(autostatus);

            // If switch is closed send password command
            if (Status.IsPswRequired)
                SendCmd_Open(_browseData.Password);

            // NormalOperation reads all concentrator data, including the configuration whose reply
            // creates receivers and sends the ID read. ParModifiedLoading reads only the
            // configuration. Any other mode, such as SwitchOpening, goes straight to the ID read,
            // so no receivers are created.
            switch (_browseData.Mode)
            {
                case WDevice.BrowsingMode.NormalOperation:
                    BrowseConcetrator();
                    sendId = false;
                    break;
                case WDevice.BrowsingMode.ParModifiedLoading:
                    SendCmd_ReadConfig();
                    sendId = false;
                    break;
                default: break;
            }
            if (sendId)
                SendCmd_ReadID();

            return;
        }

        /// <summary>
        /// The configuration read is the one whose reply moves the browse forward; the other three
        /// reads refresh cached data.
        /// </summary>
        void BrowseConcetrator()
        {
            SendCmd_ReadAbias();
            SendCmd_ReadConfig();
            SendCmd_ReadPss();
            SendCmd_ReadRfBand();
        }

        void ParModifiedBrowse()
        {
        }

        /// <summary>
        /// Forwards progress reports unchanged to the base implementation; being declared new, it
        /// hides the inherited member instead of overriding it.
        /// </summary>
        public new void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        
        #endregion

        #region Event management

        protected override void OnNodeOpened(object sender, EventArgs e)
        {
            base.OnNodeOpened(sender, e);
        }

        #endregion

        #region Properties

        public override Transport.Sender Sender
        {
            set
            {
                // Wraps the transport in a command sender bound to the concentrator address
                // _ad[0]. Receivers created during browsing reuse the wrapped transport through
                // _sender.Sender with their own addresses.
                _sender = new MRKOldCmdSender(value, _ad[0], _endianness);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; slots are null where no receiver is present.
        /// </summary>
        public List<Rx> Receivers { get { return _receivers; } }
        #endregion

        #region StatusData class

        /// <summary>
        /// Decodes one status byte bit by bit. The two supply flags are active low: a set bit means
        /// the supply is not OK. Example: 0x48 gives IsPswRequired true, PwrSupply1 false,
        /// PwrSupply2 true, CommRfModified false and ErrorActive false.
        /// </summary>
        public class StatusData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 1;

            public bool IsPswRequired { get; private set; }
            public bool PwrSupply1 { get; private set; } // Alim 1 OK
            public bool PwrSupply2 { get; private set; } // Alim 2 OK
            public bool CommRfModified { get; private set; } // Comm RF modfified
            public bool ErrorActive { get; private set; }

            #region ISetFromPayload implementation

            public void SetFromPayload(byte[] data, int index)
            {
                // Both checks throw MsgPayloadSizeException, which HandleRxMsg reports as
                // WRONG_PAYLOAD_SIZE; every payload class below guards its input the same way.
                if (data == null) throw new MsgPayloadSizeException("Status: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");

                byte payload = data[index];
                IsPswRequired = ((payload & 0x08) != 0);
                PwrSupply1 = ((payload & 0x40) == 0);
                PwrSupply2 = ((payload & 0x20) == 0);
                CommRfModified = ((payload & 0x10) != 0);
                ErrorActive = ((payload & 0x80) != 0);
            }

            #endregion

        }

        #endregion

        #region ConfigData class

        /// <summary>
        /// Decodes the configuration block that follows the status byte. Relative to index, it
        /// reads presence bytes for the eight receivers at offsets 0..7, two audio peripheral codes
        /// at 8..9, a two-character RF module code at 10..11 and power supply presence at 16..17.
        /// </summary>
        public class ConfigData : ISetFromPayload
        {
            public const int NUM_AUDIO = 2;
            /// <summary>
            /// 8 + 6 + 2 + 2 = 18 bytes are required from index, which covers offset 17, the
            /// highest one read.
            /// </summary>
            private const int PAYLOAD_SIZE = Concentrator.NAME_SIZE + 6 + NUM_AUDIO + NUM_AUDIO;

            public bool[] RxPresent { get; private set; }
            public Periph[] AudioPeripheral { get; private set; }
            public bool PwrSupply1Present { get; private set; }
            public bool PwrSupply2Present { get; private set; }

            public RFModul RfiType { get; private set; }


            /// <summary>
            /// Lookup tables shared by all instances and built by the first constructor call.
            /// RfiTypes maps each RF module to its limits and text; BandTypes maps band numbers
            /// 16..63 to 40 MHz windows that step by 8 MHz.
            /// </summary>
            public static Dictionary<RFModul, ConfigDescr> RfiTypes;
            public static Dictionary<int, ConfigDescr> BandTypes;

            public ConfigData()
            {
                this.RxPresent = new bool[8];
                this.AudioPeripheral = new Periph[2];

                if (RfiTypes == null)
                {
                    // Fixed-range modules get limits 0 and 0. Tunable modules get limits 4 MHz
                    // outside the range named in their text, e.g. 466..626 for the 470 - 622 MHz
                    // module.
                    RfiTypes = new Dictionary<RFModul, ConfigDescr>()
                    {
                        { RFModul.RFE, new ConfigDescr(0, 0, GetModuleRfiDescr(RFModul.RFE)) },
                        { RFModul.RFESP, new ConfigDescr(0, 0, GetModuleRfiDescr(RFModul.RFESP)) },
                        { RFModul.RFESPDC, new ConfigDescr(0, 0, GetModuleRfiDescr(RFModul.RFESPDC)) },
                        { RFModul.RFI_470_622, new ConfigDescr(466, 626, GetModuleRfiDescr(RFModul.RFI_470_622)) },
                        { RFModul.RFI_470_622SP, new ConfigDescr(466, 626, GetModuleRfiDescr(RFModul.RFI_470_622SP)) },
                        { RFModul.RFI_470_622SPDC, new ConfigDescr(466, 626, GetModuleRfiDescr(RFModul.RFI_470_622SPDC)) },
                        { RFModul.RFI_598_750, new ConfigDescr(594, 754, GetModuleRfiDescr(RFModul.RFI_598_750)) },
                        { RFModul.RFI_598_750SP, new ConfigDescr(594, 754, GetModuleRfiDescr(RFModul.RFI_598_750SP)) },
                        { RFModul.RFI_598_750SPDC, new ConfigDescr(594, 754, GetModuleRfiDescr(RFModul.RFI_598_750SPDC)) },
                        { RFModul.RFI_726_878, new ConfigDescr(722, 882, GetModuleRfiDescr(RFModul.RFI_726_878)) },
                        { RFModul.RFI_726_878SP, new ConfigDescr(722, 882, GetModuleRfiDescr(RFModul.RFI_726_878SP)) },
                        { RFModul.RFI_726_878SPDC, new ConfigDescr(722, 882, GetModuleRfiDescr(RFModul.RFI_726_878SPDC)) }
                    };
                }

                if (BandTypes == null)
                {
                    BandTypes = new Dictionary<int, ConfigDescr> { };

                    // Each band's limits lie 4 MHz outside the range shown in its text, and the
                    // text spans band+5 to band+8. Example: band 16 gives 466..506 and "21-24 (470
                    // - 502 MHz)", while band 63, the 48th and last entry, gives 842..882 and
                    // "68-71 (846 - 878 MHz)".
                    int minMhz = 466;
                    int maxMhz = 506;
                    for (int band = 16; band <= 63; ++band)
                    {
                        BandTypes.Add(band, new ConfigDescr(minMhz, maxMhz,
                                            (band + 5) + "-" + (band + 8)
                                            + " (" + (minMhz + 4) + " - " + (maxMhz - 4) + " MHz)"));
                        minMhz += 8;
                        maxMhz += 8;
                    }
                }
            }


            /// <summary>
            /// Immutable frequency range description: limits in MHz plus display text.
            /// </summary>
            public class ConfigDescr
            {
                public int MinMhz { get; private set; }
                public int MaxMhz { get; private set; }
                public string Descr { get; private set; }

                public ConfigDescr(int minMhz, int maxMhz, string descr)
                {
                    this.MinMhz = minMhz;
                    this.MaxMhz = maxMhz;
                    this.Descr = descr;
                }
            }


            public enum Periph
            {
                ASM920 = 0,
                ADM920,
                AIM920,
                AGM920,
                ARM920,
                Unknown,
                NotPresent,
                Error
            }

            public enum RFModul
            {
                RFE = 0,
                RFESPDC,
                RFESP,
                RFI_470_622,
                RFI_470_622SPDC,
                RFI_470_622SP,
                RFI_598_750,
                RFI_598_750SPDC,
                RFI_598_750SP,
                RFI_726_878,
                RFI_726_878SPDC,
                RFI_726_878SP,
                /* must be the last */
                Unknown
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("ConfigData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("ConfigData: invalid payload data length.");

                int i;
                // Each presence byte is ASCII text: '0' (0x30) means absent and any other value
                // means present.
                for (i = 0; i < RxPresent.Length; i++) RxPresent[i] = (data[index + i] != 0x30);

                for (i = 0; i < AudioPeripheral.Length; i++)
                {
                    // Both '0' and 'F' mean no peripheral, and any code not listed maps to
                    // Periph.Error.
                    switch (data[index + RxPresent.Length + i])
                    {
                        case 0x30:
                        case 0x46:
                            AudioPeripheral[i] = Periph.NotPresent;
                            break;
                        case 0x32:
                            AudioPeripheral[i] = Periph.ASM920;
                            break;
                        case 0x33:
                            AudioPeripheral[i] = Periph.ADM920;
                            break;
                        case 0x37:
                            AudioPeripheral[i] = Periph.AIM920;
                            break;
                        case 0x41:
                            AudioPeripheral[i] = Periph.AGM920;
                            break;
                        case 0x44:
                            AudioPeripheral[i] = Periph.ARM920;
                            break;
                        default:
                            AudioPeripheral[i] = Periph.Error;
                            break;
                    }
                }


                #region RF conf decode
                // The two RF bytes are read as characters and matched as a string. For example,
                // '2' followed by 'A' gives "2A", which is RFI_598_750, and an unmatched pair
                // gives Unknown.
                string cfg = "";
                cfg += (char)data[index + RxPresent.Length + AudioPeripheral.Length + 0];
                cfg += (char)data[index + RxPresent.Length + AudioPeripheral.Length + 1];

                switch (cfg)
                {
                    case "22":
                        RfiType = RFModul.RFE;
                        break;
                    case "32":
                        RfiType = RFModul.RFESPDC;
                        break;
                    case "72":
                        RfiType = RFModul.RFESP;
                        break;
                    case "27":
                        RfiType = RFModul.RFI_470_622;
                        break;
                    case "37":
                        RfiType = RFModul.RFI_470_622SPDC;
                        break;
                    case "77":
                        RfiType = RFModul.RFI_470_622SP;
                        break;
                    case "2A":
                        RfiType = RFModul.RFI_598_750;
                        break;
                    case "3A":
                        RfiType = RFModul.RFI_598_750SPDC;
                        break;
                    case "7A":
                        RfiType = RFModul.RFI_598_750SP;
                        break;
                    case "2D":
                        RfiType = RFModul.RFI_726_878;
                        break;
                    case "3D":
                        RfiType = RFModul.RFI_726_878SPDC;
                        break;
                    case "7D":
                        RfiType = RFModul.RFI_726_878SP;
                        break;
                    default:
                        RfiType = RFModul.Unknown;
                        break;
                }
                #endregion

                // Offsets 16 and 17 are computed as twice the receiver count from index; again '0'
                // means absent.
                PwrSupply1Present = data[index + RxPresent.Length * 2] != 0x30;
                PwrSupply2Present = data[index + RxPresent.Length * 2 + 1] != 0x30;
            }

            /// <summary>
            /// Returns "Unknown" for RFModul.Unknown and for any value the switch does not list.
            /// </summary>
            public static string GetModuleRfiDescr(RFModul Modul)
            {
                string descr = "Unknown";

                switch (Modul)
                {
                    case RFModul.RFE:
                        descr = "Fixed range";
                        break;
                    case RFModul.RFESPDC:
                        descr = "Fixed range splitter DC";
                        break;
                    case RFModul.RFESP:
                        descr = "Fixed range splitter";
                        break;
                    case RFModul.RFI_470_622:
                        descr = "21-39 (470 - 622 MHz)";
                        break;
                    case RFModul.RFI_470_622SPDC:
                        descr = "21-39 (470 - 622 MHz) splitter DC";
                        break;
                    case RFModul.RFI_470_622SP:
                        descr = "21-39 (470 - 622 MHz) splitter";
                        break;
                    case RFModul.RFI_598_750:
                        descr = "37-55 (598 - 750 MHz)";
                        break;
                    case RFModul.RFI_598_750SPDC:
                        descr = "37-55 (598 - 750 MHz) splitter DC";
                        break;
                    case RFModul.RFI_598_750SP:
                        descr = "37-55 (598 - 750 MHz) splitter";
                        break;
                    case RFModul.RFI_726_878:
                        descr = "53-71 (726 - 878 MHz)";
                        break;
                    case RFModul.RFI_726_878SPDC:
                        descr = "53-71 (726 - 878 MHz) splitter DC";
                        break;
                    case RFModul.RFI_726_878SP:
                        descr = "53-71 (726 - 878 MHz) splitter";
                        break;
                }

                return descr;
            }
        }

        #endregion

        #region SupplyData class

        /// <summary>
        /// Parses six supply voltages, three per supply, from a 37-byte (6 * 6 + 1) text payload
        /// whose fields are separated by ';'.
        /// </summary>
        public class SupplyData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 6 * 6 + 1;

            public double PS1_5V { get; private set; }
            public double PS1_12V { get; private set; }
            public double PS1_m12V { get; private set; }
            public double PS2_5V { get; private set; }
            public double PS2_12V { get; private set; }
            public double PS2_m12V { get; private set; }

            #region ISetFromPayload implementation

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("SupplyData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("SupplyData: invalid payload data length.");

                string dataStr = Encoding.Default.GetString(data, index, PAYLOAD_SIZE);

                var nfi = NumberFormatInfo.CurrentInfo;
                string[] meas = dataStr.Replace(".", nfi.NumberDecimalSeparator).Split(';');
                if (meas.Length == 6)
                {
                    PS1_5V = Convert.ToDouble(meas[0]);
                    PS1_12V = Convert.ToDouble(meas[1]);
                    PS1_m12V = Convert.ToDouble(meas[2]);
                    PS2_5V = Convert.ToDouble(meas[3]);
                    PS2_12V = Convert.ToDouble(meas[4]);
                    PS2_m12V = Convert.ToDouble(meas[5]);
                }
            }

            #endregion
        }

        #endregion

        #region RfBandData class

        /// <summary>
        /// Reads the band as two ASCII digits, e.g. bytes '2','1' give "21" and Band 21. Text that
        /// is not a number in byte range makes Convert.ToByte throw.
        /// </summary>
        public class RfBandData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 2;

            public byte Band { get; private set; }

            #region ISetFromPayload implementation

            /// <summary>
            /// Extract payload from msg and set properties
            /// </summary>
            /// <param name="data">payload data</param>
            /// <param name="index">start index of the payload into the array</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("RfBandData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("RfBandData: invalid payload data length.");

                var payload = Encoding.Default.GetString(data, index, PAYLOAD_SIZE);

                Band = Convert.ToByte(payload);

            }
            #endregion
        }
        #endregion

        #region AbiasData class

        /// <summary>
        /// Eight bytes of antenna bias state: four for antenna A, then four for antenna B starting
        /// at index + 4.
        /// </summary>
        public class AbiasData : ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 4 + 4;
            /// <summary>
            /// Each of the four flags is true unless its byte is ASCII '0'. Ant does no length
            /// check of its own and relies on AbiasData having checked that eight bytes exist.
            /// </summary>
            public class Ant : ISetFromPayload
            {
                public bool SwitchOn { get; private set; }
                public bool CommandOn { get; private set; }
                public bool VoltActive { get; private set; }
                public bool CurrentOver50 { get; private set; }

                public void SetFromPayload(byte[] data, int index)
                {
                    SwitchOn = (data[index + 0] != 0x30);
                    CommandOn = (data[index + 1] != 0x30);
                    VoltActive = (data[index + 2] != 0x30);
                    CurrentOver50 = (data[index + 3] != 0x30);
                }
            }

            public Ant AntennaA { get; private set; }
            public Ant AntennaB { get; private set; }

            public AbiasData()
            {
                this.AntennaA = new Ant();
                this.AntennaB = new Ant();
            }

            #region ISetFromPayload implementation

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new MsgPayloadSizeException("AbiasData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("AbiasData: invalid payload data length.");

                AntennaA.SetFromPayload(data, index + 0);
                AntennaB.SetFromPayload(data, index + 4);
            }

            #endregion
        }
        #endregion
    }

    #endregion
}
