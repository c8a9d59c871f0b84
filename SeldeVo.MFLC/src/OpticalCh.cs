/*
 * Models one optical channel of the device. It decodes replies addressed to its own bus address
 * into typed properties, and queues read and write commands through a NetV2CmdSender. Each reply
 * reaches HandleRxMsg, which matches the command and link subcommand, fills the matching payload
 * parser or property, and raises a data-changed notification; anything it does not match goes to
 * the base Channel. Some replies start more traffic: pending events or errors in a status trigger
 * reads of them, and parameter-change events trigger a partial Browse. Link parameter writes first
 * require the last known status to show the channel on.
 */
using System;
using System.Linq;

using Norberio.Protocol;

using static Norberio.Physical.CommMgr;

namespace SeldeVo.MFLC
{
    using Common = Norberio.Common;

    /// <summary>
    /// Direction of the channel; Invalid follows TX, so its value is 2.
    /// </summary>
    public enum ChType : int
    {
        RX = 0,
        TX = 1,
        Invalid
    }

    public class OpticalCh : Channel
    {
        protected MFLC _device;
        /// <summary>
        /// Hides the base sender with a typed view. Reads cast the stored base sender to
        /// NetV2CmdSender and writes store into the base field, so both names refer to one object.
        /// </summary>
        protected new NetV2CmdSender _sender { get => (NetV2CmdSender)base._sender; set => base._sender = value; }
        public ChType Type;

        public ID ID { get; private set; }
        public Serial Serial { get; private set; }

        // deg C
        public int Temperature { get; internal set; }

        /// <summary>
        /// Parses the three-byte status block: one flag byte followed by a signed 16-bit RF level.
        /// </summary>
        public class OptChStatus : DeviceData, ISetFromPayload
        {
            protected const int PAYLOAD_SIZE = 3;

            public bool On { get; internal set; }
            public bool AlarmFailsafe { get; private set; }

            public bool EventsPending { get; private set; }
            public bool ErrorsPending { get; private set; }

            public bool GainOutOfNominalRange { get; private set; }
            public bool GainOutOfRealRange { get; private set; }

            // dBm
            public double RFLevel { get; private set; }


            public OptChStatus(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// Bits 0 to 5 of the first byte map to On, AlarmFailsafe, ErrorsPending, EventsPending
            /// and the two gain range flags; bits 6 and 7 are ignored. Longer buffers are accepted
            /// because only the three bytes from index are read.
            /// </summary>
            public virtual void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new Common.Exceptions.MsgPayloadSizeException("Status: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new Common.Exceptions.MsgPayloadSizeException("Status: invalid payload data length.");


                byte sts = data[index];
                On = ((sts & (1 << 0)) != 0);
                AlarmFailsafe = ((sts & (1 << 1)) != 0);
                ErrorsPending = ((sts & (1 << 2)) != 0);
                EventsPending = ((sts & (1 << 3)) != 0);

                GainOutOfNominalRange = ((sts & (1 << 4)) != 0);
                GainOutOfRealRange = ((sts & (1 << 5)) != 0);


                // When the check calls for it, the two RF level bytes are reversed in place in the
                // caller's array, so this call changes the buffer.
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index + 1, 2);

                // Example: a raw value of -1250 gives -12.5 dBm; the signed type lets levels below
                // 0 dBm come through.
                RFLevel = BitConverter.ToInt16(data, index + 1) / 100.0;  // value in hundredths of a dBm
            }
        }
        public OptChStatus Status { get; protected set; }


        public Name Name { get; protected set; }


        public Mode Mode { get; private set; }


        public Filter Filter { get; protected set; }


        public ValueDataSingle Gain { get; private set; }


        public bool IsFailsafeActive { get; private set; }


        public GainMode GainMode { get; private set; }


        /// <summary>
        /// Holds the nominal and real gain limits reported by the device, each a signed 16-bit
        /// count of tenths of a dB.
        /// </summary>
        public class GainRange : DeviceData, ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 8;

            public double NominalMin { get; private set; }
            public double NominalMax { get; private set; }
            public double RealMin { get; private set; }
            public double RealMax { get; private set; }

            public GainRange(WDevice.Endianness endianness)
                : base(endianness)
            { }

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new Common.Exceptions.MsgPayloadSizeException("GainRange: null payload data.");
                // Unlike the other parsers here, the payload must end exactly eight bytes after
                // index, so extra trailing bytes are rejected as well.
                if (data.Length - index != PAYLOAD_SIZE)
                    throw new Common.Exceptions.MsgPayloadSizeException("GainRange: invalid payload data length.");


                // Each of the four 16-bit fields is reversed on its own, so the fields keep their
                // order in the buffer.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }

                // Example: raw values -100 and 300 give NominalMin -10.0 dB and NominalMax 30.0
                // dB.
                NominalMin = BitConverter.ToInt16(data, index) / 10.0;
                NominalMax = BitConverter.ToInt16(data, index + 2) / 10.0;

                RealMin = BitConverter.ToInt16(data, index + 4) / 10.0;
                RealMax = BitConverter.ToInt16(data, index + 6) / 10.0;
            }
        }
        public GainRange GainRanges { get; private set; }


        public bool IsBoostActive { get; protected set; }


        public Errors Errors { get; private set; }


        public Events Events { get; private set; }


        public DeviceWorkTime WorkTime { get; private set; }


        // SubCmd = LinkLaserCalData
        public class LaserCalData : DeviceData, ISetFromPayload
        {
            protected const int PAYLOAD_SIZE = 4;

            // nm
            public int WaveLength { get; set; }

            // dB
            public double Gain { get; private set; }


            public LaserCalData(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// Reads an unsigned 16-bit wavelength in nm, then a signed 16-bit gain in tenths of a
            /// dB; for example, 1310 and 35 give 1310 nm and 3.5 dB.
            /// </summary>
            public virtual void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new Common.Exceptions.MsgPayloadSizeException("LaserCalData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE)
                    throw new Common.Exceptions.MsgPayloadSizeException("LaserCalData: invalid payload data length.");


                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                }

                WaveLength = BitConverter.ToUInt16(data, index);
                Gain = BitConverter.ToInt16(data, index + 2) / 10.0;
            }
        }
        public LaserCalData Laser { get; protected set; }


        /// <summary>
        /// Wraps a single unsigned 16-bit wavelength in nm.
        /// </summary>
        public class Wavelength : DeviceData, ISetFromPayload
        {
            // nm
            public ushort Value { get; private set; }

            private const int PAYLOAD_SIZE = 2;

            public Wavelength(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// Reads the two bytes at index, after reversing them in place when the endianness
            /// check calls for it.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index, 2);

                Value = BitConverter.ToUInt16(data, index);
            }
        }
        public Wavelength MainWavelength { get; private set; }


        /// <summary>
        /// Passes little-endian to the base, and each parser created here is given that same
        /// _endianness.
        /// </summary>
        public OpticalCh(MFLC device, byte ad, NetV2CmdSender sender)
            : base(ad, WDevice.Endianness.Little)
        {
            _device = device;
            _sender = sender;

            ID = new ID();
            Serial = new Serial();

            // Name is sized to 12, and SendCmd_WriteName passes this size to the sender.
            Name = new Name(12);

            // Gain is a signed 16-bit register. SendCmd_LinkWriteGain checks the requested value
            // against this object and scales it by its Resolution before sending.
            Gain = new ValueDataSingle(_endianness, ValueData.Type.INT16, "dB", 10, 0.5f);     // 0.5 dB per step

            // Note: read-only
            GainRanges = new GainRange(_endianness);

            Errors = new Errors();
            Events = new Events();

            WorkTime = new DeviceWorkTime(_endianness);

            MainWavelength = new Wavelength(_endianness);
        }

        /// <summary>
        /// Returns false only for messages from another source, or for OK replies whose command
        /// neither this switch nor the base handles. A non-OK reply from this channel is reported
        /// through OnErrorResponse and still counts as handled.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool handled = false;

            NETv2Msg nMsg = msg as NETv2Msg;
            // Messages are filtered by source address, so a channel acts only on replies from its
            // own address.
            if (nMsg.Header.Source == Address)
            {
                handled = true;

                if (nMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    switch (nMsg.Command)
                    {
                        case NETv2Msg.Cmd.ID:
                            ID.SetFromNetv2Payload(nMsg.Payload, 0);
                            break;
                        case NETv2Msg.Cmd.SERIAL:
                            Serial.SetFromPayload(nMsg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.STATUS:
                            // Passes raiseEvt false because the common notification after the
                            // switch already fires for this command; passing true would notify
                            // twice.
                            SetStatus(nMsg.Payload, 0, false);
                            break;
                        case NETv2Msg.Cmd.ERRORS:
                            Errors.SetFromPayload(nMsg.Payload, 0);
                            break;
                        case NETv2Msg.Cmd.EVENTS:
                            Events.SetFromPayload(nMsg.Payload, 0);
                            // A PAR_MODIFIED event triggers a partial Browse; Browse(false) does not
                            // read ID, serial or name again.
                            if (Events.Codes.Contains(Events.Code.PAR_MODIFIED))
                            {
                                // upon programming done, perform Browse because maybe the device was locked during programming
                                // if so, we need to refresh Optical Ch info
                                Browse(false);
                            }
                            // Checked separately from PAR_MODIFIED, so one events reply can queue
                            // both a partial Browse and a gain range read.
                            if (Events.Codes.Contains(Events.Code.GAIN_RANGE_MODIFIED))
                            {
                                SendCmd_LinkReadGainRange();
                            }
                            break;

                        case NETv2Msg.Cmd.NAME:
                            Name.SetFromPayload(nMsg.Payload, 0);
                            break;

                        case NETv2Msg.Cmd.LINK:
                            // Link replies carry a leading byte before the value. Single-byte
                            // values are read from Payload[1] and parsers start at offset 1, and
                            // the flag and mode replies must be exactly two bytes long.
                            switch (nMsg.SubCommand)
                            {
                                case NETv2Msg.SubCmd.LINK_ACTIVATE:
                                    if (nMsg.PayloadSize == 2)
                                        Status.On = (nMsg.Payload[1] != 0);
                                    else
                                        throw new Common.Exceptions.MsgPayloadSizeException("Link activate: invalid payload data length.");
                                    break;
                                case NETv2Msg.SubCmd.LINK_MODE:
                                    if (nMsg.PayloadSize == 2)
                                    {
                                        // Values at or above Mode.NUM are rejected, so only ANT
                                        // (0) and IFB (1) are stored.
                                        if (nMsg.Payload[1] < (byte)Mode.NUM)
                                            Mode = (Mode)nMsg.Payload[1];
                                        else
                                            throw new Common.Exceptions.MsgPayloadSizeException("Link mode: invalid value.");
                                    }
                                    else
                                        throw new Common.Exceptions.MsgPayloadSizeException("Link mode: invalid payload data length.");
                                    break;
                                case NETv2Msg.SubCmd.LINK_GAIN:
                                    Gain.SetFromPayload(nMsg.Payload, 1);
                                    break;
                                case NETv2Msg.SubCmd.LINK_FAILSAFE:
                                    if (nMsg.PayloadSize == 2)
                                        IsFailsafeActive = (nMsg.Payload[1] != 0);
                                    else
                                        throw new Common.Exceptions.MsgPayloadSizeException("Link failsafe: invalid payload data length.");
                                    break;
                                case NETv2Msg.SubCmd.LINK_GAIN_MODE:
                                    if (nMsg.PayloadSize == 2)
                                        GainMode = (GainMode)nMsg.Payload[1];
                                    else
                                        throw new Common.Exceptions.MsgPayloadSizeException("Link gain mode: invalid payload data length.");
                                    break;
                                case NETv2Msg.SubCmd.LINK_GAIN_RANGE:
                                    GainRanges.SetFromPayload(nMsg.Payload, 1);
                                    break;
                                case NETv2Msg.SubCmd.LINK_LASER_CAL_DATA:
                                    Laser.SetFromPayload(nMsg.Payload, 1);
                                    break;
                                case NETv2Msg.SubCmd.LINK_BOOST:
                                    if (nMsg.PayloadSize == 2)
                                        IsBoostActive = (nMsg.Payload[1] != 0);
                                    else
                                        throw new Common.Exceptions.MsgPayloadSizeException("Link booster: invalid payload data length.");
                                    break;
                                case NETv2Msg.SubCmd.LINK_MAIN_WL:
                                    MainWavelength.SetFromPayload(nMsg.Payload, 1);
                                    break;
                                // Unknown subcommands are passed to the base class by resetting
                                // handled.
                                default:
                                    /* not handled here */
                                    handled = false;
                                    break;
                            }
                            break;

                        case NETv2Msg.Cmd.WORK_TIME:
                            WorkTime.SetFromPayload(nMsg.Payload, 0);
                            break;
                        // A save acknowledgement carries no data but still counts as handled, so
                        // it raises a data-changed notification.
                        case NETv2Msg.Cmd.SAVE_PARAM:
                            /* Expect nothing */
                            break;

                        default:
                            /* not handled here */
                            handled = false;
                            break;
                    }

                    // Base handling runs only after the local switch declines the message.
                    if (!handled)
                        handled = base.HandleRxMsg(nMsg);

                    // The notification carries the command and subcommand bytes, so listeners can
                    // tell which property changed.
                    if (handled)
                        OnDataChanged((byte)nMsg.Command, (byte)nMsg.SubCommand);
                }
                else
                    OnErrorResponse(nMsg, Msg.ParseError.NONE, null);
            }

            return (handled);
        }


        /// <summary>
        /// Optionally raises a status notification with subcommand 0xFF, then acts on the pending
        /// flags in Status. Events take precedence: errors are read only when no events are
        /// pending, so pending errors wait for a later status.
        /// </summary>
        internal virtual void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            /* notify interface */
            if (raiseEvt)
                OnDataChanged((byte)NETv2Msg.Cmd.STATUS, (byte)0xFF);

            if (Status.EventsPending)
                SendCmd_ReadEvents();
            else if (Status.ErrorsPending)
                SendCmd_ReadErrors();
        }

        /// <summary>
        /// Guards the mode, gain, failsafe, gain mode and booster writes. It uses the last received
        /// On flag, from a status or link activate reply, without querying the device, so a stale
        /// value decides.
        /// </summary>
        protected void CheckSendWrCmd()
        {
            if (!Status.On)
                throw new Exception("Parameter modifiable only when channel is ON.");
        }

        #region === SEND CMD =======================================================================

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            // Serial and status reads pass explicit priorities, Medium and High; the other
            // commands here pass none.
            _sender.SendCmd_ReadSerial(TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadStatus()
        {
            _sender.SendCmd_ReadStatus(TxPriorityLevel.High);
        }

        public void SendCmd_ReadName()
        {
            _sender.SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name)
        {
            _sender.SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadErrors()
        {
            _sender.SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            _sender.SendCmd_ReadEvents();
        }

        public void SendCmd_ReadWorkTime()
        {
            _sender.SendCmd_ReadWorkTime();
        }

        public void SendCmd_SaveParam()
        {
            _sender.SendCmd_SaveParam();
        }

        public void SendCmd_LinkReadOn()
        {
            _sender.SendCmd_LinkReadOn();
        }

        public void SendCmd_LinkWriteOn(bool on)
        {
            _sender.SendCmd_LinkWriteOn(on);
        }

        public void SendCmd_LinkReadMode()
        {
            _sender.SendCmd_LinkReadMode();
        }

        public void SendCmd_LinkWriteMode(Mode mode)
        {
            CheckSendWrCmd();
            _sender.SendCmd_LinkWriteMode((byte)mode);
        }

        public void SendCmd_LinkReadGain()
        {
            _sender.SendCmd_LinkReadGain();
        }

        /// <summary>
        /// Checks the requested gain against Gain's range, rounds it to one decimal, and sends
        /// gaindB times Gain.Resolution as a 16-bit register. With a resolution of 10, 12.34 dB
        /// rounds to 12.3 and is sent as 123.
        /// </summary>
        public void SendCmd_LinkWriteGain(double gaindB)
        {
            CheckSendWrCmd();

            Gain.CheckRange((float)gaindB);

            gaindB = Math.Round(gaindB, 1);

            // The cast to Int16 drops any fraction left after scaling.
            Int16 reg = (Int16)(gaindB * Gain.Resolution);
            _sender.SendCmd_LinkWriteGain(reg);
        }

        public void SendCmd_LinkReadFailsafe()
        {
            _sender.SendCmd_LinkReadFailsafe();
        }

        public void SendCmd_LinkWriteFailsafe(bool on)
        {
            CheckSendWrCmd();
            _sender.SendCmd_LinkWriteFailsafe(on);
        }

        public void SendCmd_LinkReadGainMode()
        {
            _sender.SendCmd_LinkReadGainMode();
        }

        public void SendCmd_LinkWriteGainMode(GainMode mode)
        {
            CheckSendWrCmd();
            // The enum is sent as its integer value, from Manual 0 to High 3.
            _sender.SendCmd_LinkWriteGainMode((int)mode);
        }

        public void SendCmd_LinkReadGainRange()
        {
            _sender.SendCmd_LinkReadGainRange();
        }

        public void SendCmd_LinkReadLaserCalData()
        {
            _sender.SendCmd_LinkReadLaserCalData();
        }

        public void SendCmd_LinkReadBooster()
        {
            _sender.SendCmd_LinkReadBooster();
        }

        public void SendCmd_LinkWriteBooster(bool on)
        {
            CheckSendWrCmd();
            _sender.SendCmd_LinkWriteBooster(on);
        }

        public void SendCmd_LinkReadMainWavelength()
        {
            _sender.SendCmd_LinkReadMainWavelength();
        }

        #endregion

        /// <summary>
        /// Queues reads that refresh the channel. A full browse also requests ID, serial, name,
        /// errors and laser calibration data; the partial browse triggered by PAR_MODIFIED leaves
        /// these as they are.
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

            // Status is queued before the link reads, and its reply can add reads of events or
            // errors through SetStatus.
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
        /// The default display alias is a dash; subclasses can override it.
        /// </summary>
        public virtual string AliasName { get { return ("-"); } }
    }
}
