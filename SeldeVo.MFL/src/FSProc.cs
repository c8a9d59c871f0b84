/*
 * Models the main processor of an MFL unit that speaks NETv2: it sends read and write commands for
 * the main board and decodes the replies into nested payload objects. Incoming messages arrive in
 * HandleRxMsg, which routes them by source address to an optical channel, to a channel's band pass
 * filter, or to DecodeRxMsg for the main board. A CONFIG reply rebuilds the _optCh list, and later
 * STATUS_EXT and TEMP replies depend on that list. The WHO reply sets version flags that decide
 * how RX status records are sized and whether the optical power alarm commands are sent.
 * ExecBrowse queues the initial reads, and some follow-up reads are sent from inside DecodeRxMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norberio.Common;
using Norberio.Common.Exceptions;
using static SeldeVo.WDevice;
using Norberio.EmberPlusServer;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;

namespace SeldeVo.MFL
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Besides decoding, the class exposes the firmware upgrader, the blink control and the alarm
    /// descriptions through the interfaces it implements.
    /// </summary>
    public class FSProc : Processor, IFwUpdateDevice, IRecognizable, IAlarmGetter
    {
        /// <summary>
        /// Sizes _optCh, the Config arrays and the Temperature array, and fixes the address layout:
        /// the nine addresses passed to the base are 1 + 2 * CHANNELS_NUM.
        /// </summary>
        public const int CHANNELS_NUM = 4;
        public const int OPTICAL_CONNECTORS_NUM = 5;
        public const int NAME_SIZE = 12;
        /// <summary>
        /// Record capacity handed to the alarm EvMem; ExecBrowse later reads AlarmEvents.MaxCount
        /// records one by one.
        /// </summary>
        private const int ALARM_REC_NUM = 16;

        /// <summary>
        /// Always CHANNELS_NUM entries long. A CONFIG reply fills it from index 0 with no gaps, so
        /// any null entries sit only at the tail.
        /// </summary>
        private List<OpticalCh> _optCh;
        private Version _verApp;
        private Netv2FwUpgrader _upgrader;
        /// <summary>
        /// Threshold compared with the main version from the WHO reply to set _isRxStatusExt.
        /// </summary>
        private Version _minVerForRxStatusExt;
        /// <summary>
        /// Chooses the per-channel RX status size when STATUS_EXT replies are walked; it stays
        /// false until a WHO reply has been decoded.
        /// </summary>
        private bool _isRxStatusExt;
        private Blinker Blinker;
        /// <summary>
        /// Static, so every instance shares one table, which the static constructor fills once.
        /// </summary>
        private static AlarmsCollection AlarmsCollection;

        /// <summary>
        /// Hides the base field with a typed view; the cast assumes the Sender setter below stored
        /// a NetV2CmdSender.
        /// </summary>
        protected new NetV2CmdSender _sender { get => (NetV2CmdSender)base._sender; set => base._sender = value; }

        /// <summary>
        /// _ad[0] is the main board, _ad[1 + i] the optical channel of slot i and
        /// _ad[1 + i + CHANNELS_NUM] its band pass filter; the channels are created when the
        /// config reply arrives.
        /// </summary>
        public FSProc(MFL device)
            : base(device, Norberio.Physical.ConnectionData.ApplicationProtocol.NETv2, new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, new List<DeviceMemory>(), WDevice.Endianness.Big, WDevice.Device.MFL)
        {
            // Kept so a NAME reply can push the new name to the Ember+ tree.
            _emberPlusDevice = device;
            // Starts as CHANNELS_NUM nulls so index-based loops work before any CONFIG reply has
            // arrived.
            _optCh = new List<OpticalCh>(new OpticalCh[CHANNELS_NUM]);
            // Bootloader replies reach the upgrader through DecodeRxMsg, and only while it reports
            // Running.
            _upgrader = new Netv2FwUpgrader(this);
            _minVerForRxStatusExt = Version.CreateFromString("1.3-rc0", false);
            // The Blinker gets its own version threshold here; its AppVersion is updated later
            // from each WHO reply.
            Blinker = new Blinker(this, Version.CreateFromString("1.0-rc0", false));
            Status = new MainStatus();
            Name = new Name(NAME_SIZE);
            Errors = new Errors();
            Events = new Events();
            DeviceConfig = new Config(_endianness);
            DeviceTemp = new Temperature();
            VoltMonitor = new Voltages(_endianness);
            Display = new Display(_endianness);
            DateTime = new DeviceDateTime();
            OpticalConnectors = new OpticalConnDescr(_endianness, OPTICAL_CONNECTORS_NUM);
            WorkTime = new DeviceWorkTime(_endianness);
            AlarmEvents = new EvMem(_endianness, EvMem.Type.Alarm, ALARM_REC_NUM);
            AutoStatus = new AutoStatus(_endianness);
            // Filled by ALARM_ENABLE replies; the read and write commands for it are sent only
            // when the firmware supports the alarm.
            HighOpticalPwrAlarmEnabled = new BoolData();
        }

        #region Public properties

        public MainStatus Status { get; private set; }

        /// <summary>
        /// RxNum, TxNum and ChNum are reset and recounted on every CONFIG reply, and only validated
        /// slots are counted.
        /// </summary>
        public int RxNum { get; private set; }

        public int TxNum { get; private set; }

        public int ChNum { get; private set; }

        public Name Name { get; private set; }

        public Errors Errors { get; private set; }

        public Events Events { get; private set; }

        public Config DeviceConfig { get; private set; }

        public Temperature DeviceTemp { get; private set; }

        public Voltages VoltMonitor { get; private set; }

        public Display Display { get; private set; }

        /// <summary>
        /// Copy of Values[0] from the latest TEMP reply.
        /// </summary>
        public int MainTemp { get; internal set; }

        public DeviceDateTime DateTime { get; private set; }

        public OpticalConnDescr OpticalConnectors { get; private set; }

        public DeviceWorkTime WorkTime { get; private set; }

        public EvMem AlarmEvents { get; private set; }

        public AutoStatus AutoStatus { get; private set; }

        /// <summary>
        /// Set only from a LOCK reply carrying exactly one byte.
        /// </summary>
        public bool IsPanelLocked { get; private set; }

        /// <summary>
        /// Set from the WHO reply by comparing the main version against "1.15-rc0"; it gates
        /// SendCmd_ReadEnableHiOpticalPwr and SendCmd_WriteEnableHiOpticalPwr.
        /// </summary>
        public bool IsHighOpticalPwrAlarmSupported { get; private set; }

        public BoolData HighOpticalPwrAlarmEnabled { get; private set; }
        
        protected IEmberPlusDevice _emberPlusDevice;

        #endregion

        /// <summary>
        /// Count is 4, the number of link members before it, by enum ordering.
        /// </summary>
        public enum Link
        {
            Link1,
            Link2,
            Link3,
            Link4,
            Count
        }

        /// <summary>
        /// Decodes the two-byte main board status that opens a STATUS_EXT payload.
        /// </summary>
        public class MainStatus : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 2;

            public bool EventsPending { get; private set; }
            public bool ErrorsPending { get; private set; }
            public bool BootFailed { get; private set; }
            public bool Locked { get; private set; }
            public bool LedFan1 { get; private set; }
            public bool LedFan2 { get; private set; }
            public bool LedAC { get; private set; }
            public bool LedDC { get; private set; }
            public bool LedAlarmRed { get; private set; }
            public bool LedAlarmYellow { get; private set; }
            public bool LedAlarmTempRed { get; private set; }
            public bool LedAlarmTempYellow { get; private set; }

            public void SetFromPayload(byte[] data, int index)
            {
                if (null == data)
                {
                    throw new MsgPayloadSizeException("MainStatus: null payload data.");
                }

                // The length check is relative to index, so the two bytes may sit anywhere inside
                // a larger buffer.
                if (((data.Length - index) < PAYLOAD_SIZE))
                {
                    throw new MsgPayloadSizeException("MainStatus: invalid payload data length.");
                }

                Byte b1 = data[index];

                // Low nibble of the first byte. For example, 0x0C sets ErrorsPending and
                // EventsPending and clears BootFailed and Locked.
                BootFailed = (b1 & 1) != 0;
                Locked = (b1 & 2) != 0;
                ErrorsPending = (b1 & 4) != 0;
                EventsPending = (b1 & 8) != 0;

                Byte b2 = data[index + 1];

                // Each bit of the second byte is one LED flag. For example, 0x30 sets LedAlarmRed
                // and LedAlarmYellow only.
                LedFan1 = (b2 & 1) != 0;
                LedFan2 = (b2 & 2) != 0;
                LedAC = (b2 & 4) != 0;
                LedDC = (b2 & 8) != 0;
                LedAlarmRed = (b2 & 16) != 0;
                LedAlarmYellow = (b2 & 32) != 0;
                LedAlarmTempRed = (b2 & 64) != 0;
                LedAlarmTempYellow = (b2 & 128) != 0;
            }
        }

        /// <summary>
        /// Decodes the CONFIG reply. Its 12 fixed bytes hold, per slot, the channel type, a
        /// validated flag and a band pass filter flag, and optional extended fields may follow.
        /// </summary>
        public class Config : DeviceData, ISetFromPayload
        {
            /// <summary>
            /// 12 = 3 arrays * CHANNELS_NUM bytes. PAYLOAD_SIZE_EXT (16) adds the 1 + 2 + 1 bytes
            /// of HWType, Boards and Out.
            /// </summary>
            internal const int PAYLOAD_SIZE = 12;
            internal const int PAYLOAD_SIZE_EXT = 16;

            public ChType[] Type { get; private set; }
            public bool[] Validated { get; private set; }
            public bool[] BandPassFilter { get; private set; }
            public Byte HWType { get; private set; }
            public Board Boards { get; private set; }
            public Byte Out { get; private set; }
            public InternalFilter IntFilter1 { get; private set; }
            public InternalFilter IntFilter2 { get; private set; }

            /// <summary>
            /// Wraps the raw 16-bit board word; only bit 0 is interpreted.
            /// </summary>
            public class Board
            {
                public UInt16 Value { get; private set; }

                public bool BoosterOnRx { get; private set; }

                internal void Set(UInt16 value)
                {
                    Value = value;

                    // bit set in sDSP to configure Booster Rx.
                    BoosterOnRx = (value & 1) == 1;
                }
            }

            /// <summary>
            /// The filter ranges set here are defaults. They are overwritten only when an extended
            /// payload carries both internal filter records.
            /// </summary>
            public Config(WDevice.Endianness endiannes)
                : base(endiannes)
            {
                Type = new ChType[FSProc.CHANNELS_NUM];
                Validated = new bool[FSProc.CHANNELS_NUM];
                BandPassFilter = new bool[FSProc.CHANNELS_NUM];
                Boards = new Board();
                IntFilter1 = new InternalFilter(endiannes);
                IntFilter1.MinFreq = 150;
                IntFilter1.MaxFreq = 840;

                IntFilter2 = new InternalFilter(endiannes);
                IntFilter2.MinFreq = 470;
                IntFilter2.MaxFreq = 840;
            }

            public void SetFromPayload(byte[] data, int index)
            {
                Byte c;

                if (null == data)
                {
                    throw new MsgPayloadSizeException("Config: null payload data.");
                }

                if (((data.Length - index) < PAYLOAD_SIZE))
                {
                    throw new MsgPayloadSizeException("Config: invalid payload data length.");
                }

                // Bytes 0..3 give each slot's type: 0 maps to RX, 1 to TX, and any other value to
                // Invalid, which DecodeRxMsg then skips.
                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    c = data[index + i];
                    switch (c)
                    {
                        case (Byte)0:
                            Type[i] = ChType.RX;
                            break;

                        case (Byte)1:
                            Type[i] = ChType.TX;
                            break;

                        default:
                            Type[i] = ChType.Invalid;
                            break;
                    }
                }

                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    // Bytes 4..7: any nonzero value marks the slot as validated.
                    Validated[i] = data[index + 4 + i] != 0;
                }

                for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                {
                    // Bytes 8..11: any nonzero value means the TX slot has a band pass filter.
                    BandPassFilter[i] = data[index + 8 + i] != 0;
                }

                // Extended fields are read only when more than 12 bytes follow index. With index
                // 0: HWType at byte 12, Boards at bytes 13-14, Out at byte 15, and the filters
                // from byte 16.
                if (data.Length - index > PAYLOAD_SIZE)
                {
                    index += PAYLOAD_SIZE;

                    HWType = ExtractUInt8(data, ref index);

                    Boards.Set(ExtractUInt16(data, ref index));

                    Out = ExtractUInt8(data, ref index);

                    // Both filter records must fit; if only one fits, neither is decoded and both
                    // keep their earlier values.
                    if (data.Length - index >= (InternalFilter.PAYLOAD_SIZE * 2))
                    {
                        IntFilter1.SetFromPayload(data, index);
                        index += InternalFilter.PAYLOAD_SIZE;
                        IntFilter2.SetFromPayload(data, index);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by bus address, not by list position, because slots are packed. Breaking at the
        /// first null is enough since nulls only appear after the last created channel.
        /// </summary>
        private OpticalCh GetChannelFromAddress(byte address)
        {
            foreach (var och in _optCh)
            {
                if (och == null)
                    break;

                if (och.Address == address)
                {
                    return och;
                }
            }

            return null;
        }

        /// <summary>
        /// A band-pass filter address maps to its channel by subtracting CHANNELS_NUM. For example,
        /// filter address 5 finds the channel at address 1.
        /// </summary>
        private OpticalCh GetChannelFromBPFAddress(byte address)
        {
            foreach (var och in _optCh)
            {
                if (och == null)
                    break;

                // Same tail-null rule as GetChannelFromAddress; only the address arithmetic
                // differs.
                if (och.Address == (address - CHANNELS_NUM))
                {
                    return och;
                }
            }

            return null;
        }

        /// <summary>
        /// Holds the main board temperature at Values[0] and one value per slot after it, read as
        /// signed bytes.
        /// </summary>
        public class Temperature : ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 5;
            public const SByte INVALID_TEMP = -128;

            public SByte[] Values { get; private set; }

            public Temperature()
            {
                Values = new SByte[1 + CHANNELS_NUM]; // Main + channels
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (null == data)
                {
                    throw new MsgPayloadSizeException("Temperature: null payload data.");
                }

                // Compares the whole array length with 5 and ignores index, so callers pass a
                // buffer that holds exactly this payload, starting at 0.
                if (PAYLOAD_SIZE != data.Length)
                {
                    throw new MsgPayloadSizeException("Temperature: invalid payload data length.");
                }

                for (int i = 0; i < Values.Length; i++)
                {
                    Values[i] = (SByte)data[index + i];
                }
            }
        }
        
        /// <summary>
        /// Decodes five signed 16-bit readings, each scaled by 1/1000.
        /// </summary>
        public class Voltages : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 10;

            public double ExtDc { get; private set; }
            public double Pos12Raw { get; private set; }
            public double Pos5Dig { get; private set; }
            public double Pos5Ana { get; private set; }
            public double Neg5Raw { get; private set; }

            public Voltages(WDevice.Endianness endianness)
                : base(endianness)
            {
            }

            public void SetFromPayload(byte[] data, int index)
            {
                if (null == data)
                {
                    throw new MsgPayloadSizeException("Voltages: null payload data.");
                }

                if (PAYLOAD_SIZE != data.Length)
                {
                    throw new MsgPayloadSizeException("Voltages: invalid payload data length.");
                }

                // Swaps each 2-byte field in place in the caller's array, so the payload buffer
                // holds the swapped bytes after this call.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                    Array.Reverse(data, index + 6, 2);
                    Array.Reverse(data, index + 8, 2);
                }

                // For example, a field whose bytes form 12000 after any swap yields 12.0, and
                // -5000 yields -5.0.
                ExtDc = BitConverter.ToInt16(data, index) / (double)1000;
                Pos12Raw = BitConverter.ToInt16(data, index + 2) / (double)1000;
                Pos5Dig = BitConverter.ToInt16(data, index + 4) / (double)1000;
                Pos5Ana = BitConverter.ToInt16(data, index + 6) / (double)1000;
                Neg5Raw = BitConverter.ToInt16(data, index + 8) / (double)1000;
            }
        }

        /// <summary>
        /// Routing is by source address range: slot channels, then band pass filters, then the main
        /// board. Any handled message raises a data change event unless the decoder clears
        /// raiseEvt; unhandled ones and decode exceptions become error responses.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var ret = false;
            var raiseEvt = true;
            OpticalCh ch = null;

            var netMsg = msg as NETv2Msg;

            if (IsMsgForMe(netMsg.Header.Source))
            {
                try
                {
                    // Channel addresses run from _ad[1] to _ad[CHANNELS_NUM]. A source in that
                    // range that has no created channel yields ret false and an UNHANDLED_CMD
                    // error.
                    if (netMsg.Header.Source >= _ad[1] && netMsg.Header.Source <= _ad[CHANNELS_NUM])
                    {
                        ch = GetChannelFromAddress(netMsg.Header.Source);
                        if (ch != null)
                        {
                            ret = ch.HandleRxMsg(netMsg);
                        }
                    }
                    else if (netMsg.Header.Source >= _ad[1 + CHANNELS_NUM] && netMsg.Header.Source <= _ad[2 * CHANNELS_NUM])
                    {
                        // Filter addresses run from _ad[1 + CHANNELS_NUM] to _ad[2 *
                        // CHANNELS_NUM]. With the default table, source 6 falls in this range and
                        // maps to the channel at address 2.
                        ch = GetChannelFromBPFAddress(netMsg.Header.Source);
                        // Only TX channels are given a BandPassFilter, so a filter reply whose
                        // channel is RX goes unhandled.
                        if (ch != null && ch.Type == ChType.TX)
                        {
                            var opt = (OptChTx)ch;
                            if (opt.BandPassFilter != null)
                            {
                                ret = opt.BandPassFilter.HandleRxMsg(netMsg);
                            }
                        }
                    }
                    else
                    {
                        raiseEvt = true;
                        // Main board traffic: DecodeRxMsg runs first, and the base processor gets
                        // the message only if DecodeRxMsg returns false.
                        ret = DecodeRxMsg(netMsg, out raiseEvt);

                        if (!ret)
                        {
                            ret = base.HandleRxMsg(netMsg);
                        }
                    }

                    // raiseEvt stays true on the channel and filter paths, so those raise the data
                    // change event whenever they succeed.
                    if (!ret)
                    {
                        OnErrorResponse(netMsg, Msg.ParseError.UNHANDLED_CMD, null);
                    }
                    else if (raiseEvt)
                    {
                        OnDataChanged((Byte)netMsg.Command, (Byte)netMsg.SubCommand);
                    }
                }
                catch (MsgPayloadSizeException ex)
                {
                    // Both catch blocks log the exception and report it to listeners rather than
                    // letting it escape, so a bad payload doesn't stop processing of later
                    // messages.
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.WRONG_PAYLOAD_SIZE, ex);
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, WDevice.GetCommercialName(_device.DeviceModel));
                    OnErrorResponse(netMsg, Msg.ParseError.RAISED_EX, ex);
                }

                // Runs after every message addressed to this processor, whether or not it was
                // handled, when the parent takes part in remote control.
                if (Parent is IRemotableDevice)
                    RemoteServer.Instance.DeviceReceivedData(Parent, msg);
            }

            return ret;
        }

        /// <summary>
        /// Returns true when the message was consumed. Any non-OK response is also returned as
        /// true, after its error has been reported here, so HandleRxMsg doesn't report it a second
        /// time as unhandled.
        /// </summary>
        private bool DecodeRxMsg(NETv2Msg msg, out bool raiseEvt)
        {
            var ret = false;
            raiseEvt = true;

            // Defaults to handled; each unsupported command or subcommand branch below sets it
            // back to false.
            ret = true;
            if (msg.ResponseCode == NetMsg.RespCode.OK)
            {
                switch (msg.Command)
                {
                    case NETv2Msg.Cmd.WHO:
                        // The main version sits at payload offset 0 and the application version at
                        // offset 4.
                        _verMain = Version.CreateFromPayload(false, msg.Payload, 0, WDevice.Device.MFL);
                        _verApp = Version.CreateFromPayload(false, msg.Payload, 4, WDevice.Device.MFL, false);
                        // Must be decoded before STATUS_EXT replies are walked; until then RX
                        // records are assumed to have the short size.
                        _isRxStatusExt = (_verMain >= _minVerForRxStatusExt);
                        this.Blinker.AppVersion = _verMain;

                        IsHighOpticalPwrAlarmSupported = (_verMain >= Version.CreateFromString("1.15-rc0", false));
                        break;

                    case NETv2Msg.Cmd.BOOTLOADER:
                        switch (msg.SubCommand)
                        {
                            case NETv2Msg.SubCmd.BL_ERASE:
                            case NETv2Msg.SubCmd.BL_WRITE:
                            case NETv2Msg.SubCmd.BL_READ:
                                // Bootloader replies are consumed only while an upgrade runs;
                                // otherwise they fall through to the base handler.
                                if (_upgrader.Running)
                                {
                                    _upgrader.RxMsg(msg);
                                }
                                else
                                {
                                    ret = false;
                                }
                                break;

                            default:
                                ret = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.NAME:
                        Name.SetFromPayload(msg.Payload, 0);
                        _emberPlusDevice.UpdateParameter(0, "name", this.Name.Value);
                        break;

                    case NETv2Msg.Cmd.STATUS_EXT:
                        // The main status must be parsed first, because its pending flags trigger
                        // the error and event reads.
                        Status.SetFromPayload(msg.Payload, 0);

                        // Ask for errors or events if there are
                        if (Status.ErrorsPending)
                        {
                            SendCmd_ReadErrors();
                        }

                        if (Status.EventsPending)
                        {
                            SendCmd_ReadEvents();
                        }

                        // Channel records start right after the 2-byte MainStatus and follow
                        // _optCh order. For example, with a TX then an RX channel, the RX record
                        // starts at 2 + TxStatus.PAYLOAD_SIZE, and its length depends on
                        // _isRxStatusExt.
                        int offset = 2;

                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            if (_optCh[i] != null)
                            {
                                _optCh[i].SetStatus(msg.Payload, offset, StreamingNotify);

                                if (_optCh[i].Type == ChType.TX)
                                {
                                    offset += OptChTx.TxStatus.PAYLOAD_SIZE;
                                }
                                else
                                {
                                    if (_isRxStatusExt)
                                    {
                                        offset += OptChRx.RxStatus.PAYLOAD_SIZE_EXT;
                                    }
                                    else
                                    {
                                        offset += OptChRx.RxStatus.PAYLOAD_SIZE;
                                    }
                                }
                            }
                        }

                        break;

                    case NETv2Msg.Cmd.ERRORS:
                        Errors.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.EVENTS:
                        Events.SetFromPayload(msg.Payload, 0);

                        // A power-on event means settings may have changed, so the name, display
                        // and optical power alarm state are read again.
                        if (Events.Codes.Contains(Events.Code.PWR_ON))
                        {
                            BrowseMainUserData();
                        }
                        break;

                    case NETv2Msg.Cmd.CONFIG:
                        DeviceConfig.SetFromPayload(msg.Payload, 0);

                        // Every CONFIG reply discards all existing channel objects and builds them
                        // again from scratch.
                        RxNum = 0;
                        TxNum = 0;

                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            _optCh[i] = null;
                        }

                        // optChIndex packs validated slots to the front. For example, if slot 0 is
                        // not validated and slot 1 is RX, _optCh[0] gets address _ad[2] with
                        // OriginalIndex 1.
                        int optChIndex = 0;
                        Byte address;
                        for (int i = 0; i < FSProc.CHANNELS_NUM; i++)
                        {
                            if (DeviceConfig.Validated[i])
                            {
                                address = _ad[1 + i];
                                switch (DeviceConfig.Type[i])
                                {
                                    case ChType.RX:
                                        {
                                            // Always null here because the list was just cleared,
                                            // so a new channel is created for every validated RX
                                            // or TX slot.
                                            if (_optCh[optChIndex] == null)
                                            {
                                                // Each channel gets its own command sender on the
                                                // shared transport, addressed to that slot.
                                                _optCh[optChIndex] = (OpticalCh)new OptChRx((MFL)_device, address, new NetV2CmdSender(_sender.Sender, address, _endianness))
                                                {
                                                    OriginalIndex = i,
                                                    OpticalChIndex = optChIndex
                                                };
                                            }

                                            RxNum++;
                                            optChIndex++;
                                        }
                                        break;

                                    case ChType.TX:
                                        {
                                            if (_optCh[optChIndex] == null)
                                            {
                                                _optCh[optChIndex] = (OpticalCh)new OptChTx((MFL)_device, address, new NetV2CmdSender(_sender.Sender, address, _endianness))
                                                {
                                                    OriginalIndex = i,
                                                    OpticalChIndex = optChIndex
                                                };
                                                ((OptChTx)_optCh[optChIndex]).IsBPFilterPresent = DeviceConfig.BandPassFilter[i];

                                                // The filter's address is its slot's address shifted
                                                // by CHANNELS_NUM, which matches the range
                                                // HandleRxMsg routes to GetChannelFromBPFAddress.
                                                if (DeviceConfig.BandPassFilter[i])
                                                {
                                                    var optChTx = (OptChTx)_optCh[optChIndex];
                                                    optChTx.IsBPFilterPresent = true;
                                                    byte bpfAdress = _ad[1 + i + CHANNELS_NUM];
                                                    optChTx.BandPassFilter = new BandPassFilter(bpfAdress, new NetV2CmdSender(_sender.Sender, bpfAdress, _endianness), _endianness);
                                                }
                                            }

                                            TxNum++;
                                            optChIndex++;
                                        }
                                        break;
                                }
                            }
                        }

                        ChNum = TxNum + RxNum;

                        // In fast browsing the channel browse starts only now, once the channels
                        // exist, and the WHO read that ExecBrowse held back is sent here.
                        if (_browseData.Browsing && _browseData.Mode == BrowsingMode.Fast)
                        {
                            for (int i = 0; i < CHANNELS_NUM; i++)
                            {
                                if (_optCh[i] != null)
                                {
                                    _optCh[i].Browse(true);
                                }
                            }
                            SendCmd_ReadWho();
                        }

                        // Product command browsing reads only each channel's name, main wavelength
                        // and laser calibration, then sends the WHO read that was deferred.
                        if (_browseData.Browsing && _browseData.Mode == BrowsingMode.ProductCmd)
                        {
                            for (int i = 0; i < CHANNELS_NUM; i++)
                            {
                                if (_optCh[i] != null)
                                {
                                    _optCh[i].SendCmd_ReadName();
                                    _optCh[i].SendCmd_LinkReadMainWavelength();
                                    _optCh[i].SendCmd_LinkReadLaserCalData();
                                }
                            }

                            SendCmd_ReadWho();
                        }                    
                        break;

                    case NETv2Msg.Cmd.DISPLAY:
                        Display.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.TEMP:
                        DeviceTemp.SetFromPayload(msg.Payload, 0);
                        MainTemp = DeviceTemp.Values[0];
                        for (int i = 0; i < CHANNELS_NUM; i++)
                        {
                            if (_optCh[i] != null)
                            {
                                // The lookup uses OriginalIndex, not list position. A channel
                                // built from slot 1 but stored at _optCh[0] reads Values[2].
                                _optCh[i].Temperature = DeviceTemp.Values[1 + _optCh[i].OriginalIndex];
                            }
                        }
                        break;

                    case NETv2Msg.Cmd.V_MONITOR:
                        VoltMonitor.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.OPT_CON:
                        switch (msg.SubCommand)
                        {
                            case NETv2Msg.SubCmd.OPT_CON_READ_FACTORY:
                            case NETv2Msg.SubCmd.OPT_CON_USER:
                            case NETv2Msg.SubCmd.OPT_CON_SEL:
                                OpticalConnectors.SetFromPayload(msg.Payload, 0);
                                break;

                            default:
                                ret = false;
                                break;
                        }
                        break;

                    case NETv2Msg.Cmd.DATE_TIME:
                        DateTime.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.WORK_TIME:
                        WorkTime.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.EV_MEM:
                        AlarmEvents.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.AUTOSTATUS:
                        AutoStatus.SetFromPayload(msg.Payload, 0);
                        break;

                    case NETv2Msg.Cmd.LOCK:
                        // A payload of any other length throws, and HandleRxMsg reports it as
                        // WRONG_PAYLOAD_SIZE.
                        if (msg.PayloadSize == 1)
                        {
                            IsPanelLocked = msg.Payload[0] != 0;
                        }
                        else
                        {
                            throw new MsgPayloadSizeException("Lock: invalid payload data length.");
                        }
                        break;
                        
                    case NETv2Msg.Cmd.BLINK:
                        if (msg.SubCommand == NETv2Msg.SubCmd.BLINK_ACTIVATE)
                        {
                            this.Blinker.SetFromPayload(msg.Payload, 0);
                        }
                        else
                        {
                            ret = false;
                        }
                        break;

                    case NETv2Msg.Cmd.ALARM:
                        if (msg.SubCommand == NETv2Msg.SubCmd.ALARM_ENABLE)
                        {
                            // The enabled flag is decoded starting at payload offset 2.
                            HighOpticalPwrAlarmEnabled.SetFromPayload(msg.Payload, 2);
                        }
                        else
                        {
                            ret = false;
                        }
                        break;
                    
                    default:
                        ret = false;
                        break;
                }
            }
            else
            {
                // Failed responses are reported with ParseError.NONE.
                OnErrorResponse(msg, Msg.ParseError.NONE, null);

                // Exception when device doesn't propperly response to browsing command.
                // Just in case the device doesn't understand a command defined in the aplication
                // make sure to go on during browsing process.
                if (msg.Command == NETv2Msg.Cmd.CONFIG && _browseData.Browsing && _browseData.Mode == BrowsingMode.ProductCmd)
                {
                    SendCmd_ReadWho();
                }
            }

            return ret;
        }

        public void SendCmd_ReadErrors()
        {
            _sender.SendCmd_ReadErrors();
        }

        public void SendCmd_ReadEvents()
        {
            _sender.SendCmd_ReadEvents();
        }

        public void SendCmd_ReadConfig()
        {
            _sender.SendCmd_ReadConfig();
        }

        public void SendCmd_ReadWho()
        {
            _sender.SendCmd_ReadWho();
        }

        public void SendCmd_ReadName()
        {
            _sender.SendCmd_ReadName();
        }

        public void SendCmd_WriteName(string name)
        {
            // Passes the size of the device name field along with the text.
            _sender.SendCmd_WriteName(name, Name.Size);
        }

        public void SendCmd_ReadStatusEx(TxPriorityLevel priority)
        {
            _sender.SendCmd_ReadStatusEx(priority);
        }

        /// <summary>
        /// Convenience overload that uses medium priority.
        /// </summary>
        public void SendCmd_ReadStatusEx()
        {
            _sender.SendCmd_ReadStatusEx(TxPriorityLevel.Medium);
        }

        public void SendCmd_ReadDisplay()
        {
            _sender.SendCmd_ReadDisplay();
        }

        public void SendCmd_WriteDisplay(Byte timeout, Byte contrast)
        {
            _sender.SendCmd_WriteDisplay(timeout, contrast);
        }

        public void SendCmd_WriteMessage(string text)
        {
            _sender.SendCmd_WriteMessage(text);
        }

        public void SendCmd_WriteIp(string ip)
        {
            _sender.SendCmd_WriteIp(ip);
        }

        public void SendCmd_ReadTemp()
        {
            _sender.SendCmd_ReadTemp();
        }

        public void SendCmd_ReadVoltages()
        {
            _sender.SendCmd_ReadVoltages();
        }

        public void SendCmd_ReadOptConnectorFactory(int index)
        {
            // The index is checked only against the upper bound, ConnectorsNum; an index at or
            // above it throws before anything is sent.
            if (index < OpticalConnectors.ConnectorsNum)
            {
                _sender.SendCmd_ReadOptConnectorFactory(index);
            }
            else
            {
                throw new Exception("Invalid connector index.");
            }
        }

        public void SendCmd_ReadOptConnectorUser(int index)
        {
            if (index < OpticalConnectors.ConnectorsNum)
            {
                _sender.SendCmd_ReadOptConnectorUser(index);
            }
            else
            {
                throw new Exception("Invalid connector index.");
            }
        }

        public void SendCmd_WriteOptConnectorUser(int index, OpticalConnDescr.OpticalConnector optConector)
        {
            if (index < OpticalConnectors.ConnectorsNum)
            {
                _sender.SendCmd_WriteOptConnectorUser(index, optConector.Name.Value, optConector.Name.Size, optConector.Attenuation);
            }
            else
            {
                throw new Exception("Invalid connector index.");
            }
        }

        public void SendCmd_ReadOptConnectorIndex(int index)
        {
            if (index < OpticalConnectors.ConnectorsNum)
            {
                _sender.SendCmd_ReadOptConnectorIndex(index);
            }
            else
            {
                throw new Exception("Invalid connector index.");
            }
        }

        public void SendCmd_WriteOptConnectorIndex(int index, bool user)
        {
            if (index < OpticalConnectors.ConnectorsNum)
            {
                _sender.SendCmd_WriteOptConnectorIndex(index, user);
            }
            else
            {
                throw new Exception("Invalid connector index.");
            }
        }

        public void SendCmd_ReadDateTime()
        {
            _sender.SendCmd_ReadDateTime();
        }

        public void SendCmd_WriteDateTime(DeviceDateTime dt)
        {
            _sender.SendCmd_WriteDateTime(dt);
        }

        public void SendCmd_ReadWorkTime()
        {
            _sender.SendCmd_ReadWorkTime();
        }

        public void SendCmd_SaveParam()
        {
            _sender.SendCmd_SaveParam();
        }

        /// <summary>
        /// Saves on the main board first, then on each created channel; null tail slots are
        /// skipped.
        /// </summary>
        public override void SaveAllParameters()
        {
            SendCmd_SaveParam();

            foreach (OpticalCh ch in OpticalChannels)
            {
                if (ch != null)
                    ch.SendCmd_SaveParam();
            }
        }

        public void SendCmd_EvMemRead(EvMem.Type type, int index)
        {
            _sender.SendCmd_EvMemRead(type, index);
        }

        public void SendCmd_EvMemEraseAll(EvMem.Type type)
        {
            _sender.SendCmd_EvMemEraseAll(type);
        }

        public void SendCmd_ReadAutoStatus()
        {
            _sender.SendCmd_ReadAutoStatus();
        }

        /// <summary>
        /// A request to disable auto status is dropped silently when the device is reached through
        /// the slave manager; enabling is always sent.
        /// </summary>
        public void SendCmd_WriteAutoStatus(bool enabled, int ms)
        {
            if (!enabled && _device.IsConnectedThroughSlaveManager)
                return;

            _sender.SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void SendCmd_WriteRemoteLock(bool enabled)
        {
            _sender.SendCmd_WriteRemoteLock(enabled);
        }

        public void SendCmd_ReadRemoteLock()
        {
            _sender.SendCmd_ReadRemoteLock();
        }

        /// <summary>
        /// Does nothing until a WHO reply has shown that the firmware supports the alarm, so this
        /// call before WHO sends nothing.
        /// </summary>
        public void SendCmd_ReadEnableHiOpticalPwr()
        {
            if (IsHighOpticalPwrAlarmSupported)
            {
                _sender.SendCmd_AlarmReadEnabled((Byte)Alarms.OPTICAL_OVERLOAD);
            }
        }

        public void SendCmd_WriteEnableHiOpticalPwr(Boolean enable)
        {
            if (IsHighOpticalPwrAlarmSupported)
            {
                _sender.SendCmd_AlarmWriteEnabled((Byte)Alarms.OPTICAL_OVERLOAD, enable);
            }
        }

        /// <summary>
        /// Shared by fast browsing and by the power-on event handling in DecodeRxMsg.
        /// </summary>
        private void BrowseMainUserData()
        {
            SendCmd_ReadName();
            SendCmd_ReadDisplay();
            SendCmd_ReadEnableHiOpticalPwr();
        }

        /// <summary>
        /// Opens the session with the browse password unless browsing is internal, then queues
        /// reads by mode. The WHO read is sent here only when no later reply handler will send it.
        /// </summary>
        protected override void ExecBrowse()
        {
            var raiseEvt = true;

            if (_browseData.Mode != BrowsingMode.Internal)
            {
                SendCmd_Open(_browseData.Password, "");
            }

            base.ExecBrowse();

            switch (_browseData.Mode)
            {
                case BrowsingMode.Fast:
                    // Without a known product version, fast browsing falls back to Product mode
                    // and goes straight to the WHO read below.
                    if (null == _device.ProductVer)
                    {
                        _browseData.Mode = BrowsingMode.Product;
                    }
                    else
                    {
                        BrowseMainUserData();
 
                        SendCmd_ReadConfig();

                        SendCmd_ReadTemp();
                        SendCmd_ReadVoltages();
                        SendCmd_ReadErrors();
                        SendCmd_ReadRemoteLock();

                        // Reads the factory, user and selected entry for every connector index.
                        for (int i = 0; i < OpticalConnectors.ConnectorsNum; i++)
                        {
                            SendCmd_ReadOptConnectorFactory(i);
                            SendCmd_ReadOptConnectorUser(i);
                            SendCmd_ReadOptConnectorIndex(i);
                        }

                        SendCmd_ReadDateTime();
                        SendCmd_ReadWorkTime();

                        // Reads each alarm record slot one by one.
                        for (int i = 0; i < AlarmEvents.MaxCount; i++)
                        {
                            SendCmd_EvMemRead(AlarmEvents.MemType, i);
                        }

                        // OpticalCh.Browse() is called
                        // after the config resp is received
                        raiseEvt = false;
                    }
                    break;

                case BrowsingMode.ProductCmd:
                    SendCmd_ReadConfig();
                    SendCmd_ReadName();
                    raiseEvt = false;
                    break;

            }

            // True for any mode other than Fast with a product version, and other than ProductCmd.
            if (raiseEvt)
                SendCmd_ReadWho();
        }

        /// <summary>
        /// Public pass-through to the base progress reporting.
        /// </summary>
        public void OnActivity(int percentage, string msg)
        {
            base.OnActivity(percentage, msg);
        }

        protected override void OnNodeOpened(object sender, System.EventArgs e)
        {
            // The remote IP is written only for a direct Ethernet connection, and before the
            // base handler runs.
            if (!_device.IsConnectedThroughSlaveManager)
            {
                if (_device.ConnectionData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.Ethernet)
                {
                    SendCmd_WriteIp(_device.ConnectionData.Eth.RemoteIP.ToString());
                }
            }

            base.OnNodeOpened(sender, e);
        } // OnNodeOpened()

        public IFwUpdater FwUpdateManager => _upgrader;

        public void Blink(bool on)
        {
            this.Blinker.Blink(on);
        }

        public void GetBlink()
        {
            this.Blinker.GetBlink();
        }

        public bool IsBlinkSupportedByTarget => this.Blinker.IsBlinkSupportedByTarget;

        public bool IsBlinking => this.Blinker.IsBlinking;
        
        #region Alarms

        /// <summary>
        /// Fills the shared alarm table once for all instances; it holds a single entry for the
        /// optical overload alarm.
        /// </summary>
        static FSProc()
        {
            AlarmsCollection = new AlarmsCollection
            {
                {
                    (int)Alarms.OPTICAL_OVERLOAD, new Alarm
                    {
                        Code = (int)Alarms.OPTICAL_OVERLOAD,
                        Description = "Optical power overload. Damage may occur"
                    }
                }
            };
        }

        /// <summary>
        /// Unknown codes are logged with the device model and serial number, and an empty string is
        /// returned instead of throwing.
        /// </summary>
        public string GetAlarmDescription(int code)
        {
            if (AlarmsCollection.ContainsKey(code))
            {
                return AlarmsCollection[code].Description;
            }

            Log.AddToLog(String.Format("{0} [{1}] can't find device alarm code {2}.",
                                        WDevice.GetCommercialName(_device.DeviceModel),
                                        _device.Serial.ToString(),
                                        code));
            return "";
        }

        #endregion // Alarms

        /// <summary>
        /// Wraps the raw transport with the main board address _ad[0] and shares it with the
        /// Blinker. Channels created later take the raw transport back out through _sender.Sender,
        /// so this must be set before a CONFIG reply is decoded.
        /// </summary>
        public override Sender Sender {
            set { 
                _sender = new NetV2CmdSender(value, _ad[0], _endianness);
                this.Blinker.Sender = this._sender;
            }
        }

        public Version AppVersion
        {
            get { return _verApp; }
        }

        public List<OpticalCh> OpticalChannels
        {
            get { return _optCh; }
        }

        /// <summary>
        /// Reflects bit 0 of the board word from an extended CONFIG reply; it stays false until one
        /// arrives.
        /// </summary>
        public bool IsBoosterSupportedOnRx
        {
            get
            {
                bool ret = false;
                if (DeviceConfig != null && DeviceConfig.Boards != null)
                {
                    ret = DeviceConfig.Boards.BoosterOnRx;
                }
                return ret;
            }
        }
        
        /// <summary>
        /// Internal filters are shown as their min-max range and external ones as a fixed label. A
        /// band pass filter shows its frequency only when bpFilter is supplied, and otherwise the
        /// description is empty.
        /// </summary>
        internal string GetFilterDescription(Filter filter, BandPassFilter bpFilter = null)
        {
            var description = string.Empty;

            switch (filter)
            {
                case Filter.INT_1:
                    description = $"{DeviceConfig.IntFilter1.MinFreq} - {DeviceConfig.IntFilter1.MaxFreq}";
                    break;

                case Filter.INT_2:
                    description = $"{DeviceConfig.IntFilter2.MinFreq} - {DeviceConfig.IntFilter2.MaxFreq}";
                    break;

                case Filter.BAND_PASS:
                    if (bpFilter != null)
                    {
                        description = $"BPF {bpFilter.Param.FreqMHz} MHz";
                    }
                    break;

                case Filter.EXTERNAL:
                    description = "EXTERNAL";
                    break;

                default:
                    if (bpFilter != null)
                    {
                        // Other filter codes are looked up among the band pass filter's fixed
                        // filters by code; no match leaves the description empty.
                        var fixedFilter = bpFilter.FixedFilters.FirstOrDefault(x => x.Value.Code == (int)filter).Value;
                        if (fixedFilter != null)
                        {
                            description = $"{fixedFilter.MinFreq} - {fixedFilter.MaxFreq}";
                        }
                    }
                    break;
            }

            return description;
        }

        internal string GetBoosterDescription(bool active)
        {
            return active ? "Auto" : "Disabled";
        }

        /// <summary>
        /// Returns 0 when the boost is inactive and -1 when the status is neither a TX nor an RX
        /// status, for example a null status before the first STATUS_EXT.
        /// </summary>
        internal double GetBoosterVoltage(OpticalCh channel)
        {
            if (channel.Status is OptChTx.TxStatus txStatus)
            {
                if (!channel.IsBoostActive)
                    return 0;

                return txStatus.BoostVoltage;
            }
            else if (channel.Status is OptChRx.RxStatus rxStatus)
            {
                if (!channel.IsBoostActive)
                    return 0;

                return rxStatus.BoostVoltage;
            }
            return -1;
        }

        /// <summary>
        /// Same rules as GetBoosterVoltage: 0 when the boost is inactive, -1 for a missing or
        /// unknown status type.
        /// </summary>
        internal double GetBoosterCurrent(OpticalCh channel)
        {
            if (channel.Status is OptChTx.TxStatus txStatus)
            {
                if (!channel.IsBoostActive)
                    return 0;

                return txStatus.BoostCurrent;
            }
            else if (channel.Status is OptChRx.RxStatus rxStatus)
            {
                if (!channel.IsBoostActive)
                    return 0;

                return rxStatus.BoostCurrent;
            }
            return -1;
        }
    }
}
