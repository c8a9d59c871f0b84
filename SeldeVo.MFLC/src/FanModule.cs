/*
 * Represents one fan-module node on the bus. It sends read requests through the channel's command
 * sender and parses the matching NETv2 replies into ID, serial, configuration, version, status and
 * hardware-option objects. HandleRxMsg receives every incoming message and acts only on those
 * whose source equals this channel's Address. It dispatches on the command code to the nested
 * parsers, passes unknown commands to the base channel, and raises OnDataChanged once a reply is
 * consumed. The parser objects are created once in the constructor and then updated in place on
 * each reply. FansCount comes from the model string in the ID reply, so it stays at its previous
 * value (0 at start) until an ID reply for a recognised model arrives.
 */
using System.Collections.Generic;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using static SeldeVo.WDevice;

namespace SeldeVo.MFLC
{
    public class FanModule : Channel
    {
        #region CONSTANT

        /// <summary>
        /// Number of hardware-option slots. HwOptions is pre-filled to this size, and both the read
        /// command and the reply handler reject indexes that are not below it.
        /// </summary>
        public const int HW_OPT_NUM = 16;

        #endregion CONSTANT

        #region ENUM

        public enum FanType
        {
            SanyoSanace40LowS = 0,
            SanyoSanace40HighS = 1,
            SunonLowS = 2,
            SunonHighS = 3,
        }

        public enum FanStatus
        {
            Stopped = 0,
            Running = 1,
            IncDuty = 2,
            Alarm = 3,
        }

        /// <summary>
        /// Positional indexes into StatusData.Fans, in the order the constructor adds the entries.
        /// FAN_COUNT equals 7, the number of entries.
        /// </summary>
        public enum FanIndex
        {
            FAN_IN_1 = 0,
            FAN_IN_2,
            FAN_IN_3,

            FAN_OUT_1,
            FAN_OUT_2,
            FAN_OUT_3,

            FAN_FRONT_PANEL,

            FAN_COUNT,
        }
        #endregion ENUM

        #region PROPERTY

        public ID ID { get; private set; }

        public Serial Serial { get; private set; }

        public ConfigData Config { get; private set; }

        public Version ProdVer { get; private set; }

        public Version AppVer { get; private set; }

        public Version BLVer { get; private set; }

        public StatusData Status { get; private set; }

        public List<HwOption> HwOptions { get; private set; }

        /// <summary>
        /// Set only by an ID reply whose model is recognised. 6 for MFLCB6_FM, 7 for MFLCB6_FM_SDI
        /// and MFLCB6_FM_SDI_BB. Any other model leaves the earlier value untouched.
        /// </summary>
        public int FansCount { get; private set; }

        #endregion PROPERTY

        #region INITIALIZATION

        public FanModule(byte ad, Endianness endianness) : base(ad, endianness)
        {
            ID = new ID();
            Serial = new Serial();
            Config = new ConfigData(endianness);
            Status = new StatusData(endianness);
            HwOptions = new List<HwOption>();

            // Pre-allocates every slot so a HW_OPT reply can write to HwOptions[index] directly,
            // without growing the list.
            for (int i = 0; i < HW_OPT_NUM; i++)
            {
                HwOptions.Add(new HwOption());
            }
        }
        #endregion INITIALIZATION

        #region "Methods"

        /// <summary>
        /// Returns false for non-NETv2 messages and for messages from another address. A reply with
        /// a non-OK response code is counted as handled: it is reported through OnErrorResponse and
        /// does not raise OnDataChanged. Parse exceptions from the nested SetFromPayload calls are
        /// not caught here, so they propagate to the caller.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            bool bHandled = false;

            if (msg is NETv2Msg nmsg)
            {
                if (nmsg.Header.Source == Address)
                {
                    bHandled = true;

                    if (nmsg.ResponseCode == NetMsg.RespCode.OK)
                    {
                        switch (nmsg.Command)
                        {
                            case NETv2Msg.Cmd.ID:
                                ID.SetFromNetv2Payload(nmsg.Payload, 0);

                                // Trailing padding is stripped from the model name before lookup.
                                // Any model not matched below leaves FansCount unchanged.
                                switch (WDevice.GetDeviceModelFromName(ID.Model.TrimEnd()))
                                {
                                    case Device.MFLCB6_FM:
                                        FansCount = 6;
                                        break;

                                    case Device.MFLCB6_FM_SDI:
                                    case Device.MFLCB6_FM_SDI_BB:
                                        FansCount = 7;
                                        break;
                                }
                                break;

                            case NETv2Msg.Cmd.SERIAL:
                                Serial.SetFromPayload(nmsg.Payload, 0);
                                break;

                            case NETv2Msg.Cmd.CONFIG:
                                Config.SetFromPayload(nmsg.Payload, 0);
                                break;

                            case NETv2Msg.Cmd.APPVER:
                                // One APPVER payload carries two versions: the product version
                                // starting at byte 0 and the application version starting at byte
                                // 4.
                                ProdVer = Version.CreateFromPayload(false, nmsg.Payload, 0, WDevice.Device.MFLCB6_FM, true);
                                AppVer = Version.CreateFromPayload(false, nmsg.Payload, 4, WDevice.Device.MFLCB6_FM);
                                break;

                            case NETv2Msg.Cmd.BOOTVER:
                                BLVer = Version.CreateFromPayload(true, nmsg.Payload, 0, WDevice.Device.MFLCB6_FM);
                                break;

                            case NETv2Msg.Cmd.STATUS:
                                Status.SetFromPayload(nmsg.Payload, 0);
                                break;

                            // The HW_OPT payload carries the slot number in byte 1, and the option
                            // data is parsed starting at that same byte 1. For example, payload[1]
                            // = 3 updates HwOptions[3]. A value of 16 or more throws
                            // MsgPayloadDataException.
                            case NETv2Msg.Cmd.HW_OPT:
                                if (nmsg.PayloadSize > 1)
                                {
                                    int index = nmsg.Payload[1];

                                    if (index < HW_OPT_NUM)
                                    {
                                        HwOptions[index].SetFromPayload(nmsg.Payload, 1);
                                    }
                                    else
                                    {
                                        throw new MsgPayloadDataException("HwOpt: invalid option index.");
                                    }
                                }
                                else
                                {
                                    throw new MsgPayloadSizeException("HwOpt: invalid payload length.");
                                }
                                break;

                            default:
                                bHandled = false;
                                break;
                        }

                        // Commands not handled above are offered to the base channel.
                        // OnDataChanged fires for whichever of the two handled the message.
                        if (!bHandled)
                        {
                            bHandled = base.HandleRxMsg(nmsg);
                        }

                        if (bHandled)
                        {
                            OnDataChanged((byte)nmsg.Command, (byte)nmsg.SubCommand);
                        }
                    }
                    else
                    {
                        OnErrorResponse(nmsg, Msg.ParseError.NONE, null);
                    }
                }
            }
            return bHandled;
        }

        #region "Commands"

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            _sender.SendCmd_ReadSerial();
        }

        /// <summary>
        /// Config, boot-version, status and hardware-option reads exist only on NetV2CmdSender.
        /// These methods cast _sender, so a sender of another type fails with InvalidCastException.
        /// </summary>
        public void SendCmd_ReadConfig()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadConfig();
        }

        public void SendCmd_ReadAppVer()
        {
            _sender.SendCmd_ReadAppVer();
        }

        public void SendCmd_ReadBlVer()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadBlVer();
        }

        /// <summary>
        /// Status polling is queued at low transmit priority.
        /// </summary>
        public void SendCmd_ReadStatus()
        {
            ((NetV2CmdSender)_sender).SendCmd_ReadStatus(CommMgr.TxPriorityLevel.Low);
        }

        /// <summary>
        /// The upper-bound check mirrors the reply handler, so only slots 0 to HW_OPT_NUM - 1 are
        /// requested. Larger values throw InvalidParamException before anything is sent.
        /// </summary>
        public void SendCmd_ReadHwOpt(int index)
        {
            if (index < HW_OPT_NUM)
            {
                ((NetV2CmdSender)_sender).SendCmd_ReadHwOpt(index);
            }
            else
            {
                throw new InvalidParamException("Invalid HwOpt index.");
            }
        }

        #endregion "Commands"
        #endregion "Methods"

        #region CLASS "FanData"
        /// <summary>
        /// Per-fan state. Status and Duty are written by StatusData.SetFromPayload. Name is fixed
        /// when StatusData is constructed.
        /// </summary>
        public class FanData
        {
            public FanStatus Status { get; internal set; }
            public int Duty { get; internal set; }
            public string Name { get; internal set; }
        }
        #endregion CLASS "FanData"

        #region CLASS "StatusData"
        /// <summary>
        /// Decodes the STATUS payload in this layout: byte 0 unused here, bytes 1 and 2 signed
        /// temperatures, bytes 3 and 4 packed 2-bit fan states, byte 5 alarm flags, then one raw
        /// duty byte per fan starting at byte 6.
        /// </summary>
        public class StatusData : DeviceData, ISetFromPayload
        {
            #region CONSTANT

            internal const int PAYLOAD_SIZE = 12;

            #endregion CONSTANT

            #region PROPERTY

            /// <summary>
            /// Always holds seven entries, in FanIndex order. The constructor adds them and parsing
            /// only updates them.
            /// </summary>
            public List<FanData> Fans;

            //For backward compatibility
            public int TempIn { get; internal set; }
            public int TempOut { get; internal set; }

            public bool OverTempAlarm { get; private set; }
            public bool DeltaTempAlarm { get; private set; }
            public bool TempSensInAlarm { get; private set; }
            public bool TempSensOutAlarm { get; private set; }
            public bool TempExtSupplyAlarm { get; private set; }

            #endregion PROPERTY

            #region INITIALIZATION

            public StatusData(Endianness endianness) : base(endianness)
            {
                Fans = new List<FanData>();

                Fans.Add(new FanData() { Name = "FanIn_1" });
                Fans.Add(new FanData() { Name = "FanIn_2" });
                Fans.Add(new FanData() { Name = "FanIn_3" });
                Fans.Add(new FanData() { Name = "FanOut_1" });
                Fans.Add(new FanData() { Name = "FanOut_2" });
                Fans.Add(new FanData() { Name = "FanOut_3" });
                Fans.Add(new FanData() { Name = "FanFrontPanel" });
            }
            #endregion INITIALIZATION

            #region ISetFromPayload implementation

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {

                    throw new MsgPayloadSizeException("Fan StatusData: null payload data.");
                }

                if (data.Length - index < PAYLOAD_SIZE)
                {

                    throw new MsgPayloadSizeException("Fan StatusData: invalid payload data length.");
                }

                // A remaining length of exactly 12 bytes means six duty bytes (offsets 6 to 11).
                // Anything longer means seven (offsets 6 to 12). Shorter payloads have already
                // been rejected above.
                var totalFans = (data.Length - index) == PAYLOAD_SIZE ? 6 : 7;

                var time = (data[index]);

                // The bytes are cast to sbyte so readings above 127 become negative. For example,
                // 0xF6 gives -10.
                TempIn = (sbyte)data[index + 1];
                TempOut = (sbyte)data[index + 2];

                ushort b = 0;
                // BitConverter reads in host byte order. The endianness given to the constructor
                // plays no part in this field.
                b = System.BitConverter.ToUInt16(data, index + 3);

                // Each fan uses two bits, fan 0 in the lowest pair. For example, b = 0x0009 gives
                // fan 0 = 1 (Running) and fan 1 = 2 (IncDuty). All seven states are decoded
                // whatever totalFans is.
                Fans[0].Status = (FanStatus)(b & 0x03);
                Fans[1].Status = (FanStatus)((b & 0x0C) >> 2);
                Fans[2].Status = (FanStatus)((b & 0x30) >> 4);
                Fans[3].Status = (FanStatus)((b & 0xC0) >> 6);
                Fans[4].Status = (FanStatus)((b & 0x300) >> 8);
                Fans[5].Status = (FanStatus)((b & 0xC00) >> 0x0A);
                Fans[6].Status = (FanStatus)((b & 0x3000) >> 0x0C);

                byte c = data[index + 5];

                // Alarm flags come from bits 0 to 4 of byte 5. Higher bits are ignored.
                OverTempAlarm = (c & 0x01) != 0;
                DeltaTempAlarm = (c & 0x02) != 0;
                TempSensInAlarm = (c & 0x04) != 0;
                TempSensOutAlarm = (c & 0x08) != 0;
                TempExtSupplyAlarm = (c & 0x10) != 0;

                // Only the first totalFans entries get a new duty. In a 6-fan payload the seventh
                // fan keeps its earlier Duty value.
                for (var i = 0; i < totalFans; i++)
                {
                    //Get Raw Duty       
                    Fans[i].Duty = data[index + 6 + i];
                }

            }
        }
        #endregion

        #endregion CLASS "StatusData"

        #region CLASS "HwOption"
        /// <summary>
        /// One hardware-option slot. The payload needs at least 20 bytes from index: an ID parsed
        /// at index and a serial parsed at index + 10.
        /// </summary>
        public class HwOption : ISetFromPayload
        {
            #region CONSTANT

            internal const int PAYLOAD_SIZE = 20;

            #endregion CONSTANT

            #region PROPERTY

            public ID ID { get; internal set; }

            public Serial Serial { get; internal set; }

            #endregion PROPERTY

            #region INITIALIZATION

            public HwOption()
            {
                ID = new ID();
                Serial = new Serial();
            }
            #endregion INITIALIZATION

            #region "ISetFromNodeStatus IMPLEMENTATION"

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {

                    throw new MsgPayloadSizeException("HwOption: null payload data.");
                }

                // Shorter payloads throw before either ID or Serial is touched, so a rejected
                // reply leaves both unchanged.
                if (data.Length - index < PAYLOAD_SIZE)
                {

                    throw new MsgPayloadSizeException("HwOption: invalid payload data length.");
                }

                ID.SetFromNetv2Payload(data, index);

                Serial.SetFromPayload(data, index + 10);
            }

            #endregion "ISetFromNodeStatus IMPLEMENTATION"

        }
        #endregion CLASS "HwOption"

        #region CLASS "ConfigData"
        /// <summary>
        /// Decodes the 4-byte CONFIG payload: sensor board id, fan type, then a 16-bit flag word.
        /// </summary>
        public class ConfigData : DeviceData, ISetFromPayload
        {
            #region CONSTANT

            internal const int PAYLOAD_SIZE = 4;

            #endregion CONSTANT

            public byte TempSensBoardId { get; private set; }

            public FanType FanType { get; private set; }

            public bool Comb1 { get; private set; }

            public bool Comb2 { get; private set; }

            public bool RfFilter1 { get; private set; }

            public bool RfFilter2 { get; private set; }

            #region INITIALIZATION

            public ConfigData(Endianness endianness) : base(endianness)
            {
            }
            #endregion INITIALIZATION

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {
                    throw new MsgPayloadSizeException("ConfigData: null payload data.");
                }

                if (data.Length - index < PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("ConfigData: invalid payload data length.");
                }

                TempSensBoardId = data[index];

                // The byte is cast straight to FanType. Values outside 0 to 3 are kept as unnamed
                // enum values.
                FanType = (FanType)data[index + 1];

                // The flag word is read in host byte order. Only its bits 0 to 3 are used: bit 0
                // sets Comb1, bit 1 Comb2, bit 2 RfFilter1 and bit 3 RfFilter2.
                ushort u = System.BitConverter.ToUInt16(data, index + 2);

                Comb1 = ((u & 0x01) != 0);
                Comb2 = ((u & 0x02) != 0);
                RfFilter1 = ((u & 0x04) != 0);
                RfFilter2 = ((u & 0x08) != 0);

            }
        }
        #endregion CLASS "ConfigData"
    }
}
