/*
 * Models a band-pass filter channel on the device network. BandPassFilter takes replies sent from
 * its own bus address, fills in its ID, serial and application version, and derives FilterModel
 * from the model string. BPInfo picks its expected payload size from the owner's FilterModel, so
 * the ID reply must be handled before info payloads are decoded. FixedFilters keeps a table of
 * preset filters keyed by slot id, built one payload at a time and searchable by activation code.
 * Multi-byte fields are 16-bit unsigned values. When the configured endianness needs it, they are
 * byte-swapped in place in the caller's buffer.
 */
using System;
using Norberio;
using static Norberio.Physical.CommMgr;
using static SeldeVo.WDevice;

namespace SeldeVo.MFL
{
    using Common = Norberio.Common;

    public class FixedFilter
    {
        public int MinFreq { get; internal set; }
        public int MaxFreq { get; internal set; }
        public double Attenuation { get; internal set; }
        public int Code { get; internal set; } //サービス用のモードデータを作成するアクティベーションコード

        /// <summary>
        /// Accepts a range only when MinFreq is above 0, MaxFreq is below 5000 and MinFreq is
        /// strictly less than MaxFreq; for example 100..4999 passes, while 0..0, 100..100 and
        /// 100..5000 each fail.
        /// </summary>
        public bool IsRangeValid()
        {
            //仕様書では下記のみチェックしているが、Pro Tool 2.0.9では不正なデータを受信した場合に
            //Min=MAX =0 にしているので、MinFreq と MaxFreq も比較してゼロの場合もStackしないように変更
            if (MinFreq <= 0) return false;
            if (MaxFreq >= 5000) return false;
            if (MinFreq >= MaxFreq) return false;
            return true;
        }
    }

    /// <summary>
    /// Preset filters keyed by the slot id byte of each payload; an entry with an out-of-range id
    /// or an invalid frequency range is never stored.
    /// </summary>
    public class FixedFilters : System.Collections.Generic.Dictionary<int, FixedFilter>, ISetFromPayload
    {
        protected WDevice.Endianness _endianness;

        /// <summary>
        /// Number of slots that are accepted; ids at or above this value are ignored, so while it
        /// stays at its initial 0 every payload is dropped.
        /// </summary>
        internal int Num { get; set; }

        public FixedFilters(WDevice.Endianness endianness)
        {
            _endianness = endianness;
            Num = 0;
        }

        /// <summary>
        /// Linear search over the stored filters that returns the first one whose Code matches, in
        /// dictionary enumeration order, or null when none matches.
        /// </summary>
        public FixedFilter GetFromActivationCode(int code)
        {
            foreach (var f in Values)
            {
                if (f.Code == code) return f;
            }
            return null;
        }

        /// <summary>
        /// Reads seven bytes from index: the slot id, the activation code, the min and max
        /// frequency as 16-bit unsigned values, and the attenuation; a later payload with the same
        /// id replaces the stored entry.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            int id = data[index++];
            if (id >= Num) return;

            var filter = new FixedFilter();
            // The code byte is read as signed, so 0xFF becomes -1 rather than 255.
            filter.Code = (sbyte)data[index++];
            // The swap happens in place, so the caller's buffer is left with these two fields
            // reordered.
            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index + 0, 2);//Min freq.
                Array.Reverse(data, index + 2, 2);//Max freq.
            }
            filter.MinFreq = BitConverter.ToUInt16(data, index);
            index += 2;
            filter.MaxFreq = BitConverter.ToUInt16(data, index);
            index += 2;
            // Attenuation is a signed byte in tenths; for example 0xF6 is -10, which gives -1.0.
            filter.Attenuation = Math.Round(((sbyte)data[index]) / 10.0, 1);

            //仕様書にはないが、不正なレンジの場合はEntryを作成しない
            if (!filter.IsRangeValid()) return;
           
            //上書き対応
            if (ContainsKey(id)) this[id] = filter;
            else Add(id, filter);
        }
    }

    /// <summary>
    /// One filter unit on the bus, holding the data decoded from its replies and passing read
    /// requests to the shared command sender.
    /// </summary>
    public class BandPassFilter : Channel
    {
        /// <summary>
        /// TBF02 has the same value as TBF01, so the two cannot be told apart once assigned, and
        /// both use the 8-byte info layout.
        /// </summary>
        public enum Model
        {
            Unknown = -1,
            TBF01 = 0,
            TBF02 = 0, //同じ番号を使う
            TBF04 = 1,
        }

        public ID ID { get; private set; }
        public Serial Serial { get; private set; }
        public Version AppVer { get; private set; }
        public BPInfo Info { get; private set; }
        public WorkingParam Param { get; private set; }
        public Model FilterModel { get; private set; }

        public FixedFilters FixedFilters { get; private set; }


        /// <summary>
        /// The nested data objects get this instance as their owner so that BPInfo can read
        /// FilterModel when it decodes.
        /// </summary>
        internal BandPassFilter(byte ad, NetV2CmdSender sender, WDevice.Endianness endianness)
            : base(ad, endianness)
        {
            _sender = sender;
            ID = new ID();
            Serial = new Serial();
            Info = new BPInfo(this, endianness);
            Param = new WorkingParam(this, endianness);
            FixedFilters = new FixedFilters(endianness);
        }

        /// <summary>
        /// Claims every message whose source matches this channel's address and returns true for
        /// it, including error responses, which go to OnErrorResponse; messages from other sources
        /// return false and are left untouched.
        /// </summary>
        public override bool HandleRxMsg(Norberio.Protocol.Msg msg)
        {
            bool retv = false;
            var netMsg = msg as Norberio.Protocol.NETv2Msg;
            if (netMsg.Header.Source == Address)
            {
                retv = true;
                if (netMsg.ResponseCode == Norberio.Protocol.NetMsg.RespCode.OK)
                {
                    switch (netMsg.Command)
                    {
                        case Norberio.Protocol.NETv2Msg.Cmd.ID:
                            ID.SetFromNetv2Payload(netMsg.Payload, 0);
                            AssignModel(); //型番を取得後にモデルを判別
                            break;
                        case Norberio.Protocol.NETv2Msg.Cmd.SERIAL:
                            Serial.SetFromPayload(netMsg.Payload, 0);
                            break;
                        case Norberio.Protocol.NETv2Msg.Cmd.APPVER:
                            // A payload shorter than 3 bytes leaves AppVer unchanged but still
                            // counts as handled and raises OnDataChanged.
                            if (netMsg.Payload.Length >= 3)
                            {
                                AppVer = Version.CreateFromPayload(false, netMsg.Payload, 0, WDevice.Device.BandPass, true, 0);
                            }
                            break;
                        default:
                            retv = false;
                            break;
                    }


                    if (!retv)
                        retv = base.HandleRxMsg(netMsg); //コマンドを処理できなければ親クラスに投げてみる

                    // Listeners are notified only when this class or the base class handled the
                    // command.
                    if (retv)
                        OnDataChanged((byte)netMsg.Command, (byte)netMsg.SubCommand);

                }
                else
                {
                    OnErrorResponse(netMsg, Norberio.Protocol.Msg.ParseError.NONE, null);
                }
            }
            return retv;
        }

        /// <summary>
        /// The substring checks run in order, so a model string that contains both TBF01 and TBF04
        /// resolves to TBF01, and TBF02 maps to the same value as TBF01.
        /// </summary>
        void AssignModel()
        {
            if (ID.Model.Contains("TBF01"))
            {
                FilterModel = Model.TBF01;
            }
            else if (ID.Model.Contains("TBF02"))
            {
                FilterModel = Model.TBF01;
            }
            else if (ID.Model.Contains("TBF04"))
            {
                FilterModel = Model.TBF04;
            }
            else
            {
                FilterModel = Model.Unknown;
            }
        }

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            // Serial reads are queued at high transmit priority, while the ID and version reads
            // pass no priority.
            _sender.SendCmd_ReadSerial(Norberio.Physical.CommMgr.TxPriorityLevel.High);
        }

        public void SendCmd_ReadAppVer()
        {
            _sender.SendCmd_ReadAppVer();
        }

        #region --- nested classes ---
        public abstract class BaseInfo : DeviceData
        {
            protected BandPassFilter _owner;

            public BaseInfo(BandPassFilter owner, Endianness endianness) : base(endianness)
            {
                _owner = owner;
            }
        }

        /// <summary>
        /// Status and tunable-range block whose size depends on the model: 8 bytes for TBF01, or 18
        /// for TBF04, which appends a fixed-filter count byte and a name.
        /// </summary>
        public class BPInfo : BaseInfo, ISetFromPayload
        {
            const int PAYLOAD_SIZE = 8;

            public bool Validated { get; private set; }

            //internal E2 Status
            public bool E2Verified { get; private set; }
            public bool E2VerifyFailed { get; private set; }
            public bool E2CopiesDiffer { get; private set; }
            public bool E2Uncal { get; private set; }
            public bool E2CRC1Error { get; private set; }
            public bool E2CRC2Error { get; private set; }

            //Tunable Filter
            public int BandWidth { get; private set; }
            public int MinFreq { get; private set; }
            public int MaxFreq { get; private set; }

            public bool NotFound { get; private set; }

            public Name Name { get; private set; }
            public int FixedFiltersNum { get; private set; }

            public bool IsTunableFilterAvailable { get; private set; }

            public BPInfo(BandPassFilter owner, Endianness endianness) : base(owner, endianness)
            {
                NotFound = false;
                Name = new Name(10);
                FixedFiltersNum = 0;
            }

            public void SetFromPayload(byte[] data, int index)
            {

                int payloadSize = 0;
                // Before any ID reply, FilterModel holds its default value 0, which is TBF01, so
                // the 8-byte layout applies; Unknown returns without changing any property.
                switch (_owner.FilterModel)
                {
                    case Model.TBF01:
                        payloadSize = PAYLOAD_SIZE;
                        break;
                    case Model.TBF04:
                        payloadSize = 8 + 1 + 9;
                        break;
                    default:
                        return;

                }

                if (data.Length - index < payloadSize) //loggerがファイヤーウォールから転送するデータはTBF01向けペイロードサイズ(8byte)
                {
                    // A short payload marks the device as not found instead of throwing.
                    Validated = false;
                    NotFound = true;
                    return;
                }

                Validated = (data[index++] != 0);
                // Status bits 0x02 to 0x40 map to the E2 flags, and bit 0x01 is not read; for
                // example 0x12 sets E2Verified and E2Uncal.
                byte stat = data[index++];
                E2Verified = (stat & 0x02) == 0x02;
                E2VerifyFailed = (stat & 0x04) == 0x04;
                E2CopiesDiffer = (stat & 0x08) == 0x08;
                E2Uncal = (stat & 0x10) == 0x10;
                E2CRC1Error = (stat & 0x20) == 0x20;
                E2CRC2Error = (stat & 0x40) == 0x40;
                // The three 16-bit fields are swapped in place in the caller's buffer.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 0, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }
                BandWidth = BitConverter.ToUInt16(data, index);
                index += 2;
                MinFreq = BitConverter.ToUInt16(data, index);
                index += 2;
                MaxFreq = BitConverter.ToUInt16(data, index);
                index += 2;
                ValidateTunableFilter();

                //Fixed Filter version
                if (_owner.FilterModel == Model.TBF04)
                {
                    // For TBF04, one count byte follows the frequency fields and the name starts
                    // directly after it.
                    FixedFiltersNum = data[index++];
                    Name.SetFromPayload(data, index);
                }


                // NotFound changes here only when Validated is false, and it becomes true only if
                // the status byte is also 0; a validated reply keeps the previous NotFound value.
                if (!Validated)
                {
                    NotFound = (stat == 0);
                }
            }

            /// <summary>
            /// Uses the same bounds as FixedFilter.IsRangeValid, so for example 200..200 or 0..300
            /// makes the tunable filter unavailable.
            /// </summary>
            void ValidateTunableFilter()
            {
                if (MinFreq <= 0)
                {
                    IsTunableFilterAvailable = false;
                    return;
                }
                if (MaxFreq >= 5000)
                {
                    IsTunableFilterAvailable = false;
                    return;
                }

                if (MaxFreq <= MinFreq)
                {
                    IsTunableFilterAvailable = false;
                    return;
                }
                IsTunableFilterAvailable = true;
            }
        }

        /// <summary>
        /// Current operating point: the frequency and attenuation come from one payload, and the
        /// bandwidth from a separate one.
        /// </summary>
        public class WorkingParam : BaseInfo, ISetFromPayload
        {
            const int PAYLOAD_SIZE = 3;

            public int FreqMHz { get; private set; }
            public double Attenuation { get; private set; }

            public int Bandwidth { get; internal set; }

            public WorkingParam(BandPassFilter owner, Endianness endianness) : base(owner, endianness)
            {
            }
            /// <summary>
            /// Needs 3 bytes: a 16-bit frequency and an unsigned attenuation byte in tenths, so 25
            /// gives 2.5; null or short data throws instead of being ignored.
            /// </summary>
            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null) throw new Common.Exceptions.MsgPayloadSizeException("BandPass: null payload data.");
                if (data.Length - index < PAYLOAD_SIZE) throw new Common.Exceptions.MsgPayloadSizeException("BandPass: invalid payload data length.");
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                }
                this.FreqMHz = BitConverter.ToUInt16(data, index);
                this.Attenuation = data[index + 2] / 10.0;
            }
            /// <summary>
            /// Reads a single 16-bit bandwidth, swapping it in place first when the endianness
            /// needs it.
            /// </summary>
            public void SetBandwidthFromPayload(byte[] data, int index)
            {
                if (data == null) throw new Common.Exceptions.MsgPayloadSizeException("BandPass: null payload data.");
                if (data.Length - index < 2) throw new Common.Exceptions.MsgPayloadSizeException("BandPass: invalid payload data length.");
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                }
                this.Bandwidth = BitConverter.ToUInt16(data, index);
            }
        }
        #endregion --nested classes--
    }
}
