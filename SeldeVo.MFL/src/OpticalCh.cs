/*
 * Models one optical channel of an MFL device over the NETv2 protocol. The SendCmd_ methods queue
 * read and write requests through the channel's command sender, and HandleRxMsg decodes the
 * replies into the channel's properties. Replies whose source byte is not this channel's address
 * are left for other handlers. Many decoded values are pushed straight into the owning device's
 * Ember+ tree, keyed by the channel index plus one. Browse issues the batch of reads that fills
 * the state, and some replies trigger follow-up reads: events or errors after a status, gain and
 * filter after a mode change. The nested classes parse the fixed-size binary payloads.
 */
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using System;
using Norberio.EmberPlusServer;
using static Norberio.Physical.CommMgr;

namespace SeldeVo.MFL
{
    public class OpticalCh : Channel
    {
        protected MFL _device;

        /// <summary>
        /// Selects RX/TX-specific behaviour: booster support checks and, for TX, the extra filter
        /// read after a mode change, which casts this object to OptChTx.
        /// </summary>
        public ChType Type;
        protected IEmberPlusDevice _emberPlusDevice;
        /// <summary>
        /// Set to the same byte passed to the base constructor, whose Address is what HandleRxMsg
        /// matches reply sources against.
        /// </summary>
        internal byte Address { get; private set; }
        internal int OriginalIndex { get; set; }
        /// <summary>
        /// Every Ember+ update in this class uses OpticalChIndex + 1 as the parameter's owner, so a
        /// channel at index 0 reports under identifier 1.
        /// </summary>
        internal int OpticalChIndex { get; set; }




        //info
        public ID ID { get; private set; }
        public Serial Serial { get; private set; }
        public int Temperature { get; internal set; }

        //status
        public OptChStatus Status { get; protected set; }
        public Name Name { get; protected set; }
        public Mode Mode { get; private set; }
        public Filter Filter { get; protected set; }
        public ValueDataSingle Gain { get; private set; }
        public bool IsFailsafeActive { get; private set; }
        public GainMode GainMode { get; private set; }
        public GainRange GainRanges { get; private set; }
        public bool IsBoostActive { get; protected set; }
        public Errors Errors { get; private set; }
        public Events Events { get; private set; }
        public DeviceWorkTime WorkTime { get; private set; }
        public LaserCalData Laser { get; protected set; }
        public Wavelength MainWavelength { get; private set; }

        /// <summary>
        /// Passes big-endian byte order to the base class, and every payload parser built here
        /// takes that same _endianness. The device itself is kept as the Ember+ target, so
        /// parameter updates from this channel land in the device's tree.
        /// </summary>
        public OpticalCh(MFL device, byte ad, NetV2CmdSender sender) : base(ad, WDevice.Endianness.BIG)
        {
            _device = device;
            _sender = sender;
            Address = ad;

            ID = new ID();
            Serial = new Serial();
            Name = new Name(12);

            Gain = new ValueDataSingle(_endianness, ValueData.Type.DATA, "dB", 10.0f, 0.5f);
            GainRanges = new GainRange(_endianness);
            Errors = new Errors();
            Events = new Events();
            WorkTime = new DeviceWorkTime(_endianness);
            MainWavelength = new Wavelength(_endianness);

            _emberPlusDevice = _device;
        }

        /// <summary>
        /// Returns true when the message was consumed by this channel or its base class. Despite
        /// its name, the error flag holds that result: it turns true once the source matches, and
        /// false again for a command or subcommand this class does not decode.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool error = false;
            NETv2Msg m = msg as NETv2Msg;

            // A reply from another address is not for this channel, so false lets the caller offer
            // it elsewhere.
            if (m.Header.Source != base.Address)
                return false;
            else error = true;

            // Only OK replies are decoded; any other response code is reported through
            // OnErrorResponse and the flag stays true.
            if (m.ResponseCode == NetMsg.RespCode.OK)
            {
                switch (m.Command)
                {
                    case NETv2Msg.Cmd.ID:
                        ID.SetFromNetv2Payload(m.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.SERIAL:
                        Serial.SetFromPayload(m.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.STATUS:
                        // raiseEvt is false here because the OnDataChanged call after the switch
                        // already reports this STATUS reply, so a second notification is avoided.
                        SetStatus(m.Payload, 0, false);
                        break;

                    case NETv2Msg.Cmd.ERRORS:
                        Errors.SetFromPayload(m.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.EVENTS:
                        Events.SetFromPayload(m.Payload, 0);
                        // A PAR_MODIFIED event asks for a partial re-read of the channel; a
                        // GAIN_RANGE_MODIFIED event (booster) changes the usable gain range, so
                        // that range is read again.
                        if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                            Browse(false);
                        if (Events.Codes.Contains(Events.Code.GAIN_RANGE_MODIFIED))
                            SendCmd_LinkReadGainRange();
                        break;

                    case NETv2Msg.Cmd.NAME:
                        Name.SetFromPayload(m.Payload, 0);
                        // The name is stored first, then its value is mirrored to the Ember+
                        // parameter "ch_name".
                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "ch_name", this.Name.Value);
                        break;

                    case NETv2Msg.Cmd.LINK:
                        switch (m.SubCommand)
                        {
                            case NETv2Msg.SubCmd.LINK_ACTIVATE:
                                // Link replies carry one leading byte before the value, so
                                // fixed-size ones must be exactly 2 bytes and read their value
                                // from Payload[1]; variable parsers below start at offset 1.
                                if (m.PayloadSize == 2)
                                    Status.On = m.Payload[1] != 0;
                                else throw new MsgPayloadSizeException("Link activate: invalid payload data length.");
                                break;

                            case NETv2Msg.SubCmd.LINK_MODE:
                                if (m.PayloadSize == 2)
                                {
                                    // Mode values 0 to 5 are accepted; a byte of 6 or more throws,
                                    // as does a payload of the wrong size, before Mode or Ember+
                                    // is touched.
                                    if (m.Payload[1] < 6)
                                    {
                                        Mode = (Mode)m.Payload[1];
                                        // While a browse is running these reads are skipped,
                                        // because Browse already queues gain mode and gain right
                                        // after the mode read. Outside a browse, a mode change
                                        // re-reads them, plus the filter for TX channels.
                                        if (!_device.MainProcessor.BrowseData.Browsing)
                                        {
                                            SendCmd_LinkReadGainMode();
                                            SendCmd_LinkReadGain();
                                            if (Type == ChType.TX)
                                                ((OptChTx)this).SendCmd_LinkReadFilter();
                                        }
                                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "mode", this.Mode.ToString());
                                    }
                                    else throw new MsgPayloadSizeException("Link mode: invalid value.");
                                }
                                else throw new MsgPayloadSizeException("Link mode: invalid payload data length.");
                                break;

                            // ValueDataSingle decodes the gain starting at offset 1; the stored
                            // value is then sent to Ember+ as a double.
                            case NETv2Msg.SubCmd.LINK_GAIN:
                                Gain.SetFromPayload(m.Payload, 1);
                                _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "gain_level", (double)Gain.Value);
                                break;

                            case NETv2Msg.SubCmd.LINK_FAILSAFE:
                                if (m.PayloadSize == 2)
                                {
                                    IsFailsafeActive = m.Payload[1] != 0;
                                    _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "fail_safe", this.IsFailsafeActive);
                                }
                                else throw new MsgPayloadSizeException("Link failsafe: invalid payload data length.");
                                break;

                            case NETv2Msg.SubCmd.LINK_GAIN_MODE:
                                if (m.PayloadSize == 2)
                                {
                                    GainMode = (GainMode)m.Payload[1];
                                    _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "gain_mode", this.GainMode.ToString());

                                }
                                else throw new MsgPayloadSizeException("Link gain mode: invalid payload data length.");
                                break;

                            case NETv2Msg.SubCmd.LINK_GAIN_RANGE:
                                GainRanges.SetFromPayload(m.Payload, 1);
                                break;

                            case NETv2Msg.SubCmd.LINK_LASER_CAL_DATA:
                                Laser.SetFromPayload(m.Payload, 1);
                                break;

                            case NETv2Msg.SubCmd.LINK_BOOST:
                                if (m.PayloadSize == 2)
                                {
                                    IsBoostActive = m.Payload[1] != 0;
                                    // The booster parameter gets a text description from the main
                                    // processor rather than the raw flag, which requires
                                    // MainProcessor to be an FSProc.
                                    _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "booster", ((FSProc)this._device.MainProcessor).GetBoosterDescription(this.IsBoostActive));
                                }
                                else throw new MsgPayloadSizeException("Link booster: invalid payload data length.");
                                break;

                            case NETv2Msg.SubCmd.LINK_MAIN_WL:
                                MainWavelength.SetFromPayload(m.Payload, 1);
                                break;

                            // An unknown link subcommand clears the flag so the base class gets a
                            // chance to handle the message.
                            default:
                                error = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.WORK_TIME:
                        WorkTime.SetFromPayload(m.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.SAVE_PARAM:
                        break;

                    // Commands outside this list also fall through to the base class; SAVE_PARAM
                    // above counts as handled even though it changes nothing.
                    default:
                        error = false;
                        break;
                }

                // Only messages this class did not decode reach base.HandleRxMsg; its answer
                // becomes the return value.
                if (!error)
                    error = base.HandleRxMsg(m);

                // Listeners are notified with the command and subcommand bytes whenever the
                // message was consumed, whether by this class or the base.
                if (error)
                    OnDataChanged((byte)m.Command, (byte)m.SubCommand);
            }
            else OnErrorResponse(m, Msg.ParseError.NONE, null);

            return error;
        }

        /// <summary>
        /// Reacts to a newly decoded status. When raiseEvt is true, listeners get a STATUS change
        /// with subcommand 0xFF, meaning no specific subcommand. It then queues at most one
        /// follow-up read and pushes on/off, RF level and booster voltage and current to Ember+.
        /// </summary>
        internal virtual void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            if (raiseEvt)
                OnDataChanged((byte)NETv2Msg.Cmd.STATUS, 0xFF);

            // Pending events take priority: if both flags are set, only events are read this time,
            // and errors wait for a later status that still reports them.
            if (Status.EventsPending)
                    SendCmd_ReadEvents();
                else if (Status.ErrorsPending)
                    SendCmd_ReadErrors();

            // RF level is cast to long for Ember+, so a level of 12.34 is published as 12.
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "status", this.Status.On);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "rf_level", (long)this.Status.RFLevel);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "booster_v", ((FSProc)this._device.MainProcessor).GetBoosterVoltage(this));
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "booster_i", ((FSProc)this._device.MainProcessor).GetBoosterCurrent(this));
        }

        /// <summary>
        /// Guard for write commands: throws unless the last known status says the channel is on.
        /// SendCmd_LinkWriteOn and SendCmd_WriteName do not call it, so the channel can still be
        /// switched on and renamed while off.
        /// </summary>
        protected void CheckSendWrCmd()
        {
            if (!Status.On)
                throw new Exception("Parameter modifiable only when channel is ON.");
        }

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            ((AppMsgSender)_sender).SendCmd_ReadSerial(TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus(TxPriorityLevel.High);
        }

        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents();
        }

        public void SendCmd_ReadWorkTime()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadWorkTime();
        }

        public void SendCmd_SaveParam()
        {
            ((NetV2CmdSender)_sender).SendCmd_SaveParam();
        }

        public void SendCmd_LinkReadOn()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadOn();
        }

        public void SendCmd_LinkWriteOn(bool on)
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteOn(on);
        }

        public void SendCmd_LinkReadMode()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadMode();
        }

        public void SendCmd_LinkWriteMode(Mode mode)
        {
            // The mode enum is sent as its byte value, the same byte HandleRxMsg reads back in a
            // LINK_MODE reply.
            CheckSendWrCmd();
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteMode((byte)mode);
        }

        public void SendCmd_LinkReadGain()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadGain();
        }

        /// <summary>
        /// Clamps the requested gain to the device-reported real range, rounds it to one decimal,
        /// scales it by Gain.Resolution and truncates to short. For example, with RealMin 0 and
        /// RealMax 20, a request of 25 becomes 20.0, and 12.34 becomes 12.3; with a Resolution of
        /// 10 that is sent as 123.
        /// </summary>
        public void SendCmd_LinkWriteGain(double gaindB)
        {
            CheckSendWrCmd();

            // RealMin and RealMax come from the last GAIN_RANGE reply, so a gain-range read must
            // have completed for the clamp to use real limits.
            if (gaindB < GainRanges.RealMin)
                gaindB = GainRanges.RealMin;

            if (gaindB > GainRanges.RealMax)
                gaindB = GainRanges.RealMax;

            // Math.Round uses banker's rounding at exact midpoints, so 12.25 becomes 12.2 rather
            // than 12.3.
            gaindB = Math.Round(gaindB, 1);
            short gainraw = (short)(gaindB * Gain.Resolution);

            ((NetV2CmdSender)_sender).SendCmd_LinkWriteGain(gainraw);
        }

        public void SendCmd_LinkReadFailsafe()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadFailsafe();
        }

        public void SendCmd_LinkWriteFailsafe(bool on)
        {
            CheckSendWrCmd();
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteFailsafe(on);
        }

        public void SendCmd_LinkReadGainMode()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadGainMode();
        }

        public void SendCmd_LinkWriteGainMode(GainMode mode)
        {
            // The gain mode enum is sent as an int, while HandleRxMsg decodes it from a single
            // payload byte.
            CheckSendWrCmd();
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteGainMode((int)mode);
        }

        public void SendCmd_LinkReadGainRange()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadGainRange();
        }

        public void SendCmd_LinkReadLaserCalData()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadLaserCalData();
        }

        /// <summary>
        /// Only asks for the booster state where one can exist: TX always, RX only when the main
        /// board config reports BoosterOnRx. Any other channel type sends nothing.
        /// </summary>
        public void SendCmd_LinkReadBooster()
        {
            bool supported = false;

            switch (Type)
            {
                case ChType.RX:
                    supported = ((FSProc)_device.MainProcessor).DeviceConfig.Boards.BoosterOnRx;
                    break;

                case ChType.TX:
                    supported = true;
                    break;
            }

            if (supported)
                ((NetV2CmdSender)_sender).SendCmd_LinkReadBooster();
        }

        public void SendCmd_LinkWriteBooster(bool on)
        {
            // The board check comes before the on/off check, so an RX channel on an unsupported
            // board throws InvalidParamException even while off.
            if (Type == ChType.RX && !((FSProc)_device.MainProcessor).DeviceConfig.Boards.BoosterOnRx)
                throw new InvalidParamException("Booster on RX module not supported by current main board.");

            CheckSendWrCmd();
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteBooster(on);
        }

        public void SendCmd_LinkReadMainWavelength()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadMainWavelength();
        }

        /// <summary>
        /// Queues the reads that refresh the channel. A full browse also fetches identity, name,
        /// errors and laser calibration. A partial one, used when a PAR_MODIFIED event arrives,
        /// refreshes only the changeable link settings, status and work time.
        /// </summary>
        internal virtual void Browse(bool full)
        {
            if (full)
            {
                SendCmd_ReadID();
                SendCmd_ReadSerial();
                SendCmd_ReadName();
                SendCmd_ReadErrors();
                SendCmd_LinkReadLaserCalData();
            }
            // Mode is read before gain mode and gain, so the replies arrive in that order, and the
            // LINK_MODE handler can skip its own follow-up reads while a browse is running.
            SendCmd_ReadStatus();
            SendCmd_LinkReadOn();
            SendCmd_LinkReadMode();
            SendCmd_LinkReadGainMode();
            SendCmd_LinkReadGain();
            SendCmd_LinkReadGainRange();
            SendCmd_LinkReadBooster();
            SendCmd_LinkReadMainWavelength();
            SendCmd_ReadWorkTime();
        }

        /// <summary>
        /// Default alias is "-"; derived channel types may override it.
        /// </summary>
        public virtual string AliasName
        {
            get
            {
                return "-";
            }
        }

        /// <summary>
        /// Decodes the 4-byte status block: a flags byte, an LED byte, then a signed 16-bit RF
        /// level in hundredths.
        /// </summary>
        public class OptChStatus : DeviceData, ISetFromPayload
        {
            protected const int PAYLOAD_SIZE = 4;

            public bool On { get; internal set; }
            public bool AlarmFailsafe { get; private set; }
            public bool EventsPending { get; private set; }
            public bool ErrorsPending { get; private set; }
            public bool LedOn { get; private set; }
            public bool LedAlarm { get; private set; }
            public bool LedFailsafe { get; private set; }
            public bool LedBooster { get; private set; }
            public double RFLevel { get; private set; }
            public OptChStatus(WDevice.Endianness endianness) : base(endianness) { }

            public virtual void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Status: null payload data.");

                // At least 4 bytes must remain after index; any extra bytes are ignored.
                if ((data.Length - index) < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");

                // Bit 0 is on, bit 1 failsafe alarm, bit 2 errors pending, bit 3 events pending;
                // e.g. 0x09 means on with events pending.
                byte b = data[index];
                On = (b & 1) != 0;
                AlarmFailsafe = (b & 2) != 0;
                ErrorsPending = (b & 4) != 0;
                EventsPending = (b & 8) != 0;

                byte l = data[index + 1];
                LedOn = (l & 1) == 1;
                LedAlarm = (l & 2) == 2;
                LedFailsafe = (l & 4) == 4;
                LedBooster = (l & 8) == 8;

                // The swap is done in place in the payload array, so the caller's buffer holds
                // host byte order afterwards.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 2, 2);
                }
                // Example: big-endian bytes 0x04 0xD2 give 1234, so RFLevel is 12.34; 0xFF 0x38
                // gives -200, so -2.00.
                RFLevel = BitConverter.ToInt16(data, index + 2) / 100.0;
            }
        }

        /// <summary>
        /// Holds the nominal and the real gain limits; the real pair is what SendCmd_LinkWriteGain
        /// clamps to.
        /// </summary>
        public class GainRange : DeviceData, ISetFromPayload
        {
            const int PAYLOAD_SIZE = 8;

            public double NominalMin { get; private set; }
            public double NominalMax { get; private set; }
            public double RealMin { get; private set; }
            public double RealMax { get; private set; }

            public GainRange(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("GainRange: null payload data.");

                // Unlike the status parser, this one needs exactly 8 bytes after index, so a
                // longer payload is rejected as well as a shorter one.
                if ((data.Length - index) != PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("GainRange: invalid payload data length.");

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 0, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }

                // Each limit is a signed 16-bit value in tenths of a dB: 200 gives 20.0, and -30
                // gives -3.0.
                NominalMin = BitConverter.ToInt16(data, index + 0) / 10.0;
                NominalMax = BitConverter.ToInt16(data, index + 2) / 10.0;
                RealMin = BitConverter.ToInt16(data, index + 4) / 10.0;
                RealMax = BitConverter.ToInt16(data, index + 6) / 10.0;
            }
        }

        /// <summary>
        /// Four bytes: an unsigned 16-bit wavelength kept as the raw integer, then a signed 16-bit
        /// gain in tenths.
        /// </summary>
        public class LaserCalData : DeviceData, ISetFromPayload
        {
            protected const int PAYLOAD_SIZE = 4;

            public int WaveLength { get; set; }
            public double Gain { get; private set; }

            public LaserCalData(WDevice.Endianness endianness) : base(endianness) { }

            public virtual void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("LaserCalData: null payload data.");

                if ((data.Length - index) < PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("LaserCalData: invalid payload data length.");

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 0, 2);
                    Array.Reverse(data, index + 2, 2);
                }

                // The wavelength is read unsigned, so raw values up to 65535 stay positive, while
                // the gain can be negative: -15 becomes -1.5.
                WaveLength = BitConverter.ToUInt16(data, index + 0);
                Gain = BitConverter.ToInt16(data, index + 2) / 10.0;
            }
        }

        public class Wavelength : DeviceData, ISetFromPayload
        {
            const int PAYLOAD_SIZE = 2;

            public ushort Value { get; private set; }

            public Wavelength(WDevice.Endianness endianness) : base(endianness) { }

            /// <summary>
            /// Reads one unsigned 16-bit value at index with no null or length check. A buffer
            /// shorter than index + 2 makes Array.Reverse or BitConverter throw their own argument
            /// exceptions instead of MsgPayloadSizeException.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index, 2);

                Value = BitConverter.ToUInt16(data, index);
            }
        }
    }
}
