/*
 * Models the receive and transmit optical channels of an MFL device on top of OpticalCh. Each
 * channel accepts NETv2 responses whose source matches its address and decodes the
 * channel-specific LINK subcommands into nested payload classes. It mirrors the decoded values
 * into EmberPlus parameters under node OpticalChIndex + 1, and passes any message it does not
 * recognise to the base class. Browse queues the first reads, and some responses queue further
 * reads: a band pass filter selection reads the frequency, whose response may read the tunable
 * bandwidth, and band pass info reads each fixed filter. Every SetFromPayload checks the length
 * first, then reverses multi-byte fields in the caller's array in place when the endianness needs
 * it.
 */
namespace SeldeVo.MFL
{
    using System;
    using Norberio.EmberPlusServer;
    using Norberio.Common;
    using Norberio.Common.Exceptions;
    using Norberio.Protocol;
    using Log = Norberio.Common.Log;

    // Optical channel(RX/TX)
    public class OptChRx : OpticalCh
    {
        #region Properties

        /// <summary>
        /// Set only from a LINK_OPT_PWR_CORR response: any nonzero value in payload byte 1 means
        /// active.
        /// </summary>
        public bool IsOptPwrCorrActive { get; private set; }

        /// <summary>
        /// Holds both the flash and the RAM loss value; each LINK_OPT_PWR_CAL response updates just
        /// one of them.
        /// </summary>
        public OpticalPwrLossData OpticalPwrLoss { get; private set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Status and Laser are replaced with the RX subclasses so that the casts to RxStatus in
        /// SetStatus succeed.
        /// </summary>
        public OptChRx(MFL device, byte ad, NetV2CmdSender sender) : base(device, ad, sender)
        {
            Type = ChType.RX;
            this.Status = new RxStatus(_endianness);
            this.Laser = new RxLaserCalData(_endianness);
            this.OpticalPwrLoss = new OpticalPwrLossData(_endianness);
            // Init to able parse data received before receive init response
            Filter = Filter.INT_1;
        }

        #endregion

        #region Data parse

        /// <summary>
        /// Returns false only for messages from another source. A message from this channel's
        /// address with a non-OK response code still returns true, after OnErrorResponse is called.
        /// Without this address check, a channel would consume its sibling channels' traffic.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            Boolean dataParsed = false;
            NETv2Msg rxMsg = msg as NETv2Msg;
            if (rxMsg.Header.Source == Address)
            {
                // Assumed consumed; the default branches clear it so that the base class gets a
                // chance at the message.
                dataParsed = true;
                if (rxMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    switch (rxMsg.Command)
                    {
                        case NETv2Msg.Cmd.LINK:
                            switch (rxMsg.SubCommand)
                            {
                                // Link optical power correction
                                case NETv2Msg.SubCmd.LINK_OPT_PWR_CORR:
                                    // The payload must be exactly two bytes, and only byte 1 is
                                    // read as the on/off flag.
                                    if (rxMsg.PayloadSize == 2)
                                    {
                                        this.IsOptPwrCorrActive = rxMsg.Payload[1] != 0;
                                        // Parameters are addressed under OpticalChIndex + 1, so
                                        // channel index 0 updates node 1.
                                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "opt_pwr_corr", this.IsOptPwrCorrActive);
                                    }
                                    else
                                        throw new MsgPayloadSizeException("Link optical power correction: invalid payload data length.");
                                    break;
                                // Link read optical power loss vs optical input power
                                case NETv2Msg.SubCmd.LINK_OPT_PWR_CAL:
                                    // Parsing starts at payload offset 1; OpticalPwrLossData
                                    // itself chooses between the flash and RAM fields.
                                    this.OpticalPwrLoss.SetFromPayload(rxMsg.Payload, 1);
                                    break;
                                default:
                                    // Unknown LINK subcommands fall through to base.HandleRxMsg
                                    // below.
                                    dataParsed = false;
                                    break;
                            }
                            break;
                        default:
                            dataParsed = false;
                            break;
                    }
                    // If main msg not parsed, process as sub-object msg
                    if (!dataParsed)
                        dataParsed = base.HandleRxMsg(rxMsg);

                    // Fires for messages handled here and for those handled by the base class
                    // alike; error responses never reach this point.
                    if (dataParsed)
                        // Raise evt to notify listeners that data changed
                        base.OnDataChanged((byte)rxMsg.Command, (byte)rxMsg.SubCommand);
                }
                else
                    base.OnErrorResponse(rxMsg, Msg.ParseError.NONE, null);
            }
            return dataParsed;
        }

        /// <summary>
        /// The RX fields are parsed before base.SetStatus runs on the same array and index. The
        /// EmberPlus updates come last, so they publish the values just decoded.
        /// </summary>
        internal override void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);
            base.SetStatus(data, index, raiseEvt);
            // Status used to update EmberPlus parameters value
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "opt_level", ((RxStatus)this.Status).OpticalRxPower);
            // The four alarm flags are bits 0 to 3 of the RX status byte.
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "booster_alarm", ((RxStatus)this.Status).BoosterAlarm);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "opt_pwr_lost_alarm", ((RxStatus)this.Status).OpticalPwrLostAlarm);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "opt_pwr_low_alarm", ((RxStatus)this.Status).OpticalPwrLowAlarm);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "opt_pwr_high_alarm", ((RxStatus)this.Status).OpticalPwrHighAlarm);
        }

        #endregion

        #region Cmd send

        /// <summary>
        /// Read commands go straight to the sender; only write commands pass through CheckSendWrCmd
        /// first.
        /// </summary>
        public void SendCmd_LinkReadOptPwrCorr()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadOptPwrCorr();
        }

        /// <summary>
        /// CheckSendWrCmd runs before anything is sent, so a rejected write never reaches the
        /// sender.
        /// </summary>
        public void SendCmd_LinkWriteOptPwrCorr(bool on)
        {
            CheckSendWrCmd();
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteOptPwrCorr(on);
        }

        /// <summary>
        /// The flag is passed through unchanged; Browse always asks with true.
        /// </summary>
        public void SendCmd_LinkReadOpticalPowerCal(bool e2)
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadOpticalPowerCal(e2);
        }

        /// <summary>
        /// Passes the start flag to the sender unchanged; results arrive later as LINK_OPT_PWR_CAL
        /// responses.
        /// </summary>
        public void SendCmd_LinkExecOpticalPowerCal(bool start)
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkExecOpticalPowerCal(start);
        }

        /// <summary>
        /// Like the other reads and execs here, this does not call CheckSendWrCmd.
        /// </summary>
        public void SendCmd_LinkSaveOpticalPowerCal()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkSaveOpticalPowerCal();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The base reads go out first, then the RX-only reads; all replies come back
        /// asynchronously through HandleRxMsg.
        /// </summary>
        internal override void Browse(Boolean full)
        {
            base.Browse(full);
            SendCmd_LinkReadOptPwrCorr();
            SendCmd_LinkReadOpticalPowerCal(true);
        }

        #endregion

        #region Data

        /// <summary>
        /// Constant, unlike the TX alias, which depends on the laser wavelength.
        /// </summary>
        public override string AliasName
        {
            get { return "RX"; }
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// RX optical channel status
        /// </summary>
        public class RxStatus : OptChStatus
        {
            #region Initialization

            /// <summary>
            /// The endianness is kept by the base and decides whether multi-byte fields are
            /// byte-swapped.
            /// </summary>
            public RxStatus(WDevice.Endianness endianness) : base(endianness) { }

            /// <summary>
            /// Four bytes of base status, one state byte and a two-byte optical power.
            /// </summary>
            internal const int PAYLOAD_SIZE = 7;

            /// <summary>
            /// The extended form adds a two-byte boost voltage and a two-byte boost current.
            /// </summary>
            internal const int PAYLOAD_SIZE_EXT = 11;

            #endregion

            #region Properties

            public Boolean BoosterAlarm { get; private set; }

            public Boolean OpticalPwrLostAlarm { get; private set; }

            public Boolean OpticalPwrLowAlarm { get; private set; }

            public Boolean OpticalPwrHighAlarm { get; private set; }

            public Double OpticalRxPower { get; private set; }

            public Double BoostVoltage { get; private set; }

            public Double BoostCurrent { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Example: state byte 0x05 sets BoosterAlarm and OpticalPwrLowAlarm, and a raw power
            /// of -350 becomes -3.50. Shorter payloads, with at least 7 but fewer than 11 bytes,
            /// leave BoostVoltage and BoostCurrent at their previous values.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Status: null payload data.");
                if ((data.Length - index) < RxStatus.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");

                base.SetFromPayload(data, index);
                // Skips the four bytes consumed by the base status.
                index += 4;

                byte state = data[index];
                this.BoosterAlarm = (state & 0x01) != 0;
                this.OpticalPwrLostAlarm = (state & 0x02) != 0;
                this.OpticalPwrLowAlarm = (state & 0x04) != 0;
                this.OpticalPwrHighAlarm = (state & 0x08) != 0;

                // Reverses the power bytes in place, so the caller's array no longer holds the
                // wire order.
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index + 1, 2);
                // The power is signed and in hundredths.
                this.OpticalRxPower = (BitConverter.ToInt16(data, index + 1)) / 100.0;
                // index - 4 restores the starting offset, so this checks the full length from the
                // start against the extended size.
                if ((data.Length - (index - 4)) >= RxStatus.PAYLOAD_SIZE_EXT)
                {
                    if (WDevice.NeedArrayReverse(_endianness))
                    {
                        Array.Reverse(data, index + 3, 2);
                        Array.Reverse(data, index + 5, 2);
                    }
                    this.BoostVoltage = (BitConverter.ToInt16(data, index + 3)) / 100.0;
                    // The current is stored as the raw signed integer, without scaling.
                    this.BoostCurrent = BitConverter.ToInt16(data, index + 5);
                }
            }

            #endregion
        }

        /// <summary>
        /// RX optical channel laser cal data
        /// </summary>
        public class RxLaserCalData : LaserCalData
        {
            #region Initialization

            /// <summary>
            /// Adds the RX optical power range to the base laser calibration data.
            /// </summary>
            public RxLaserCalData(WDevice.Endianness endianness) : base(endianness) { }
            
            /// <summary>
            /// Four base bytes plus two unsigned 16-bit bounds.
            /// </summary>
            internal const int PAYLOAD_SIZE = 8;

            #endregion

            #region Properties

            public Double RxOpticalPwrMin { get; internal set; }

            public Double RxOpticalPwrMax { get; internal set; }

            #endregion

            #region Methods

            /// <summary>
            /// Both bounds are unsigned hundredths: a raw 1500 becomes 15.00 and a raw 2550 becomes
            /// 25.50.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("RxLaserCalData: null payload data.");
                if ((data.Length - index) < RxLaserCalData.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("RxLaserCalData: invalid payload data length.");
                base.SetFromPayload(data, index);
                // Skips the four bytes parsed by the base class.
                index += 4;
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                }
                this.RxOpticalPwrMin = (BitConverter.ToUInt16(data, index)) / 100.0;
                this.RxOpticalPwrMax = (BitConverter.ToUInt16(data, index + 2)) / 100.0;
            }

            /// <summary>
            /// Both bounds are inclusive. Before any calibration data arrives both are 0, so only 0
            /// passes.
            /// </summary>
            public Boolean IsOptPwrLossValid(Double value)
            {
                return (value >= RxOpticalPwrMin) && (value <= RxOpticalPwrMax);
            }

            #endregion
        }

        /// <summary>
        /// RX optical channel optical power loss data
        /// </summary>
        public class OpticalPwrLossData : DeviceData, ISetFromPayload
        {
            #region Initialization

            /// <summary>
            /// Filled only by LINK_OPT_PWR_CAL responses routed from OptChRx.HandleRxMsg.
            /// </summary>
            public OpticalPwrLossData(WDevice.Endianness endianness) : base(endianness) { }

            /// <summary>
            /// The byte at index is not read, the next byte selects the target and the last two
            /// bytes hold the value.
            /// </summary>
            private const int PAYLOAD_SIZE = 4;

            #endregion

            #region Properties

            public Double MemValue { get; private set; }

            public Double RamValue { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Only one property changes per call: a selector of 0 writes MemValue and any other
            /// value writes RamValue. Example: a raw value of 250 stores 2.50.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("OpticalPwrLossData: null payload data.");
                if ((data.Length - index) < OpticalPwrLossData.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("OpticalPwrLossData: invalid payload data length.");
                // Swaps only the value bytes, in place in the caller's array.
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index + 2, 2);
                // Zero: flash memory, One: execution RAM
                if (data[index + 1] == 0)
                    this.MemValue = (BitConverter.ToUInt16(data, index + 2)) / 100.0;
                else
                    this.RamValue = (BitConverter.ToUInt16(data, index + 2)) / 100.0;
            }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// TX channel: adds filter selection, external filter attenuation and an optional band pass
    /// filter to OpticalCh.
    /// </summary>
    public class OptChTx : OpticalCh
    {
        #region Intialization

        /// <summary>
        /// The band pass filter is marked absent until internal code sets IsBPFilterPresent and
        /// BandPassFilter.
        /// </summary>
        public OptChTx(MFL device, byte ad, NetV2CmdSender sender) : base(device, ad, sender)
        {
            Type = ChType.TX;
            IsBPFilterPresent = false;
            // Attenuation in dB; its CheckRange and Resolution are used by
            // SendCmd_LinkWriteExtFillterAtt.
            ExtFilterAtt = new ValueDataSingle(_endianness, ValueData.Type.ATT, "dB", 10, 0.5f, 0, 5);
            this.Status = new TxStatus(_endianness);
            // The TX subclasses let SetStatus cast Status to TxStatus.
            this.Laser = new TxLaserCalData(_endianness);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Decides whether Browse sends the band pass filter reads.
        /// </summary>
        public Boolean IsBPFilterPresent { get; internal set; }

        public ValueDataSingle ExtFilterAtt { get; private set; }

        /// <summary>
        /// May be null; every band pass handler in HandleRxMsg checks it before use.
        /// </summary>
        public BandPassFilter BandPassFilter { get; internal set; }

        #endregion

        #region Data parse

        /// <summary>
        /// Uses the same address filtering, error reporting and base fallback as the RX channel.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            Boolean dataParsed = false;
            NETv2Msg rxMsg = msg as NETv2Msg;
            if (rxMsg.Header.Source == base.Address)
            {
                // Assumed consumed; only the default branches clear it.
                dataParsed = true;
                if (rxMsg.ResponseCode == NetMsg.RespCode.OK)
                {
                    switch (rxMsg.Command)
                    {
                        case NETv2Msg.Cmd.LINK:
                            switch (rxMsg.SubCommand)
                            {
                                // Link filter
                                case NETv2Msg.SubCmd.LINK_FILTER:
                                    // Payload byte 1 is the filter index. It must be below
                                    // FiltersNum, which Browse resets to 4 and band pass info can
                                    // raise.
                                    if (rxMsg.PayloadSize == 2)
                                    {
                                        // There can be at most 4 filters (INT_1/INT_2/BANDPASS/EXT)
                                        if (rxMsg.Payload[1] < this.FiltersNum)
                                        {
                                            // Selecting BAND_PASS also reads the frequency, whose
                                            // response may in turn read the tunable bandwidth.
                                            base.Filter = (Filter)rxMsg.Payload[1];
                                            // If band pass filter
                                            if (this.Filter == Filter.BAND_PASS)
                                            {
                                                // Read band pass frequency
                                                SendCmd_LinkReadBandPassFreq();
                                            }
                                            // Update EmberPlus parameters value
                                            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "filter", (Int64)this.Filter);
                                            // The description text comes from the main processor
                                            // cast to FSProc, using the current band pass filter.
                                            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "filter_descr",
                                                 ((FSProc)_device.MainProcessor).GetFilterDescription(this.Filter, this.BandPassFilter));
                                        }
                                        else
                                            throw new MsgPayloadSizeException("Link filter: invalid value.");
                                    }
                                    else
                                        throw new MsgPayloadSizeException("Link filter: invalid payload data length.");
                                    break;
                                // Link band pass filter
                                case NETv2Msg.SubCmd.LINK_BP_FREQ:
                                    // Without a band pass filter the response is ignored, yet it
                                    // still counts as parsed, so OnDataChanged is still raised.
                                    if (this.BandPassFilter != null)
                                    {
                                        // Parsing starts at offset 1, and BandPass requires
                                        // exactly three bytes from there.
                                        this.BandPassFilter.Param.SetFromPayload(rxMsg.Payload, 1);
                                        // In case of TBF04 band pass filter
                                        if (this.BandPassFilter.FilterModel == BandPassFilter.Model.TBF04 && this.Filter == Filter.BAND_PASS)
                                        {
                                            // The bandwidth read happens only for TBF04 and only
                                            // while band pass is the selected filter.
                                            SendCmd_LinkReadTunFilterBandwidth();
                                        }
                                        // Update EmberPlus parameters value
                                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "filter", (Int64)this.Filter);
                                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "filter_descr", 
                                            ((FSProc)_device.MainProcessor).GetFilterDescription(this.Filter, this.BandPassFilter));
                                        // Publishes the frequency in MHz as an integer parameter.
                                        _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "bp_filter", (Int64)this.BandPassFilter.Param.FreqMHz);
                                    }
                                    break;
                                // Link extended filter attenuation
                                case NETv2Msg.SubCmd.LINK_EXT_FIL_ATT:
                                    // Decoded by ValueDataSingle from offset 1, then published as
                                    // a Double.
                                    this.ExtFilterAtt.SetFromPayload(rxMsg.Payload, 1);
                                    _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "ext_filter_att", (Double)this.ExtFilterAtt.Value);
                                    break;
                                // Link band pass info
                                case NETv2Msg.SubCmd.LINK_BP_INFO:
                                    if (this.BandPassFilter != null)
                                    {
                                        // BPInfo requires exactly eight bytes from offset 1, or it
                                        // throws.
                                        this.BandPassFilter.Info.SetFromPayload(rxMsg.Payload, 1);
                                        // The fixed filter count is copied whether or not the info
                                        // is validated.
                                        this.BandPassFilter.FixedFilters.Num = this.BandPassFilter.Info.FixedFiltersNum;
                                        // If validated
                                        if (this.BandPassFilter.Info.Validated)
                                        {
                                            // Example: with 3 fixed filters, FiltersNum goes from
                                            // 4 to 7, so LINK_FILTER accepts indexes 0 to 6. A
                                            // second validated info response in the same browse
                                            // cycle would add 3 again.
                                            this.FiltersNum += this.BandPassFilter.FixedFilters.Num;
                                            // Read each fixed filter info
                                            for (int i = 0; i < this.BandPassFilter.FixedFilters.Num; ++i)
                                                SendCmd_LinkReadFixedFilterInfo(i);
                                        }
                                        // In case of TBF04 band pass filter
                                        if (this.BandPassFilter.FilterModel == BandPassFilter.Model.TBF04)
                                        {
                                            // Set band width equal to filter info
                                            this.BandPassFilter.Param.Bandwidth = this.BandPassFilter.Info.BandWidth;
                                        }
                                    }
                                    break;
                                // Link fixed filter info
                                case NETv2Msg.SubCmd.LINK__EXT_FIL_FIX_INFO:
                                    if (this.BandPassFilter != null)
                                    {
                                        // Fixed filter entries are decoded by the FixedFilters
                                        // object itself, starting at payload offset 1.
                                        this.BandPassFilter.FixedFilters.SetFromPayload(rxMsg.Payload, 1);
                                    }
                                    break;
                                // Link tun filter bandwidth
                                case NETv2Msg.SubCmd.LINK__EXT_FIL_TUN_BW:
                                    if (this.BandPassFilter != null)
                                    {
                                        // Updates only the bandwidth field of the band pass
                                        // parameters.
                                        this.BandPassFilter.Param.SetBandwidthFromPayload(rxMsg.Payload, 1);
                                    }
                                    break;
                                default:
                                    // Unrecognised LINK subcommands are passed to
                                    // base.HandleRxMsg.
                                    dataParsed = false;
                                    break;
                            }
                            break;
                        default:
                            dataParsed = false;
                            break;
                    }
                    // If main msg not parsed, process as sub-object msg
                    if (!dataParsed)
                        dataParsed = base.HandleRxMsg(rxMsg);

                    // Raised for local and base-handled messages alike, never for error responses.
                    if (dataParsed)
                        // Raise evt to notify listeners that data changed
                        base.OnDataChanged((byte)rxMsg.Command, (byte)rxMsg.SubCommand);
                }
                else
                    base.OnErrorResponse(rxMsg, Msg.ParseError.NONE, null);
            }

            return dataParsed;
        }

        /// <summary>
        /// TX status is parsed before the base status. The three alarm parameters are updated
        /// afterwards from the new values.
        /// </summary>
        internal override void SetStatus(byte[] data, int index, bool raiseEvt)
        {
            Status.SetFromPayload(data, index);
            base.SetStatus(data, index, raiseEvt);
            // Update EmberPlus parameters value
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "booster_alarm", ((TxStatus)this.Status).BoosterAlarm);
            // The gain flags are bits 1 and 2 of the TX status byte.
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "gain_out_of_nominal_range", ((TxStatus)this.Status).GainOutOfNominalRange);
            _emberPlusDevice.UpdateParameter(this.OpticalChIndex + 1, "gain_out_of_real_range", ((TxStatus)this.Status).GainOutOfRealRange);
        }

        #endregion

        #region Cmd send

        /// <summary>
        /// The result arrives as a LINK_FILTER response and is range-checked against FiltersNum
        /// there.
        /// </summary>
        public void SendCmd_LinkReadFilter()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadFilter();
        }

        /// <summary>
        /// Write rules: CheckSendWrCmd runs first, then the channel must be in ANT mode, or an
        /// exception is thrown and nothing is sent.
        /// </summary>
        public void SendCmd_LinkWriteFilter(Filter filter)
        {
            CheckSendWrCmd();
            // Only the byte value of the filter is sent.
            if (this.Mode == Mode.ANT)
                ((NetV2CmdSender)_sender).SendCmd_LinkWriteFilter((byte)filter);
            else
                throw new Exception("Filter modifiable only in ANT mode.");
        }

        /// <summary>
        /// For TBF04 with band pass selected, the reply also triggers a tunable bandwidth read.
        /// </summary>
        public void SendCmd_LinkReadBandPassFreq()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadBandPassFreq();
        }

        /// <summary>
        /// Requires band pass as the selected filter and a frequency within the inclusive
        /// MinFreq..MaxFreq range from the last band pass info. Otherwise it throws before sending.
        /// </summary>
        public void SendCmd_LinkWriteBandPassFreq(Int32 freqMHz)
        {
            CheckSendWrCmd();
            if (this.Filter == Filter.BAND_PASS)
            {
                if (freqMHz >= this.BandPassFilter.Info.MinFreq && freqMHz <= this.BandPassFilter.Info.MaxFreq)
                    ((NetV2CmdSender)_sender).SendCmd_LinkWriteBandPassFreq((Int16)freqMHz);
                else
                    throw new Exception("Band pass frequency out of range.");
            }
            else
                throw new Exception("Band pass frequency modifiable only with band pass filter selected.");

        }

        /// <summary>
        /// The reply updates ExtFilterAtt and the ext_filter_att parameter.
        /// </summary>
        public void SendCmd_LinkReadExtFillterAtt()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadExtFillterAtt();
        }

        /// <summary>
        /// Range-checks, rounds to one decimal, scales by the attenuation Resolution and truncates
        /// to Int16. With a Resolution of 10, 2.46 rounds to 2.5 and is sent as 25.
        /// </summary>
        public void SendCmd_LinkWriteExtFillterAtt(Double attenuation)
        {
            CheckSendWrCmd();
            this.ExtFilterAtt.CheckRange((Single)attenuation);
            // Round attenuation to the first decimal
            attenuation = Math.Round(attenuation, 1);
            Int16 att = (Int16)(attenuation * this.ExtFilterAtt.Resolution);
            ((NetV2CmdSender)_sender).SendCmd_LinkWriteExtFillterAtt(att);
        }

        /// <summary>
        /// The reply may raise FiltersNum and trigger one fixed filter read per fixed filter.
        /// </summary>
        public void SendCmd_LinkReadBPFInfo()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadBPFInfo();
        }

        /// <summary>
        /// Called once for each index from 0 up to the fixed filter count after a validated info.
        /// </summary>
        public void SendCmd_LinkReadFixedFilterInfo(int index)
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadFixedFilterInfo(index);
        }

        /// <summary>
        /// The reply updates only BandPassFilter.Param bandwidth, if a band pass filter exists.
        /// </summary>
        public void SendCmd_LinkReadTunFilterBandwidth()
        {
            ((NetV2CmdSender)_sender).SendCmd_LinkReadTunFilterBandwidth();
        }

        #endregion

        #region Methods

        /// <summary>
        /// FiltersNum is reset to 4 before the band pass info is requested, so fixed filters
        /// counted in an earlier browse are not added twice. The band pass reads are queued before
        /// the filter read.
        /// </summary>
        internal override void Browse(Boolean full)
        {
            base.Browse(full);
            // Reset filters num
            this.FiltersNum = 4;
            if (this.IsBPFilterPresent)
            {
                // The identity, serial and version reads go through the band pass filter object
                // itself, not the channel sender.
                this.BandPassFilter.SendCmd_ReadID();
                this.BandPassFilter.SendCmd_ReadSerial();
                this.BandPassFilter.SendCmd_ReadAppVer();
                SendCmd_LinkReadBPFInfo();
                SendCmd_LinkReadBandPassFreq();
            }
            SendCmd_LinkReadFilter();
            SendCmd_LinkReadFailsafe();
            SendCmd_LinkReadExtFillterAtt();
        }

        #endregion

        #region Data

        /// <summary>
        /// A wavelength of 1000 or more yields "TX." plus its second and third characters, so 1310
        /// gives "TX.31" and 1550 gives "TX.55". Smaller values give "TX.WB". Any exception is
        /// logged and the plain "TX" is returned.
        /// </summary>
        public override string AliasName
        {
            get
            {
                string alias = "TX";
                try
                {
                    // If broad band laser
                    if (Laser.WaveLength >= 1000)
                        alias += string.Format(".{0}", Laser.WaveLength.ToString().Substring(1, 2));
                    else
                        alias += ".WB";
                }
                catch (Exception ex)
                {Log.TraceException(ex);}
                return alias;
            }
        }

        /// <summary>
        /// The upper bound, exclusive, for filter indexes accepted in LINK_FILTER responses. It
        /// starts at 4 per browse and grows by the validated fixed filter count.
        /// </summary>
        public Int32 FiltersNum { get; private set; }

        #endregion

        #region Subclasses

        /// <summary>
        /// TX optical channel status
        /// </summary>
        public class TxStatus : OptChStatus
        {
            #region Initialization

            /// <summary>
            /// Holds TX status fields decoded after the four base status bytes.
            /// </summary>
            public TxStatus(WDevice.Endianness endianness) : base(endianness) { }

            /// <summary>
            /// Four base bytes, one state byte, then two-byte boost voltage and current.
            /// </summary>
            internal const int PAYLOAD_SIZE = 9;

            #endregion

            #region Properties

            public Boolean BoosterAlarm { get; private set; }

            public Boolean GainOutOfNominalRange { get; private set; }

            public Boolean GainOutOfRealRange { get; private set; }

            public Double BoostVoltage { get; private set; }

            public Double BoostCurrent { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Example: state byte 0x03 sets BoosterAlarm and GainOutOfNominalRange, and a raw
            /// voltage of 1250 becomes 12.50.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("Status: null payload data.");
                if ((data.Length - index) < TxStatus.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("Status: invalid payload data length.");

                base.SetFromPayload(data, index);
                // Skips the four bytes consumed by the base status.
                index += 4;

                byte state = data[index];
                this.BoosterAlarm = (state & 0x01) != 0;
                this.GainOutOfNominalRange = (state & 0x02) != 0;
                this.GainOutOfRealRange = (state & 0x04) != 0;

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 1, 2);
                    Array.Reverse(data, index + 3, 2);
                }
                this.BoostVoltage = (BitConverter.ToInt16(data, index + 1)) / 100.0;
                // The current stays a raw signed integer, like the RX extended status.
                this.BoostCurrent = BitConverter.ToInt16(data, index + 3);
            }

            #endregion
        }

        /// <summary>
        /// Information of a band pass filter
        /// </summary>
        public class BPInfo : DeviceData, ISetFromPayload
        {
            #region Initialization

            /// <summary>
            /// NotFound starts false and changes only in SetFromPayload.
            /// </summary>
            public BPInfo(WDevice.Endianness endianness) : base(endianness)
            {
                this.NotFound = false;
            }

            /// <summary>
            /// Unlike most sizes here, this is an exact match, not a minimum.
            /// </summary>
            private const int PAYLOAD_SIZE = 8;

            #endregion

            #region Properties

            public Boolean Validated { get; private set; }

            public Boolean E2Verified { get; private set; }

            public Boolean E2VerifyFailed { get; private set; }

            public Boolean E2CopiesDiffer { get; private set; }

            public Boolean E2Uncal { get; private set; }

            public Boolean E2CRC1Error { get; private set; }

            public Boolean E2CRC2Error { get; private set; }

            public Int32 BandWidth { get; private set; }

            public Int32 MinFreq { get; private set; }

            public Int32 MaxFreq { get; private set; }

            public Boolean NotFound { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Bit 0 of the state byte is not read. BandWidth, MinFreq and MaxFreq are unsigned
            /// 16-bit values. NotFound is only written when the info is not validated, so a later
            /// validated response leaves the earlier NotFound value in place.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("BPInfo: null payload data.");
                // Any extra trailing bytes make the length check fail as well.
                if ((data.Length - index) != BPInfo.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("BPInfo: invalid payload data length.");
                // Any nonzero first byte counts as validated.
                this.Validated = data[index] != 0;
                byte state = data[index + 1];
                this.E2Verified = (state & 0x02) == 2;
                this.E2VerifyFailed = (state & 0x04) == 4;
                this.E2CopiesDiffer = (state & 0x08) == 8;
                this.E2Uncal = (state & 0x10) == 16;
                this.E2CRC1Error = (state & 0x20) == 32;
                this.E2CRC2Error = (state & 0x40) == 64;
                // Three consecutive 16-bit fields follow the two flag bytes.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                }
                this.BandWidth = (UInt16)BitConverter.ToUInt16(data, index + 2);
                this.MinFreq = (UInt16)BitConverter.ToUInt16(data, index + 4);
                this.MaxFreq = (UInt16)BitConverter.ToUInt16(data, index + 6);

                // Band pass filter status is not validated
                if (!this.Validated)
                {
                    // Device has notified that it has not found any band-pass filter
                    this.NotFound = state == 0;
                }
            }
            #endregion
        }

        /// <summary>
        /// Parameters of a band pass filter
        /// </summary>
        public class BandPass : DeviceData, ISetFromPayload
        {
            #region Initialization

            /// <summary>
            /// Holds the band pass frequency and attenuation parsed from LINK_BP_FREQ payloads.
            /// </summary>
            public BandPass(WDevice.Endianness endianness) : base(endianness)  {  }

            /// <summary>
            /// Exact length: a two-byte frequency and a one-byte attenuation.
            /// </summary>
            private const int PAYLOAD_SIZE = 3;

            #endregion

            #region Properties

            public Int32 FreqMHz { get; private set; }

            public Double Attenuation { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Example: raw frequency bytes decoding to 800 give FreqMHz 800, and an attenuation
            /// byte of 35 gives 3.5 dB.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("BandPass: null payload data.");
                if ((data.Length - index) != BandPass.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("BandPass: invalid payload data length.");

                // Frequency in MHz
                if (WDevice.NeedArrayReverse(_endianness))
                    Array.Reverse(data, index, 2);
                this.FreqMHz = (UInt16)BitConverter.ToUInt16(data, index);
                // Attenuation in dB
                this.Attenuation = ((Byte)data[index + 2]) / 10.0;
            }
            #endregion
        }

        /// <summary>
        /// TX optical channel laser cal data
        /// </summary>
        public class TxLaserCalData : LaserCalData
        {
            #region Initialization

            /// <summary>
            /// Adds laser current limits and optical power to the base calibration data.
            /// </summary>
            public TxLaserCalData(WDevice.Endianness endianness) : base(endianness)  { }

            /// <summary>
            /// Four base bytes plus three 16-bit fields.
            /// </summary>
            internal const int PAYLOAD_SIZE = 10;

            #endregion

            #region Properties

            /// <summary>
            /// Laser current minimum (mA)
            /// </summary>
            public Double CurrentMin { get; internal set; }

            /// <summary>
            /// Laser current maximum (mA)
            /// </summary>
            public Double CurrentMax { get; internal set; }

            /// <summary>
            /// Optical power (dBm)
            /// </summary>
            public Double OpticalPower { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// The current limits are unsigned tenths of mA, so 425 becomes 42.5. The optical power
            /// is signed tenths of dBm, so -15 becomes -1.5.
            /// </summary>
            public override void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                    throw new MsgPayloadSizeException("TxLaserCalData: null payload data.");
                if ((data.Length - index) < TxLaserCalData.PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("TxLaserCalData: invalid payload data length.");
                base.SetFromPayload(data, index);
                // Skips the four bytes parsed by LaserCalData.
                index += 4;
                // All three fields are swapped in place before decoding.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }
                this.CurrentMin = (UInt16)(BitConverter.ToUInt16(data, index)) / 10.0;
                this.CurrentMax = (UInt16)(BitConverter.ToUInt16(data, index + 2)) / 10.0;
                this.OpticalPower = (BitConverter.ToInt16(data, index + 4)) / 10.0;
            }

            #endregion
        }

        #endregion
    }
}
