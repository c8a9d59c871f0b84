using System;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using static Norberio.Physical.CommMgr;

namespace SeldeVo.MPA221
{
    /// <summary>
    /// Class incapsulating a RF transmit set for MPA221.
    /// </summary>
    public class RfTx : Channel
    {
        MPA221 _device;

        /// <summary>
        /// Name of transmit set.
        /// </summary>
        public Name Name { get; protected set; }

        /// <summary>
        /// Status of transmit set.
        /// </summary>
        public TxStatus Status { get; private set; }

        /// <summary>
        /// RF measurement data of transmit set.
        /// </summary>
        public RfMeas RfMeasData { get; private set; }

        /// <summary>
        /// Tuned frequency of transmit set.
        /// </summary>
        public TunedFreq TunedFreq { get; private set; }

        /// <summary>
        /// RF power of transmit set.
        /// </summary>
        public RfPower RfTxPwr { get; private set; }

        /// <summary>
        /// Previous RF power of transmit set.
        /// </summary>
        public int PreviousRfPower { get; private set; }

        /// <summary>
        /// Last TX on/off state seen. It starts as off, so the first status with TX on triggers a
        /// power read.
        /// </summary>
        private bool _txWasOn = false;

        /// <summary>
        /// Gets a value indicting if a rf measurement data for external antenna attenuation 
        /// will follow a RfMeasData.
        /// </summary>
        public bool IsExtAntMeasEnabled { get; private set; }

        public bool PwrOnStartup { get; private set; }

        /// <summary>
        /// Errors of transmit set.
        /// </summary>
        public Errors Errors { get; private set; }

        /// <summary>
        /// Events of transmit set.
        /// </summary>
        public Events Events { get; private set; }

        /// <summary>
        /// Initializes a new instance of the RfTx class.
        /// </summary>
        /// <param name="device">Reference to MPA221.</param>
        /// <param name="ad">NET address associated to this channel.</param>
        public RfTx(MPA221 device, byte ad)
            : base(ad, WDevice.Endianness.Big)
        {
            _device = device;
            Status = new TxStatus(_endianness);
            RfMeasData = new RfMeas(_endianness);
            Errors = new Errors();
            Events = new Events();
            // Names are fixed at 12 bytes. The same size is passed along when writing a name.
            Name = new Name(12);
            TunedFreq = new TunedFreq(_endianness);
            RfTxPwr = new RfPower(_endianness);
        }

        /// <summary>
        /// Handles a received message.
        /// </summary>
        /// <param name="msg">Received message.</param>
        /// <returns>True if message is addressed to this channel, otherwise false.</returns>
        public override bool HandleRxMsg(Msg msg)
        {
            NETv2Msg netMsg = msg as NETv2Msg;

            bool msgHandled = false;

            // Replies are matched to a channel by source address. A message from another address
            // is left for other handlers and reports false. A non-NETv2Msg makes netMsg null and
            // throws here.
            if (netMsg.Header.Source != Address)
                return msgHandled;

            msgHandled = true;

            // Any non-OK response counts as consumed by this channel, so the base class never sees
            // it and no data-changed event is raised.
            if (netMsg.ResponseCode != NetMsg.RespCode.OK)
            {
                OnErrorResponse(netMsg, Msg.ParseError.NONE, null);
                return msgHandled;
            }

            switch (netMsg.Command)
            {
                case NETv2Msg.Cmd.STATUS:
                    SetStatus(netMsg.Payload, 0, false);
                    break;
                case NETv2Msg.Cmd.NAME:
                    Name.SetFromPayload(netMsg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.TUNEFREQUENCY:
                    TunedFreq.SetFromPayload(netMsg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.READ_PWR:
                    RfMeasData.SetFromPayload(netMsg.Payload, 0);
                    break;
                case NETv2Msg.Cmd.RF_PWR:
                    RfTxPwr.SetFromPayload(netMsg.Payload, 0);
					// Only a nonzero level is remembered, so PreviousRfPower keeps the last real
					// power after the output is switched to zero or off.
					if (RfTxPwr.Value > 0)
						PreviousRfPower = RfTxPwr.Value;
                    break;
                case NETv2Msg.Cmd.EXT_ATT_MEAS:
                    // These single-byte flags throw on any other length. The exception leaves this
                    // method without raising a data-changed notification.
                    if (netMsg.PayloadSize != 1)
                    {
                        throw new MsgPayloadSizeException("External Antenna Att.: invalid payload data length.");
                    }
                    IsExtAntMeasEnabled = (netMsg.Payload[0] != 0x0);
                    break;
                case NETv2Msg.Cmd.PWR_ON_STARTUP: // Power on startup
                    if (netMsg.PayloadSize != 1)
                    {
                        throw new MsgPayloadSizeException("PwrOnStartup: invalid payload data length.");
                    }
                    PwrOnStartup = (netMsg.Payload[0] != 0x0);
                    break;
               // The save acknowledgement has no data, but the message still counts as handled and
               // raises a data-changed notification.
               case NETv2Msg.Cmd.SAVE_PARAM:
                    break;
                default:
                    msgHandled = false;
                    break;
            }

            // Commands not listed above fall back to the shared Channel handling before any
            // notification is raised.
            if (!msgHandled)
            {
                msgHandled = base.HandleRxMsg(netMsg);
            }

            if (msgHandled)
            {
                // The notification fires once for every handled message, whether this class or the
                // base class consumed it.
                OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);
            }

            return msgHandled;
        }

        internal void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);
            // A read of the RF power is requested only when the TX on/off state flips, not on
            // every status poll.
            if (Status.TxOn != _txWasOn)
            {
                _txWasOn = Status.TxOn;
                SendCmd_ReadRfPwr(); //retrieve RfTxPwr value and may short disabled event.
            }

            // Status that arrives as a Device_Status reply passes false here, because HandleRxMsg
            // raises its own notification afterwards.
            if (raiseEvt)
                OnDataChanged((byte)NETv2Msg.Cmd.STATUS, 0xff);

            // Events take precedence over errors. While events remain pending, errors are not
            // requested, and they are fetched on a later status once events are cleared.
            if (Status.EventsPending)
            {
                SendCmd_ReadEvents();
            }
            else if (Status.ErrorsPending)
            {
                SendCmd_ReadErrors();
            }
        }

        internal void SetErrors(byte[] data, int index)
        {
            Errors.SetFromPayload(data, index);
            OnDataChanged((byte)NETv2Msg.Cmd.ERRORS, 0xff);
        }

        internal void SetEvents(byte[] data, int index)
        {
            Events.SetFromPayload(data, index);
            OnDataChanged((byte)NETv2Msg.Cmd.EVENTS, 0xff);

            // A power-on event triggers a full re-read of the channel, because settings may have
            // changed while the unit was off.
            if (Events.Codes.Contains(Events.Code.PWR_ON))
            {
                Browse();
            }
            // A frequency change can change the permitted power, so both the frequency and the RF
            // level are read again.
            if (Events.Codes.Contains(Events.Code.FREQ_MODIFIED))
            {
                SendCmd_ReadTuneFreq();
                SendCmd_ReadRfPwr();
            }
        }

        #region Send commands functions

        /// <summary>
        /// Send NET command ReadErrors.
        /// </summary>
        public void SendCmd_ReadErrors()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadErrors(Address);
        }

        /// <summary>
        /// Send NET command ReadEvents.
        /// </summary>
        public void SendCmd_ReadEvents()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadEvents(Address);
        }

        /// <summary>
        /// Send NET command ReadStatus.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus(TxPriorityLevel.High);
        }

        /// <summary>
        /// Send NET command ReadName.
        /// </summary>
        public void SendCmd_ReadName()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadName();
        }

        /// <summary>
        /// Send NET command WriteName.
        /// </summary>
        public void SendCmd_WriteName(string name)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteName(name, Name.Size);
        }

        /// <summary>
        /// Send NET command ReadTunedFreq.
        /// </summary>
        public void SendCmd_ReadTuneFreq()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadTuneFreq();
        }

        /// <summary>
        /// Send NET command ReadRfPwrLevel.
        /// </summary>
        public void SendCmd_ReadRfPwr()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRfPwr();
        }

        /// <summary>
        /// Send NET command WriteRfPwrLevel.
        /// </summary>
        public void SendCmd_WriteRfPwr(int pwr)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteRfPwr(pwr);
        }

        /// <summary>
        /// Send NET command read measured RF power level.
        /// </summary>
        public void SendCmd_ReadRfPwrMeasured()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadRfPwrMeasured();
        }

        /// <summary>
        /// Send NET command to read external antenna attenuation measurement enabling.
        /// </summary>
        public void SendCmd_ReadExtAntAttMeasEnable()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadExtAntAttMeasEnable();
        }

        /// <summary>
        /// Send NET command to write external antenna attenuation measurement enabling.
        /// </summary>
        public void SendCmd_WriteExtAntAttMeasEnable(bool enable)
        {
            ((NetV2CmdSender)_sender).SendCmd_WriteExtAntAttMeasEnable(enable);
        }

        /// <summary>
        /// Send NET command to save parameters settings (RF level, Frequency, Name).
        /// </summary>
        public void SendCmd_SaveParam()
        {
            ((NetV2CmdSender)_sender).SendCmd_SaveParam();
        }

        /// <summary>
        /// Send NET command to read power on startup.
        /// </summary>
        public void SendCmd_ReadPwrOnStartup()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadPwrOnStartup();
        }

        /// <summary>
        /// Send NET command to write power on startup.
        /// </summary>
        public void SendCmd_WritePwrOnStartup(bool on)
        {
            ((NetV2CmdSender)_sender).SendCmd_WritePwrOnStartup((byte)(on ? 0x01 : 0x00));
        }

        #endregion Send commands functions

        internal void Browse()
        {
            // These reads go out in sequence, and each reply updates its own field through
            // HandleRxMsg.
            SendCmd_ReadStatus();
            SendCmd_ReadName();
            SendCmd_ReadTuneFreq();
            SendCmd_ReadRfPwr();
            SendCmd_ReadRfPwrMeasured();
            SendCmd_ReadExtAntAttMeasEnable();
            SendCmd_ReadPwrOnStartup();
        }

        /// <summary>
        /// Gets the maximum RF power settable according the currently used frequency.
        /// </summary>
        public int MaxSettablePower
        {
            get
            {
                // The limit depends on the last tuned frequency received, so it is stale until a
                // TunedFreq reply has arrived.
                return ((FSProc)_device.MainProcessor).GetMaxPowerOnFreq(TunedFreq.FreqHz);
            }
        }

        #region Nested types

        /// <summary>
        /// Class containing status data of this transmit set.
        /// </summary>
        public class TxStatus : DeviceData, ISetFromPayload
        {
            /// <summary>
            /// Layout is 1 flag byte, 1 slave-measurement byte, four 16-bit words, then a TunedFreq
            /// starting at offset 10.
            /// </summary>
            internal const int PAYLOAD_SIZE = 13;

            /// <summary>
            /// The max significative inverse of VSWR.
            /// </summary>
            const double MAX_SWR = 100;

            /// <summary>
            /// Values that represent the out protection status of the MPA221 outputs.
            /// </summary>
            public enum OutProtState
            {
                /// <summary>
                /// No protection is active on output.
                /// </summary>
                None,
                /// <summary>
                /// Output is protected by antenna mismatch.
                /// </summary>
                AntennaMismatch,
                /// <summary>
                /// Output is protected by power reduction.
                /// </summary>
                PwrReduced,
            }

            /// <summary>
            /// Enumeration of valid frequency status.
            /// </summary>
            public enum ValidFreqState
            {
                /// <summary>
                /// Unknown.
                /// </summary>
                Unknown = 0x00,
                /// <summary>
                /// Out of the range (001Eh|7.8 100 kHz to 1FFF|1166 MHz).
                /// </summary>
                OutOfRange = 0x01,
                /// <summary>
                /// Not allowed. For example Jamming failure.
                /// </summary>
                NotAllowed = 0x02,
                /// <summary>
                /// Valid frequency.
                /// </summary>
                OK = 0x03,
            }

            /// <summary>
            /// Enumeration of salve frequency measurement status.
            /// </summary>
            public enum SalveFreqMeasState
            {
                /// <summary>
                /// No generator device and no input signal.
                /// </summary>
                NO_SIG,
                /// <summary>
                /// No generator device but an input signal.
                /// </summary>
                ERROR_RD,
                /// <summary>
                /// No generator device and input signal is too low.
                /// </summary>
                LOW_SIG,
                /// <summary>
                /// No generator device and input signal is too high.
                /// </summary>
                HIGH_SIG,
                /// <summary>
                /// Not a stable frequency.
                /// </summary>
                NOT_STABLE_FREQ,
                /// <summary>
                /// Valid measured frequency.
                /// </summary>
                VALID_FREQ,
            }

            /// <summary>
            /// Gets a value indicating if device has pending events.
            /// </summary>
            public bool EventsPending { get; private set; }

            /// <summary>
            /// Gets a value indicating if device has pending errors.
            /// </summary>
            public bool ErrorsPending { get; private set; }

            /// <summary>
            /// Gets a value indicating tx power status.
            /// </summary>
            public bool TxOn { get; private set; }

            /// <summary>
            /// Gets a value indicating RF power status.
            /// </summary>
            public bool RfOn { get; private set; }

            /// <summary>
            /// Gets a value indicating the state of the out protection.
            /// </summary>
            public OutProtState OutProtection { get; private set; }

            /// <summary>
            /// Gets a value indicating if the currently tuned frequency is valid or not.
            /// </summary>
            public ValidFreqState ValidFreq { get; private set; }

            /// <summary>
            /// Gets a value indicating if the salve frequency is under measurement or not.
            /// </summary>
            public SalveFreqMeasState SalveFreqMeas { get; private set; }

            /// <summary>
            /// Gets the RF power - transmitted.
            /// </summary>
            public int TxPower { get; private set; }

            /// <summary>
            /// Gets the RF power - reflected.
            /// </summary>
            public int RflPower { get; private set; }

            /// <summary>
            /// Gets the RF power - measurements machine.
            /// </summary>
            public int AntennaPower { get; private set; }

            /// <summary>
            /// Gets the SWR - Standing Wave Ratio of the antenna.
            /// </summary>
            public double SWR { get; private set; }

            /// <summary>
            /// Gets the frequency measurament.
            /// Applicable only when device is acting as slave.
            /// </summary>
            public TunedFreq FreqMeas;

            /// <summary>
            /// Initializes a new instance of the TxStatus class.
            /// </summary>
            public TxStatus(WDevice.Endianness endianness)
                : base(endianness) 
            {
                FreqMeas = new TunedFreq(endianness);
            }

            /// <summary>
            /// Copies data from the specified array to object.
            /// </summary>
            /// <param name="data">A reference to the byte array containing data.</param>
            /// <param name="index">Index of byte array where data begins.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("Status: null payload data.");
                }
                // The payload may be longer than 13 bytes, because this check only requires at
                // least PAYLOAD_SIZE bytes from index onward.
                if (data.Length - index < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");
                }

                // byte data[i+0]
                byte v = data[index];

                EventsPending = ((v & 0x01) != 0x00);
                ErrorsPending = ((v & 0x02) != 0x00);
                TxOn = ((v & 0x04) != 0x00);
                RfOn = ((v & 0x08) != 0x00);
                // Bits 4-5 hold the protection state. A raw value of 3 has no named OutProtState
                // member and is stored as is.
                OutProtection = (OutProtState)((v & 0x30) >> 4);
                // Bits 6-7 hold the frequency validity. All four values map to a named
                // ValidFreqState member.
                ValidFreq = (ValidFreqState)((v & 0xC0) >> 6);

                // byte data[i+1]
                v = data[index + 1];

                // Only the low three bits are used. Values 6 and 7 fall outside SalveFreqMeasState
                // and are stored unnamed.
                SalveFreqMeas = (SalveFreqMeasState)(v & 0x07);

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    // Fields are big-endian on the wire, so on a little-endian host each 2-byte
                    // word is swapped in place before BitConverter reads it. This mutates the
                    // caller's payload array, so parsing the same buffer twice would swap it back
                    // and read garbage.
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                    Array.Reverse(data, index + 8, 2);
                }
                TxPower = BitConverter.ToUInt16(data, index + 2);
                RflPower = BitConverter.ToUInt16(data, index + 4);
                AntennaPower = BitConverter.ToUInt16(data, index + 6);
                // The raw word is the SWR times MAX_SWR, so a raw value of 150 gives an SWR of
                // 1.5.
                SWR = BitConverter.ToUInt16(data, index + 8) / (MAX_SWR);
                // The measured slave frequency starts at offset 10. The length check above
                // guarantees only 3 bytes from there, so TunedFreq must not need more than that.
                FreqMeas.SetFromPayload(data, index + 10);
            }
        }

        /// <summary>
        /// Class containing RF measurement data of this transmit set.
        /// </summary>
        public class RfMeas : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 8;

            /// <summary>
            /// Gets a value indicating transmitted RF power.
            /// </summary>
            public int Transmitted { get; private set; }

            /// <summary>
            /// Gets a value indicating reflected RF power.
            /// </summary>
            public int Reflected { get; private set; }

            /// <summary>
            /// Gets a value indicating power obtained by Poce3 machine.
            /// </summary>
            public int Antenna { get; private set; }

            /// <summary>
            /// Gets a value idicating the estimated external antenna attenuation.
            /// </summary>
            public double AntennaAttenuation { get; private set; }

            /// <summary>
            /// Initializes a new instance of the RfMeas class.
            /// </summary>
            /// <param name="endianness">Byte order of the payload data.</param>
            public RfMeas(WDevice.Endianness endianness)
                : base(endianness)
            {
            }

            /// <summary>
            /// Copies data from the specified array to object.
            /// </summary>
            /// <param name="data">A reference to the byte array containing data.</param>
            /// <param name="index">Index of byte array where data begins.</param>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("RfMeas: null payload data.");
                }
                // Unlike TxStatus, the whole array must be exactly 8 bytes. Any index other than 0
                // would therefore read past the end, so callers pass 0.
                if (data.Length != PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("RfMeas: invalid payload data length.");
                }

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    // The array is swapped in place, as in TxStatus, so the caller's buffer is
                    // altered.
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }

                Transmitted = BitConverter.ToUInt16(data, index);
                Reflected = BitConverter.ToUInt16(data, index + 2);
                // The third word is the attenuation and the fourth is the antenna power. This is
                // not the order in which the properties are declared.
                AntennaAttenuation = BitConverter.ToUInt16(data, index + 4);
                Antenna = BitConverter.ToUInt16(data, index + 6);
                // The attenuation arrives in half units, so a raw value of 7 becomes 3.5.
                AntennaAttenuation /= 2;
            }
        }
        #endregion Nested types
    }
}
