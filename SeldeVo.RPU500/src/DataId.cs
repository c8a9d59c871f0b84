/*
 * Holds numeric parameter ids and the parsers that turn device payload bytes into typed status,
 * configuration, power and option objects. Each parser is built with an endianness and fills its
 * properties through SetFromPayload, reading the buffer forward from a start index. Multi-byte
 * fields are read either through the DeviceData Extract helpers or through BitConverter after an
 * in-place Array.Reverse chosen by WDevice.NeedArrayReverse. Config, RxConfig and PwrProfile build
 * FreqRange objects from the same buffer. PowerTable can also write its values back to bytes in
 * device order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Norberio.Common;

namespace SeldeVo.RPU500
{

        /// <summary>
        /// Constant-only container of parameter ids, grouped by domain. The nested Config class
        /// here is a separate type from the top-level Config parser further down.
        /// </summary>
        public class DataId
        {
            public class UserBasic
            {
                /// <summary>
                /// Domain of the parameters below; DataId.Config uses domain 10 instead.
                /// </summary>
                public const int DOMAIN_ID = 0;

                /// <summary>
                /// The parameters are numbered in separate blocks: 0 to 20, from 1024 (0x400), from
                /// 2048 (0x800), from 3072 (0xC00), and the receiver block 0x0a00 to 0x0d48.
                /// </summary>
                public const int NAME = 0;
                public const int TALK_BTN_MODE = 1;
                public const int LAZY1_BTN_MODE = 2;
                public const int LAZY2_BTN_MODE = 3;
                public const int LAZY3_BTN_MODE = 4;
                public const int FN_BTN_MODE = 5;
                public const int MIC_GAIN = 6;
                public const int AUX_GAIN = 7;
                public const int AUX_CONN = 9;
                public const int IN_MIX = 10;
                public const int DPY_BR = 11;
                public const int DPY_LOW_TIMEOUT = 12;
                public const int DPY_OFF_TIMEOUT = 13;
                public const int PHANTOM = 14;
                public const int LIMITER = 15;
                public const int SERVICE_MODE = 16;
                public const int BATTERY_DATA = 17;
                public const int BT_ON = 18;
                public const int HP_MIX = 19;
                public const int HP_MIC_RX_BAL = 20;


                public const int TEMP = 1024;
                public const int BATTERY_PERC = 1037;
                public const int BATTERY_MIN = 1038;
                public const int BATTERY_VOLT = 1039;
                public const int BATTERY_CURRENT = 1040;
                public const int BATTERY_TEMP = 1041;
                public const int DEV_OPTIONS = 1043;

                public const int TUNED_FREQ = 2048;
                public const int RF_POWER = 2049;
                public const int GROUP = 2050;
                public const int CHANNEL = 2051;
                public const int COMPANDER = 2052;
                public const int MOD_BANDW = 2053;
                public const int HP_FILT_SEL = 2054;
                public const int LP_FILT_SEL = 2055;
                public const int STARTS_ON_AIR = 2056;
                public const int LOADED_PWR_PROFILE = 2057;
                public const int MIC_PH_INV = 2058;
                public const int PWR_MODE = 2059;
                public const int LPF_TYPE = 2060;

                public const int PWR_RMS_FF = 3072;
                public const int PWR_RMS_REF = 3073;
                public const int DC_EXT = 3074;
                public const int FIN_VOLT = 3075;
                public const int FIN_CURR = 3076;
                public const int PWR_TABLE = 3077;
                public const int COMPANDER_EN = 3078;
                public const int TARGET_PWR = 3079;

                /// <summary>
                /// RX_FIRST_PARAM shares its value with RX_PWR_ON and RX_LAST_PARAM closes the
                /// block at 0x0d48. Together they give inclusive bounds for a range check on
                /// receiver parameters.
                /// </summary>
                public const int RX_FIRST_PARAM = 0x0a00;
                public const int RX_PWR_ON = 0x0a00;
                public const int RX_NAME = 0x0a01;
                public const int RX_GROUP = 0x0a02;
                public const int RX_CHANNEL = 0x0a03;
                public const int RX_MODE = 0x0a04;
                public const int RX_TUNED_FREQ = 0x0a05;
                public const int RX_SQ_INDEX = 0x0a06;
                public const int RX_TSQ_SEL = 0x0a07;
                public const int RX_NOISE_SQ = 0x0a08;
                public const int RX_COM1_CTCSS_SEL = 0x0a09;
                public const int RX_COM2_CTCSS_SEL = 0x0a0A;
                public const int RX_COM3_CTCSS_SEL = 0x0a0B;

                public const int RX_MODE_EN = 0x0d00;
                public const int RX_SEL_MODE_ID = 0x0d01;
                public const int RX_SEL_MODE_NAME = 0x0d02;
                public const int RX_BOARD_ID = 0x0d03;
                public const int RX_OPTIONS = 0x0d04;
                public const int RX_LAST_PARAM = 0x0d48;

                /// <summary>
                /// Enum ids are numbered from 0 on their own, independent of the parameter ids
                /// above.
                /// </summary>
                public class Enums
                {
                    public const int TX_BTN_MODE = 0;
                    public const int FUNCTION_MODE = 1;
                    public const int AUX_CONNECTOR = 2;
                    public const int IN_MIX = 3;
                    public const int MOD_BW = 4;
                }

            }

            public class Config
            {
                public const int DOMAIN_ID = 10;

                public const int POWER_TABLE = 2;
                public const int PROFILE_TABLE = 3;

                public const int STORE = 1026;


            }
        }

        /// <summary>
        /// Parses a 4-byte main status block. Byte 0 holds flag bits 0x01 to 0x40, byte 1 is
        /// skipped, and byte 2 packs three 2-bit LED colours.
        /// </summary>
        public class MainStatus : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 1 * 4;

            public bool BootFailed { get; internal set; }
            public bool Locked { get; internal set; }
            public bool EventsPending { get; internal set; }
            public bool ErrorsPending { get; internal set; }
            public bool Recording { get; internal set; }
            public bool BatteryPresent { get; internal set; }
            public bool ExtDcPresent { get; internal set; }
            public LedColor LedOn { get; private set; }
            public LedColor LedOnAir { get; private set; }
            public LedColor LedRecording { get; private set; }

            public MainStatus(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "MainStatus: null payload data.");
                DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "MainStatus: invalid payload data length.");

                // SYSTEM STATUS FLAGS                
                // 1 byte
                var b = data[index];
                // Each flag tests one bit. For example, a byte of 0x22 sets Locked (0x02) and
                // BatteryPresent (0x20) and clears the rest.
                BootFailed = (b & 0x01) != 0;
                Locked = (b & 0x02) != 0;
                EventsPending = (b & 0x04) != 0;
                ErrorsPending = (b & 0x08) != 0;
                Recording = (b & 0x10) != 0;
                BatteryPresent = (b & 0x20) != 0;
                ExtDcPresent = (b & 0x40) != 0;
                // 1 byte of padding
                index += 2;

                // LED STATUS
                // 1 byte
                var v = data[index];
                // Each 2-bit field is masked and then shifted down before the cast. For v = 0x26,
                // LedOn = 2, LedOnAir = (0x04 >> 2) = 1, and LedRecording = (0x20 >> 4) = 2.
                LedOn = (LedColor)(v & 0x03);
                LedOnAir = (LedColor)((v & 0x0C) >> 2);
                LedRecording = (LedColor)((v & 0x30) >> 4);
                // 2 bits reserved
                // 2 bytes padding
                index += 2;
            }
        }

        /// <summary>
        /// Parses an 8-byte transmitter status block. It holds a flag byte, a byte whose low 3 bits
        /// are a sub-carrier index, then three 16-bit words at offsets 2, 4 and 6.
        /// </summary>
        public class TxStatus : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 2 * 4;

            public bool PllVhfLocked { get; private set; }
            public bool PllUhfLocked { get; private set; }
            public bool IsBusy { get; private set; }
            public bool IsOnAir { get; private set; }
            public bool PwrReached { get; private set; }
            public bool PwrReduced { get; private set; }
            public int SubCarrierIndex { get; private set; } = 0;
            public ushort PowerForward { get; private set; } = 0;
            public ushort PowerReflected { get; private set; } = 0;
            public float SWR { get; private set; } = 0;

            public TxStatus(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "TxStatus: null payload data.");
                DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "TxStatus: invalid payload data length.");

                var b = data[index];
                PllVhfLocked = (b & 0x01) != 0;
                PllUhfLocked = (b & 0x02) != 0;
                IsBusy = (b & 0x04) != 0;
                IsOnAir = (b & 0x08) != 0;
                PwrReached = (b & 0x10) != 0;
                PwrReduced = (b & 0x20) != 0;
                index += 1;

                b = data[index];
                // Only the low 3 bits are kept, so the index is always 0 to 7 whatever the upper
                // bits hold.
                SubCarrierIndex = b & 0x07;
                index += 1;

                // The reversal swaps the bytes of each 16-bit word inside the caller's array. The
                // buffer is changed in place, so parsing the same buffer again would read the
                // words in the opposite order.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index, 2);
                    Array.Reverse(data, index + 2, 2);
                    Array.Reverse(data, index + 4, 2);
                }

                PowerForward = BitConverter.ToUInt16(data, index);
                PowerReflected = BitConverter.ToUInt16(data, index + 2);
                // The raw word is in hundredths, so a raw value of 150 gives an SWR of 1.5.
                SWR = BitConverter.ToUInt16(data, index + 4) / 100.0f;
            }
        }

        /// <summary>
        /// Parses a 4-byte receiver status block: a 16-bit flag word, a signed 8-bit RSSI and an
        /// unsigned 8-bit link quality, read in that order.
        /// </summary>
        public class RxStatus : DeviceData, ISetFromPayload
        {
            internal const int PAYLOAD_SIZE = 1 * 4;

            public bool RxOn { get; private set; }
            public bool PllLocked { get; private set; }
            public bool SubCarrierDetected { get; private set; }
            public bool EventsPending { get; internal set; }
            public bool ErrorsPending { get; internal set; }
            public int Rssi { get; private set; }
            public ushort LinkQuality { get; private set; }

            public RxStatus(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "RxStatus: null payload data.");
                DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "RxStatus: invalid payload data length.");

                // Because index is passed by ref, each Extract call leaves index after the field
                // it read. The signed and unsigned byte reads that follow therefore pick up where
                // this one ends.
                var b = ExtractUInt16(data, ref index);
                RxOn = (b & 0x01) != 0;
                PllLocked = (b & 0x02) != 0;
                SubCarrierDetected = (b & 0x04) != 0;
                EventsPending = (b & 0x08) != 0;
                ErrorsPending = (b & 0x10) != 0;

                // The RSSI is read as a signed byte, so negative readings keep their sign in the
                // int property.
                Rssi = ExtractInt8(data, ref index);
                LinkQuality = ExtractUInt8(data, ref index);
            }
        }

        /// <summary>
        /// Parses the device configuration: a 7-byte header with four single-byte counts, a 16-bit
        /// PLL step and a band count, followed by BandsNum frequency ranges.
        /// </summary>
        public class Config : DeviceData, ISetFromPayload
        {
            internal const int MIN_PAYLOAD_SIZE = 7;

            /// <summary>
            /// The list is created on first parse and cleared on each later parse. A list reference
            /// held by a caller is reused and refilled rather than replaced.
            /// </summary>
            public List<FreqRange> Ranges;

            public int TxNum { get; private set; }
            public int RxNum { get; private set; }
            public int GrNum { get; private set; }
            public int ChNum { get; private set; }
            public int PllStep { get; private set; }
            public int BandsNum { get; private set; }

            public bool IsRxBoardPresent { get; private set; }

            public Config(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "Config: null payload data.");
                DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");

                TxNum = ExtractUInt8(data, ref index);
                RxNum = ExtractUInt8(data, ref index);
                GrNum = ExtractUInt8(data, ref index);
                ChNum = ExtractUInt8(data, ref index);
                PllStep = ExtractUInt16(data, ref index);
                BandsNum = ExtractUInt8(data, ref index);

                if (Ranges == null)
                {
                    Ranges = new List<FreqRange>();
                }
                Ranges.Clear();

                // The range width is inferred from the bytes left after the header. With BandsNum
                // = 2, exactly 8 remaining bytes selects MHz with 4-byte ranges, while any other
                // length, such as 16, selects Hz with 8-byte ranges.
                var unit = (data.Length - index == BandsNum * 4) ? FreqRange.Unit.MHz : FreqRange.Unit.Hz;

                for (int i = 0; i < BandsNum; i++)
                {
                    Ranges.Add(new FreqRange(_endianness,unit));
                    Ranges[i].SetFromPayload(data, index);
                    index += (unit == FreqRange.Unit.MHz) ? 4 : 8;
                }

                // Derived only from the receiver count, so any nonzero RxNum counts as a receiver
                // board.
                IsRxBoardPresent = RxNum > 0;
            }
        }

        /// <summary>
        /// Parses the receiver configuration. Its 7-byte header uses a 32-bit PLL step rather than
        /// 16-bit, and the band ranges are followed by a tuning margin byte, a SAW filter count and
        /// that many 8-byte Hz ranges.
        /// </summary>
        public class RxConfig : DeviceData, ISetFromPayload
        {
            internal const int MIN_PAYLOAD_SIZE = 24;

            public List<FreqRange> Ranges;

            public int GrNum { get; private set; }
            public int ChNum { get; private set; }
            public int PllStep { get; private set; }
            public int BandsNum { get; private set; }

            public int TxVsRxTuningMarging { get; private set; }  // megahertz
            public int TxVsRxTuningMargingHz { get; private set; } // hertzs

            public int SawFilterNum { get; private set; }             // saw filters num
            public List<FreqRange> SawFilters { get; private set; }     // saw filters

            public RxConfig(WDevice.Endianness endianness) : base(endianness) { }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "RxConfig: null payload data.");
                DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "RxConfig: invalid payload data length.");

                GrNum = ExtractUInt8(data, ref index);
                ChNum = ExtractUInt8(data, ref index);
                PllStep = ExtractInt32(data, ref index);
                BandsNum = ExtractUInt8(data, ref index);

                if (Ranges == null)
                {
                    Ranges = new List<FreqRange>();
                }
                Ranges.Clear();

                // This check compares BandsNum * 4 with all bytes left after the header, which
                // here also include the margin, the count and the filter bytes that follow the
                // bands.
                var unit = (data.Length - index == BandsNum * 4) ? FreqRange.Unit.MHz : FreqRange.Unit.Hz;

                for (int i = 0; i < BandsNum; i++)
                {
                    Ranges.Add(new FreqRange(_endianness,unit));
                    Ranges[i].SetFromPayload(data, index);
                    index += (unit == FreqRange.Unit.MHz) ? 4 : 8;
                }

                TxVsRxTuningMarging = ExtractUInt8(data, ref index);
                // The margin arrives in whole megahertz, so a raw value of 2 gives 2,000,000 Hz.
                TxVsRxTuningMargingHz = TxVsRxTuningMarging * 1000000;

                SawFilterNum = ExtractUInt8(data, ref index);
                if (SawFilters == null)
                {
                    SawFilters = new List<FreqRange>();
                }
                SawFilters.Clear();
                // Filters are parsed into a temporary list and then added sorted ascending by Min.
                // Consumers of SawFilters always see them in frequency order, whatever order the
                // device sends them in.
                var sawFiltersUnsorted = new List<FreqRange>();

                for (int i = 0; i < SawFilterNum; i++)
                {
                    sawFiltersUnsorted.Add(new FreqRange(_endianness, FreqRange.Unit.Hz));
                    sawFiltersUnsorted[i].SetFromPayload(data, index);
                    index += 8;
                }
                SawFilters.AddRange(sawFiltersUnsorted.OrderBy(x => x.Min));

            }
        }

        /// <summary>
        /// One step of a power profile: the maximum power that applies across an inclusive
        /// frequency range.
        /// </summary>
        public class PwrProfileItem
        {
            public FreqRange Range { get; internal set; }
            public int Power { get; internal set; }
        }

        /// <summary>
        /// Parses a power profile. It has a 14-byte header (a 12-byte name, a flag byte and a
        /// reserved byte) and then 6-byte records, each a 32-bit upper frequency and a 16-bit
        /// power. The records become consecutive ranges, each ending at the frequency in its own
        /// record.
        /// </summary>
        public class PwrProfile : DeviceData, ISetFromPayload
        {
            private const int HEADER_SIZE = 14;
            private const int ITEMS_NUM1 = 8;
            private const int ITEMS_NUM2 = 20;

            /// <summary>
            /// The minimum covers the header plus eight records: 14 + 8 * 6 = 62 bytes.
            /// </summary>
            private const int MIN_PAYLOAD_SIZE = HEADER_SIZE + (ITEMS_NUM1 * 6); // 62

            public bool IsValid { get; private set; }
            public bool IsVisible { get; private set; }
            public bool StayUnderLimit { get; private set; }
            public Name Name { get; private set; }
            public int FreqStep { get; internal set; }
            public int MinimumRangeFreq { get; internal set; }
            public int MaximumRangeFreq { get; internal set; }
            public List<PwrProfileItem> Items;

            public PwrProfile(WDevice.Endianness endianness) : base(endianness)
            {
                // The name field is fixed at 12 bytes. The parser advances past it by Name.Size.
                Name = new Name(12);
                Items = new List<PwrProfileItem>();
            }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "PwrProfile: null payload data.");
                DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "PwrProfile: invalid payload data length.");

                Name.SetFromPayload(data, index);
                index += Name.Size;

                var b = data[index++];
                IsValid = (b & 0x01) != 0;
                IsVisible = (b & 0x02) != 0;
                // Mask 0x04 reads the stay-under-limit bit.
                StayUnderLimit = (b & 0x04) != 0;

                index++; // reserved

                // Slots never filled stay null, and the loop below stops at the first null slot
                // or zero-frequency pair.
                var pwrData = new PwrData[ITEMS_NUM2];

                int i = 0;
                // Records are read until the end of the array, not up to a count. The buffer must
                // therefore end right after the last record of this profile.
                while (index < data.Length)
                {
                    pwrData[i++] = new PwrData
                    {
                        freq = ExtractUInt32(data, ref index),
                        pwr = ExtractUInt16(data, ref index)
                    };
                }

                Items.Clear();

                // Each range starts one FreqStep above the previous upper frequency. For example,
                // with MinimumRangeFreq = 470,000,000, FreqStep = 25,000 and records at
                // 500,000,000 and 600,000,000, the items span 470,000,000 to 500,000,000 and
                // 500,025,000 to 600,000,000.
                for (i = 0; i < ITEMS_NUM2; i++)
                {
                    // A zero frequency ends the list, so records after it are ignored even when
                    // they hold data.
                    if (pwrData[i] == null || pwrData[i].freq == 0) break;

                    int fromFreq, toFreq;
                    if (i == 0)
                    {
                        fromFreq = MinimumRangeFreq;
                    }
                    else
                    {
                        fromFreq = (int)pwrData[i - 1].freq + FreqStep;
                    }
                    toFreq = (int)pwrData[i].freq;



                    Items.Add(new PwrProfileItem
                    {
                        Power = (int)pwrData[i].pwr,
                        Range = new FreqRange(_endianness, FreqRange.Unit.Hz)
                        {
                            Min = fromFreq,
                            Max = toFreq
                        }
                    });
                }
            }

            /// <summary>
            /// Returns the power of the first item whose inclusive range contains the frequency,
            /// scanning in record order. With the ranges above, 500,000,000 matches the first item.
            /// A frequency outside every range, or an empty Items list, gives 0.
            /// </summary>
            public int GetMaxPowerOnFreq(int freqHz)
            {
                foreach (var item in Items)
                {
                    if (freqHz >= item.Range.Min && freqHz <= item.Range.Max)
                    {
                        return item.Power;
                    }
                }
                return 0;
            }

            private class PwrData
            {
                internal ushort pwr;
                internal uint freq;
            }
        }

        /// <summary>
        /// A fixed table of eight 16-bit power values, parsed from 16 bytes and serialised back to
        /// 16 bytes in the same byte order.
        /// </summary>
        public class PowerTable : DeviceData, ISetFromPayload
        {
            public const int ITEMS_NUM = 8;

            private const int PAYLOAD_SIZE = sizeof(UInt16) * ITEMS_NUM;

            public List<int> Data { get; private set; }

            public PowerTable(WDevice.Endianness endianness) : base(endianness)
            {
                // Pre-filled with eight zeros so that GetBytes can index Data[0] to Data[7] before
                // any payload has been parsed.
                Data = new List<int>();
                for (int i = 0; i < ITEMS_NUM; i++)
                {
                    Data.Add(0);
                }
            }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "PwrProfile: null payload data.");
                DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "PwrProfile: invalid payload data length.");

                // Cleared and refilled to exactly ITEMS_NUM entries, which keeps the count
                // GetBytes relies on.
                Data.Clear();
                for (int i = 0; i < ITEMS_NUM; i++)
                {
                    Data.Add(ExtractUInt16(data, ref index));
                }
            }

            public byte[] GetBytes()
            {
                var r = new byte[PAYLOAD_SIZE];
                var index = 0;
                for (int i = 0; i < ITEMS_NUM; i++)
                {
                    // The cast keeps only the low 16 bits, so a value of 70000 would be written as
                    // 4464. BitConverter produces host byte order, which the reverse below turns
                    // into device order when needed.
                    var b = BitConverter.GetBytes((UInt16)Data[i]);

                    if (WDevice.NeedArrayReverse(_endianness))
                    {
                        Array.Reverse(b, 0, b.Length);
                    }

                    Array.Copy(b, 0, r, index, b.Length);
                    index += b.Length;
                }
                return r;
            }
        }

        /// <summary>
        /// Maps receiver mode ids to display names.
        /// </summary>
        public class Mode
        {
            public enum ID
            {
                ENS_NB = 23,

                COM_ENS_50K = 36,
                COM_ENS_25K = 37,
                COM_ENS_12K5 = 38,

                COM_12K5 = 227
            }

            /// <summary>
            /// The dictionary is public, static and mutable, so every caller shares it and any
            /// change to it affects all lookups.
            /// </summary>
            public static Dictionary<ID, string> _names = new Dictionary<ID, string>
            {
                {ID.ENS_NB, "ENS-NB"},
                {ID.COM_ENS_50K, "ENS-50K"},
                {ID.COM_ENS_25K, "ENS-25K"},
                {ID.COM_ENS_12K5, "ENS-12K5"},

                {ID.COM_12K5, "COM-12K5"}
            };

            /// <summary>
            /// Returns "?" for any id not in the dictionary, including values cast from ints that
            /// are not enum members.
            /// </summary>
            public static string GetNameById(ID id)
            {
                if (_names.ContainsKey(id)) return _names[id];
                return "?";
            }

        }

        /// <summary>
        /// Collects option codes, each taken from a 4-byte text field. Values builds up across
        /// calls, so each parse adds at most one new code.
        /// </summary>
        public class Options : DeviceData, ISetFromPayload
        {
            private const int PAYLOAD_SIZE = 4;
            public const int OPTIONS_NUM = 5;

            public StringCollection Values { get; private set; } = new StringCollection();

            public Options(WDevice.Endianness endianness) : base(endianness)
            {
            }

            public void SetFromPayload(byte[] data, int index)
            {
                DebugAssert.Assert(data != null, "Option: null payload data.");
                DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "Option: invalid payload data length.");

                // The text is decoded with the system default encoding. NULs become spaces and
                // trailing spaces are trimmed, so "AB\0\0" becomes "AB".
                var s = System.Text.Encoding.Default.GetString(data, index, PAYLOAD_SIZE).Replace('\0', ' ').TrimEnd();
                // Blank fields are ignored, and a code already in Values is not added a second
                // time.
                if (!string.IsNullOrWhiteSpace(s) && !string.IsNullOrEmpty(s) && !Values.Contains(s))
                {
                    Values.Add(s);
                }
            }
        }


}
