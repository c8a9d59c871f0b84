/*
 * Models an MFLC device's receive and transmit optical channels, decoding their binary status and
 * laser calibration blocks from NETv2 payloads. Each channel builds endianness-aware status and
 * calibration parsers, and SetStatus passes raw payloads to them before the base channel. The TX
 * channel's Browse queues LINK reads whose replies return through HandleRxMsg. That method updates
 * the filter, attenuation and band-pass module state and raises a data-changed notification. A
 * validated band-pass info reply in turn queues one fixed-filter read per filter, and the TX write
 * commands check this cached state before sending.
 */
using System;

using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MFLC
{
    /// <summary>
    /// Receiving optical channel. Its status block is 6 bytes, or 10 on firmware with the extended
    /// RX status (booster voltage and current).
    /// </summary>
    public class OptChRx : OpticalCh
    {
        /// <summary>
        /// Builds the RX-specific status and calibration parsers so that the inherited Status and
        /// Laser fields decode RX layouts; the filter starts at INT_1 here rather than being read
        /// from the device.
        /// </summary>
        public OptChRx(MFLC device, byte ad, NetV2CmdSender sender)
            : base(device, ad, sender)
        {
            Type = ChType.RX;
            Status = new RxStatus(_endianness);
            Laser = new RxLaserCalData(_endianness);
            Filter = Filter.INT_1;
        }

        /// <summary>
        /// Status is decoded before base.SetStatus runs on the same buffer, and by then its
        /// multi-byte fields may already have been reversed in place by Array.Reverse.
        /// </summary>
        internal override void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);
            base.SetStatus(data, index, raiseEvt);
        }

        public override string AliasName { get { return ("RX"); } }

        public class RxStatus : OptChStatus
        {
            /// <summary>
            /// Minimum block length: 3 common bytes, the flag byte at offset 3 and the power word
            /// at offsets 4 and 5.
            /// </summary>
            internal const int PAYLOAD_SIZE_RX = 6;
            /// <summary>
            /// The extended block adds the booster voltage at offsets 6 and 7 and the current at
            /// offsets 8 and 9.
            /// </summary>
            internal const int PAYLOAD_SIZE_EXT = 10;

            public bool BoosterAlarm { get; private set; }
            public bool OpticalPwrLostAlarm { get; private set; }
            public bool OpticalPwrLowAlarm { get; private set; }
            public bool OpticalPwrHighAlarm { get; private set; }

            // dBm
            public double OpticalRxPower { get; private set; }

            // V, mA
            public double BoostVoltage { get; private set; }
            public double BoostCurrent { get; private set; }

            public RxStatus(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// After the 3 common bytes: alarm flags, then the signed optical power in hundredths.
            /// The booster voltage (hundredths of a V) and current (mA) follow only in the 10-byte
            /// block; a 6-byte block leaves them as they were.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                // Both checks measure from index, so a long buffer with too little room after
                // index is still rejected.
                if (data == null)
                    throw new MsgPayloadSizeException("RxStatus: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE_RX)
                    throw new MsgPayloadSizeException("RxStatus: invalid payload data length.");

                base.SetFromPayload(data, index);

                // Bits 0 to 3 of this byte map to the four alarms; any higher bits are ignored.
                byte state = data[index + PAYLOAD_SIZE];
                BoosterAlarm = (state & 0x01) != 0;
                OpticalPwrLostAlarm = (state & 0x02) != 0;
                OpticalPwrLowAlarm = (state & 0x04) != 0;
                OpticalPwrHighAlarm = (state & 0x08) != 0;

                // Byte swapping happens in place in the caller's array before BitConverter reads
                // it in host order.
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index + 4, 2);
                // Signed, so a raw value of -1250 gives -12.50 dBm.
                OpticalRxPower = BitConverter.ToInt16(data, index + 4) / 100.0;

                // Any buffer with at least 10 bytes after index is read as extended, whatever the
                // message carried beyond the status block.
                if (data.Length - index >= PAYLOAD_SIZE_EXT)
                {
                    if (WDevice.NeedArrayReverse(_endianness))
                    {
                        Array.Reverse(data, index + 6, 2);
                        Array.Reverse(data, index + 8, 2);
                    }
                    // A raw value of 1200 gives 12.00 V; the current is taken as whole mA with no
                    // scaling.
                    BoostVoltage = BitConverter.ToInt16(data, index + 6) / 100.0;
                    BoostCurrent = BitConverter.ToInt16(data, index + 8);
                }
            }
        }

        public class RxLaserCalData : LaserCalData
        {
            /// <summary>
            /// Decoding starts at offset 4, so the minimum and maximum power words occupy offsets 4
            /// to 7.
            /// </summary>
            internal const int PAYLOAD_SIZE_RX = 8;

            // Unsigned hundredths, e.g. raw 2000 gives 20.00
            public double RxOpticalPwrMin { get; private set; }
            public double RxOpticalPwrMax { get; private set; }

            public RxLaserCalData(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// The length is checked here before base.SetFromPayload is called, so a short buffer
            /// throws MsgPayloadSizeException from this class.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("RxLaserCalData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE_RX)
                    throw new MsgPayloadSizeException("RxLaserCalData: invalid payload data length.");

                base.SetFromPayload(data, index);

                // Both words are swapped in place in the caller's buffer when the device byte
                // order differs from the host's.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }
                RxOpticalPwrMin = BitConverter.ToUInt16(data, index + 4) / 100.0;
                RxOpticalPwrMax = BitConverter.ToUInt16(data, index + 6) / 100.0;
            }
        }
    }

    /// <summary>
    /// Transmitting optical channel, with the filter selection and, when fitted, a band-pass
    /// filter module whose info, frequency and fixed filters come through this channel's LINK
    /// replies.
    /// </summary>
    public class OptChTx : OpticalCh
    {
        /// <summary>
        /// When true, Browse dereferences BandPassFilter, so it must be assigned before a browse
        /// runs.
        /// </summary>
        public bool IsBPFilterPresent { get; internal set; }

        public BandPassFilter BandPassFilter { get; internal set; }

        public ValueDataSingle ExtFilterAtt { get; private set; }

        public OptChTx(MFLC device, byte ad, NetV2CmdSender sender)
            : base(device, ad, sender)
        {
            Type = ChType.TX;
            Status = new TxStatus(_endianness);
            Laser = new TxLaserCalData(_endianness);
            // Tenths of a dB on the wire, 0.5 dB steps from 0 to 5 dB
            ExtFilterAtt = new ValueDataSingle(_endianness, ValueData.Type.ATT, "dB", 10, 0.5f, 0, 5);
        }

        /// <summary>
        /// Takes only OK LINK replies whose source is this channel's address; anything else, or an
        /// unknown subcommand, falls through to base.HandleRxMsg.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            NETv2Msg nMsg = msg as NETv2Msg;
            bool handled = false;

            if (nMsg != null && nMsg.Header.Source == Address && nMsg.ResponseCode == NetMsg.RespCode.OK && nMsg.Command == NETv2Msg.Cmd.LINK)
            {
                handled = true;
                switch (nMsg.SubCommand)
                {
                    case NETv2Msg.SubCmd.LINK_FILTER:
                        // The reply must be exactly 2 bytes, with the filter code in byte 1; any
                        // other size throws, and the exception leaves this method.
                        if (nMsg.PayloadSize == 2)
                            Filter = (Filter)nMsg.Payload[1];
                        else
                            throw new MsgPayloadSizeException("Link filter: invalid payload data length.");
                        break;
                    // These subcommands all decode from payload offset 1.
                    case NETv2Msg.SubCmd.LINK_EXT_FIL_ATT:
                        ExtFilterAtt.SetFromPayload(nMsg.Payload, 1);
                        break;
                    case NETv2Msg.SubCmd.LINK_BP_FREQ:
                        // Without a band-pass module these replies are dropped, but they still
                        // count as handled and still raise the data-changed notification.
                        BandPassFilter?.Param.SetFromPayload(nMsg.Payload, 1);
                        break;
                    case NETv2Msg.SubCmd.LINK__EXT_FIL_TUN_BW:
                        BandPassFilter?.Param.SetBandwidthFromPayload(nMsg.Payload, 1);
                        break;
                    case NETv2Msg.SubCmd.LINK_BP_INFO:
                        if (BandPassFilter != null)
                        {
                            BandPassFilter.Info.SetFromPayload(nMsg.Payload, 1);
                            // The fixed-filter count comes from the info block, so each later
                            // LINK__EXT_FIL_FIX_INFO reply is decoded against that count.
                            BandPassFilter.FixedFilters.Num = BandPassFilter.Info.FixedFiltersNum;
                            // The fixed filters of a validated module are read one by one.
                            if (BandPassFilter.Info.Validated)
                            {
                                // One read is sent per fixed filter, indexed from 0, so a count of
                                // 3 queues reads for filters 0, 1 and 2.
                                for (int i = 0; i < BandPassFilter.FixedFilters.Num; i++)
                                    _sender.SendCmd_LinkReadFixedFilterInfo(i);
                            }
                        }
                        break;
                    case NETv2Msg.SubCmd.LINK__EXT_FIL_FIX_INFO:
                        BandPassFilter?.FixedFilters.SetFromPayload(nMsg.Payload, 1);
                        break;
                    default:
                        handled = false;
                        break;
                }

                // Only handled replies notify, passing the command and subcommand bytes so
                // listeners can tell which value changed.
                if (handled)
                    OnDataChanged((byte)nMsg.Command, (byte)nMsg.SubCommand);
            }

            return handled || base.HandleRxMsg(msg);
        }

        internal override void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);
            base.SetStatus(data, index, raiseEvt);
        }

        /// <summary>
        /// Runs the base browse first, then queues the TX LINK reads; their replies arrive later
        /// through HandleRxMsg.
        /// </summary>
        internal override void Browse(bool full)
        {
            base.Browse(full);

            if (IsBPFilterPresent)
            {
                // Identity, serial number and application version are read only on a full browse;
                // the info, frequency and bandwidth are read on every browse.
                if (full)
                {
                    BandPassFilter.SendCmd_ReadID();
                    BandPassFilter.SendCmd_ReadSerial();
                    BandPassFilter.SendCmd_ReadAppVer();
                }
                // The info reply sets the frequency range and the fixed-filter count that later
                // commands rely on.
                _sender.SendCmd_LinkReadBPFInfo();
                _sender.SendCmd_LinkReadBandPassFreq();
                _sender.SendCmd_LinkReadTunFilterBandwidth();
            }
            // The filter and external attenuation are read whether or not a band-pass module is
            // present.
            _sender.SendCmd_LinkReadFilter();
            _sender.SendCmd_LinkReadExtFillterAtt();
        }

        public override string AliasName { get { return ("TX"); } }

        #region === SEND CMD =======================================================================

        public void SendCmd_LinkWriteFilter(Filter filter)
        {
            // Each write command calls CheckSendWrCmd before anything is sent.
            CheckSendWrCmd();
            _sender.SendCmd_LinkWriteFilter((byte)filter);
        }

        /// <summary>
        /// Only with the band-pass filter selected, and within the module's frequency range.
        /// </summary>
        public void SendCmd_LinkWriteBandPassFreq(int freqMHz)
        {
            CheckSendWrCmd();
            // Both checks use cached state from earlier LINK replies, so they depend on a browse
            // having filled Filter and BandPassFilter.Info; BandPassFilter must not be null.
            if (Filter != Filter.BAND_PASS)
                throw new Exception("Band pass frequency modifiable only with band pass filter selected.");
            if (freqMHz < BandPassFilter.Info.MinFreq || freqMHz > BandPassFilter.Info.MaxFreq)
                throw new Exception("Band pass frequency out of range.");
            // The range check has already passed, so the short cast sees a value bounded by the
            // module's reported minimum and maximum frequencies.
            _sender.SendCmd_LinkWriteBandPassFreq((short)freqMHz);
        }

        /// <summary>
        /// Range-checked, rounded to 0.1 dB and scaled by Resolution: 2.46 dB goes out as 25.
        /// </summary>
        public void SendCmd_LinkWriteExtFillterAtt(double attenuation)
        {
            CheckSendWrCmd();
            ExtFilterAtt.CheckRange((float)attenuation);
            // The second rounding after scaling stops a product that lands just below a whole
            // number from being truncated by the short cast.
            attenuation = Math.Round(attenuation, 1);
            _sender.SendCmd_LinkWriteExtFillterAtt((short)Math.Round(attenuation * ExtFilterAtt.Resolution));
        }

        #endregion

        public class TxStatus : OptChStatus
        {
            /// <summary>
            /// The block runs to offset 9, with the booster voltage at offsets 6 and 7 and the
            /// current at offsets 8 and 9.
            /// </summary>
            internal const int PAYLOAD_SIZE_TX = 10;

            public bool BoosterAlarm { get; private set; }

            // V, mA
            public double BoostVoltage { get; private set; }
            public double BoostCurrent { get; private set; }

            public TxStatus(WDevice.Endianness endianness)
                : base(endianness)
            { }

            /// <summary>
            /// After the 3 common bytes: alarm flags and two bytes not decoded here, then the
            /// booster voltage (hundredths of a V) and current (mA), as in the extended RX block.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("TxStatus: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE_TX)
                    throw new MsgPayloadSizeException("TxStatus: invalid payload data length.");

                base.SetFromPayload(data, index);

                // Only bit 0 of the flag byte is read for TX.
                BoosterAlarm = (data[index + PAYLOAD_SIZE] & 0x01) != 0;

                // Bytes 4 and 5 are neither reversed nor read here.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 6, 2);
                    Array.Reverse(data, index + 8, 2);
                }
                // Scaled as in RxStatus: a raw value of 1200 gives 12.00 V, and the current is
                // used as whole mA.
                BoostVoltage = BitConverter.ToInt16(data, index + 6) / 100.0;
                BoostCurrent = BitConverter.ToInt16(data, index + 8);
            }
        }

        public class TxLaserCalData : LaserCalData
        {
            /// <summary>
            /// Three words follow from offset 4: minimum current, maximum current and optical
            /// power.
            /// </summary>
            internal const int PAYLOAD_SIZE_TX = 10;

            // mA, unsigned tenths
            public double CurrentMin { get; private set; }
            public double CurrentMax { get; private set; }

            // signed tenths
            public double OpticalPower { get; private set; }

            public TxLaserCalData(WDevice.Endianness endianness)
                : base(endianness)
            { }

            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("TxLaserCalData: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE_TX)
                    throw new MsgPayloadSizeException("TxLaserCalData: invalid payload data length.");

                base.SetFromPayload(data, index);

                // All three words are swapped in place in the caller's buffer when the byte order
                // needs it.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                    Array.Reverse(data, index + 8, 2);
                }
                // The currents are unsigned, so a raw value of 1505 gives 150.5 mA.
                CurrentMin = BitConverter.ToUInt16(data, index + 4) / 10.0;
                CurrentMax = BitConverter.ToUInt16(data, index + 6) / 10.0;
                // Signed, so a raw value of -35 gives -3.5.
                OpticalPower = BitConverter.ToInt16(data, index + 8) / 10.0;
            }
        }
    }
}
