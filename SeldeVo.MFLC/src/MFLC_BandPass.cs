/*
 * Represents a band-pass filter node. It reads its ID, serial and application version from NETv2
 * replies through the sender passed in at construction. The model taken from the ID string sets
 * how BPInfo sizes and decodes its payload, so the ID reply must be processed before BPInfo can
 * parse anything. WorkingParam holds the current frequency, attenuation and bandwidth.
 * InternalFilter decodes a separate two-value frequency range. Multi-byte fields are read with
 * BitConverter after an optional in-place byte swap chosen by the endianness given to each object.
 */
using System;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;
using static SeldeVo.WDevice;

namespace SeldeVo.MFLC
{
    public class BandPassFilter : Channel
    {
        #region ENUMERATION

        /// <summary>
        /// TBF01 and TBF02 share the value 0, so they compare equal. TBF04 takes the next value, 1.
        /// </summary>
        public enum Model
        {
            Unknown = -1,
            TBF01 = 0,
            TBF02 = 0,
            TBF04,
        }
        #endregion ENUMERATION

        #region PROPERTY

        public ID ID { get; private set; }

        public Serial Serial { get; private set; }

        public Version AppVer { get; private set; }

        public BPInfo Info { get; private set; }

        public WorkingParam Param { get; private set; }

        public Model FilterModel { get; private set; }

        public FixedFilters FixedFilters { get; private set; }

        #endregion PROPERTY

        #region INITIALIZATION

        /// <summary>
        /// The sender is stored in the base channel's _sender field, which the SendCmd methods
        /// below use.
        /// </summary>
        internal BandPassFilter(byte ad, NetV2CmdSender sender, Endianness endianness) : base(ad, endianness)
        {
            this._sender = sender;
            ID = new ID();
            Serial = new Serial();
            Info = new BPInfo(this, endianness);
            Param = new WorkingParam(this, endianness);

            this.FixedFilters = new FixedFilters(endianness);
        }
        #endregion INITIALIZATION

        #region "Methods"

        /// <summary>
        /// Follows the same flow as the fan module's handler: it skips other sources, counts non-OK
        /// replies as handled after reporting them, sends unknown commands to the base, and raises
        /// OnDataChanged for handled replies.
        /// </summary>
        public override bool HandleRxMsg(Msg msg)
        {
            var hasBeenHandle = false;

            if (msg is NETv2Msg nmsg)
            {
                if (nmsg.Header.Source == Address)
                {
                    hasBeenHandle = true;

                    if (nmsg.ResponseCode == NetMsg.RespCode.OK)
                    {
                        switch (nmsg.Command)
                        {
                            // The model must be refreshed on every ID reply because BPInfo parsing
                            // depends on FilterModel.
                            case NETv2Msg.Cmd.ID:
                                ID.SetFromNetv2Payload(nmsg.Payload, 0);
                                AssignModel();
                                break;

                            case NETv2Msg.Cmd.SERIAL:
                                Serial.SetFromPayload(nmsg.Payload, 0);
                                break;
                            case NETv2Msg.Cmd.APPVER:
                                // A shorter APPVER payload is still counted as handled and raises
                                // OnDataChanged, with AppVer left as it was.
                                if (nmsg.Payload.Length >= 3)
                                {
                                    AppVer = Version.CreateFromPayload(false, nmsg.Payload, 0, WDevice.Device.MFLC, true);
                                }
                                break;

                            default:
                                hasBeenHandle = false;
                                break;
                        }

                        if (!hasBeenHandle)
                        {
                            hasBeenHandle = base.HandleRxMsg(nmsg);
                        }

                        if (hasBeenHandle)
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

            return hasBeenHandle;
        }

        /// <summary>
        /// Checks the ID model string for substrings in order. A name containing "TBF02" is mapped
        /// to Model.TBF01, which has the same value. Anything unmatched becomes Unknown.
        /// </summary>
        private void AssignModel()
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

        #region "Commands"

        public void SendCmd_ReadID()
        {
            _sender.SendCmd_ReadID();
        }

        public void SendCmd_ReadSerial()
        {
            _sender.SendCmd_ReadSerial();
        }

        public void SendCmd_ReadAppVer()
        {
            _sender.SendCmd_ReadAppVer();
        }

        #endregion "Commands"
        #endregion "Methods"

        #region CLASS "baseInfo"
        /// <summary>
        /// Holds the owning filter so derived parsers can read its FilterModel during decoding.
        /// </summary>
        public abstract class BaseInfo : DeviceData
        {
            #region VARIABLE
            protected BandPassFilter _owner;
            #endregion VARIABLE

            public BaseInfo(BandPassFilter owner,Endianness endianness) : base(endianness)
            {
                _owner = owner;
            }
        }
        #endregion CLASS "baseInfo"

        #region CLASS "BPInfo"
        /// <summary>
        /// Decodes the filter's info block. Its layout is a validated byte, an EEPROM status byte,
        /// and bandwidth, minimum and maximum frequency as 16-bit values. TBF04 payloads also carry
        /// a fixed-filter count and a name.
        /// </summary>
        public class BPInfo : BaseInfo, ISetFromPayload
        {
            #region CONSTANT
            private const int PAYLOAD_SIZE = 8;
            #endregion CONSTANT

            #region PROPERTY
            public bool Validated { get; private set; }

            public bool E2Verified { get; private set; }

            public bool E2VerifyFailed { get; private set; }

            public bool E2CopiesDiffer { get; private set; }

            public bool E2Uncal { get; private set; }

            public bool E2CRC1Error { get; private set; }

            public bool E2CRC2Error { get; private set; }

            public int BandWidth { get; private set; }

            public int MinFreq { get; private set; }

            public int MaxFreq { get; private set; }

            public bool NotFound { get; private set; }

            public Name Name { get; private set; }

            public int FixedFiltersNum { get; private set; }

            public bool IsTunableFilterAvailable { get; private set; }
            #endregion PROPERTY

            #region INITIALIZATION

            public BPInfo(BandPassFilter owner, Endianness endianness) : base(owner, endianness)
            {
                NotFound = false;
                Name = new Name(10);

                FixedFiltersNum = 0;
            }
            #endregion INITIALIZATION

            #region "ISetFromPayload IMPLEMENTATION"

            public void SetFromPayload(byte[] data, int index)
            {
                //------------------------------------------------------------------
                var expectedPayloadSize = -1;

                // The expected size comes from the model: 8 bytes for TBF01 (and TBF02) and 18 for
                // TBF04. An Unknown model returns at once and leaves every property unchanged.
                switch (_owner.FilterModel)
                {
                    case Model.TBF01:
                        {
                            expectedPayloadSize = PAYLOAD_SIZE;
                            break;
                        }

                    case Model.TBF04:
                        {
                            expectedPayloadSize = 18;
                            break;
                        }

                    default:
                        {
                            return;
                        }
                }


                // A short payload changes only Validated and NotFound. Extra bytes beyond the
                // expected size are allowed.
                if (data.Length - index < expectedPayloadSize) // not equal but less than, as there are also a long range version for this struct that have more elements pointed by this struct.
                {
                    Validated = false;
                    NotFound = true;
                    return;
                }

                //------------------------------------------------------------------
                Validated = (data[index++] != 0);

                // Flags are taken from bits 1 to 6 of the status byte. Bit 0 is not read.
                var byteE2 = data[index++];
                E2Verified = ((byteE2 & 0x02) == 0x02);
                E2VerifyFailed = ((byteE2 & 0x04) == 0x04);
                E2CopiesDiffer = ((byteE2 & 0x08) == 0x08);
                E2Uncal = ((byteE2 & 0x10) == 0x10);
                E2CRC1Error = ((byteE2 & 0x20) == 0x20);
                E2CRC2Error = ((byteE2 & 0x40) == 0x40);

                // The three 16-bit fields are swapped inside the caller's array.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }

                BandWidth = BitConverter.ToUInt16(data, index);
                index += 2;

                MinFreq = BitConverter.ToUInt16(data, index);
                index += 2;

                MaxFreq = BitConverter.ToUInt16(data, index);
                index += 2;

                //Validate the fixed filter.
                ValidateTunableFilter();

                // For TBF04, byte 8 gives the fixed-filter count and the name is parsed starting
                // at byte 9.
                if (_owner.FilterModel == Model.TBF04)
                {
                    FixedFiltersNum = data[index++];
                    Name.SetFromPayload(data, index);
                }

                // An unvalidated block with an all-zero status byte is reported as NotFound. A
                // validated block leaves NotFound as it was.
                if (Validated == false)
                {
                    NotFound = (byteE2 == 0);
                }
            }

            /// <summary>
            /// Uses the same rule as FixedFilter.IsRangeValid, 0 &lt; MinFreq &lt; MaxFreq &lt;
            /// 5000. For example, MinFreq 300 and MaxFreq 300 makes the tunable filter unavailable.
            /// </summary>
            private void ValidateTunableFilter()
            {
                //Lower Frequency is invalid
                if (MinFreq <= 0)
                {
                    IsTunableFilterAvailable = false;
                }

                // Maximum Frequency is invalid
                else if (MaxFreq >= 5000)
                {
                    IsTunableFilterAvailable = false;
                }
                //IF the minimum frequency is larger or equal to the maximum frequency
                //return false as the range is not valid.
                else if (MaxFreq <= MinFreq)
                {
                    IsTunableFilterAvailable = false;
                }
                else
                {
                    IsTunableFilterAvailable = true;
                }
            }

            #endregion "ISetFromPayload IMPLEMENTATION"
        }
        #endregion CLASS "BPInfo"

        #region CLASS "workingParam"
        /// <summary>
        /// Holds the live tuning state. Frequency and attenuation come from one 3-byte payload, and
        /// bandwidth comes from a separate 2-byte payload.
        /// </summary>
        public class WorkingParam : BaseInfo, ISetFromPayload
        {
            #region CONSTANT
            private const int PAYLOAD_SIZE = 3;
            #endregion CONSTANT

            #region PROPERTY

            public int FreqMHz { get; private set; }

            public double Attenuation { get; private set; }

            public int Bandwidth { get; internal set; }

            #endregion PROPERTY
            #region INITIALIZATION

            public WorkingParam(BandPassFilter owner, Endianness endianness) : base(owner, endianness)
            {
            }
            #endregion INITIALIZATION

            #region "ISetFromNodeStatus IMPLEMENTATION"

            public void SetFromPayload(byte[] data, int index)
            {
                if (data == null)
                {

                    throw new MsgPayloadSizeException("BandPass: null payload data.");
                }

                if (data.Length - index < PAYLOAD_SIZE)
                {

                    throw new MsgPayloadSizeException("BandPass: invalid payload data length.");
                }

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                }

                FreqMHz = BitConverter.ToUInt16(data, index);
                // The attenuation byte is unsigned tenths of a dB, so 25 gives 2.5. FixedFilters
                // reads the same kind of byte as signed.
                Attenuation = (double)data[index + 2] / 10.0;
            }

            /// <summary>
            /// Parses only a 16-bit bandwidth at index. Like the frequency field, it is
            /// byte-swapped in place when needed.
            /// </summary>
            public void SetBandwidthFromPayload(byte[] data, int index)
            {
                if (data == null)
                {

                    throw new MsgPayloadSizeException("BandPass: null payload data.");
                }

                if (data.Length - index < 2)
                {

                    throw new MsgPayloadSizeException("BandPass: invalid payload data length.");
                }

                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                }

                Bandwidth = BitConverter.ToUInt16(data, index);
            }

            #endregion "ISetFromNodeStatus IMPLEMENTATION"
        }
        #endregion CLASS "workingParam"
    }


    /// <summary>
    /// Decodes a 4-byte frequency range: MinFreq followed by MaxFreq.
    /// </summary>
    public class InternalFilter : DeviceData, ISetFromPayload
    {
        #region "CONSTANT"
        internal const int PAYLOAD_SIZE = 4;
        #endregion

        #region "Properties"

        public int MinFreq { get; internal set; }

        public int MaxFreq { get; internal set; }

        #endregion
        #region "Initialization"

        public InternalFilter(Endianness endianness) : base(endianness)
        {
        }
        #endregion

        #region "ISetFromPayload implementation"

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {

                throw new MsgPayloadSizeException("MainStatus: null payload data.");
            }

            if (data.Length - index < PAYLOAD_SIZE)
            {

                throw new MsgPayloadSizeException("MainStatus: invalid payload data length.");
            }

            // index is passed by ref, so the helper can move it past the value it reads and the
            // second call reads the next two bytes.
            MinFreq = this.ExtractUInt16(data, ref index);

            MaxFreq = this.ExtractUInt16(data, ref index);
        }

        #endregion
    }
}
