/*
 * Decodes a receiver status payload into three nested data sets. CommonData comes first in every
 * payload, followed by either a 4-byte scan frequency or an 8-byte block of audio, diversity,
 * battery and sub-carrier values, chosen by a flag bit in the first byte. SetRx2FromPayload fills
 * the channel margin and noise pairs from a separate block and returns how many bytes it used. The
 * nested objects are created once and overwritten in place, so fields of the branch not taken keep
 * their earlier values.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MRK980
{
    public class RxStatus : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// The common part is a flag byte, one more byte, two signed RSSI values and two channel
        /// quality values. The no-scan part has two flag bytes, two 16-bit deviation values and two
        /// battery bytes.
        /// </summary>
        internal const int COMMON_PAYLOAD_SIZE = sizeof(byte) + sizeof(byte) + sizeof(sbyte) + sizeof(sbyte) + sizeof(byte) + sizeof(byte);
        internal const int SCAN_PAYLOAD_SIZE = sizeof(uint);
        internal const int NO_SCAN_PAYLOAD_SIZE = sizeof(byte) + sizeof(byte) + sizeof(ushort) + sizeof(ushort) + sizeof(byte) + sizeof(byte);        
        internal const int RX2_DID0_PAYLOAD_SIZE = sizeof(byte) + sizeof(byte) + sizeof(sbyte) + sizeof(sbyte);

        /// <summary>
        /// Text shown for each sub-carrier index. NoData maps to an empty string, and indexes
        /// missing here also give an empty string below.
        /// </summary>
        private static readonly Dictionary<SubCarrierIndex, string> SUB_CARRIER_INDICATION = new Dictionary<SubCarrierIndex, string>
        {
            { SubCarrierIndex.NoData,   "" },
            { SubCarrierIndex.Talk,     "T" },
            { SubCarrierIndex.Lazy1,    "1" },
            { SubCarrierIndex.Lazy2,    "2" },
            { SubCarrierIndex.Lazy3,    "3" },
            { SubCarrierIndex.Squelch,  "X" },
        };

        public class CommonData
        {
            public bool EventsPending { get; internal set; }

            public bool ErrorsPending { get; internal set; }

            public bool PllLocked { get; internal set; }

            public bool IsBusy { get; internal set; }

            public bool IsScanRunning { get; internal set; }

            public bool IsScanData { get; internal set; }

            /// <summary>
            /// Each array holds two values, at index 0 and index 1, and is sized once at
            /// construction.
            /// </summary>
            public int[] Rssi { get; internal set; }

            public int[] ChQuality { get; internal set; }

            public int[] ChMargin { get; internal set; }

            public int[] ChNoise { get; internal set; }


            internal CommonData()
            {
                Rssi = new int[2];
                ChQuality = new int[2];
                ChMargin = new int[2];
                ChNoise = new int[2];
            }
        }

        public class NoScanData
        {
            public byte Diversity { get; internal set; }

            public bool RxA;

            public bool RxB;

            public bool MainOutActive { get; internal set; }

            public bool AuxOutActive { get; internal set; }

            public bool TsqActive { get; internal set; }

            public bool TsqDetected { get; internal set; }

            public bool CalToneOn { get; internal set; }

            public bool BatteryActive { get; internal set; }

            public bool BatteryValid { get; internal set; }

            public SubCarrierIndex SubCarrierIndex { get; internal set; }

            public string SubCarrierIndication { get; internal set; }

            public int AudioDevLevel { get; internal set; }

            public int AudioDevPeak { get; internal set; }

            public int TrasmitterBatteryLevel { get; internal set; }

            public int TrasmitterBatteryPercentage { get; internal set; }

        }

        public class ScanData
        {
            public int Freq { get; internal set; }
        }


        public CommonData Common;

        public ScanData Scan { get; private set; }

        public NoScanData NoScan { get; private set; }

        internal bool SubCarrierEnabled 
        { 
            get; 
            set; 
        }


        public RxStatus(WDevice.Endianness endianness)
            : base(endianness)
        {
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }


        public void SetFromPayload(Byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "RxStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= COMMON_PAYLOAD_SIZE, "RxStatus: invalid payload data length.");

            Byte value = data[index++];

            Common.EventsPending = (value & 0x01) != 0;
			Common.ErrorsPending = (value & 0x02) != 0;
			Common.PllLocked = (value & 0x04) != 0;
            Common.IsBusy = (value & 0x08) != 0;
			Common.IsScanRunning = (value & 0x10) != 0;
			Common.IsScanData = (value & 0x20) != 0;

			value = data[index++];

            // RSSI bytes are read as signed, so byte 0xF6 gives -10, while channel quality bytes
            // stay unsigned.
            Common.Rssi[0] = (sbyte)data[index++];
            Common.Rssi[1] = (sbyte)data[index++];
            Common.ChQuality[0] = data[index++];
            Common.ChQuality[1] = data[index++];            

            // Bit 5 of the first byte chooses the tail: set means a 4-byte frequency, clear means
            // the no-scan block.
            if (Common.IsScanData)
            {
                DebugAssert.Assert(data.Length - index >= SCAN_PAYLOAD_SIZE, "RxStatus Status scan: invalid payload data length.");
                Scan.Freq = ExtractInt32(data, ref index);
            }
            else
            {
                DebugAssert.Assert(data.Length - index >= NO_SCAN_PAYLOAD_SIZE, "RxStatus Status no scan: invalid payload data length.");
            				
				value = data[index++];

				// Diversity keeps bits 0 and 1 as a number from 0 to 3, and RxA and RxB are the
				// same two bits as flags. For example, 0x03 gives Diversity 3 with both flags
				// true.
				NoScan.Diversity = (Byte)(value & 0x03);
				NoScan.RxA = (value & 0x01) != 0;
				NoScan.RxB = (value & 0x02) != 0;
                NoScan.MainOutActive = (value & 0x04) != 0;
                NoScan.AuxOutActive = (value & 0x08) != 0;
				NoScan.TsqActive = (value & 0x10) != 0;
				NoScan.TsqDetected = (value & 0x20) != 0;
				NoScan.CalToneOn = (value & 0x40) != 0;
				NoScan.BatteryActive = (value & 0x80) != 0;

				value = data[index++];

				NoScan.BatteryValid = (value & 0x01) != 0;
                // Bits 1 to 3 hold the sub-carrier index. For example, 0x05 gives BatteryValid
                // true and index (0x04 >> 1) = 2.
                NoScan.SubCarrierIndex = (SubCarrierIndex)((value & 0x0E) >> 1);

                // The text is filled only when SubCarrierEnabled is set and the index has an
                // entry, so a disabled sub-carrier always shows an empty string.
                if (SubCarrierEnabled && SUB_CARRIER_INDICATION.ContainsKey(NoScan.SubCarrierIndex))
                {
                    NoScan.SubCarrierIndication = SUB_CARRIER_INDICATION[NoScan.SubCarrierIndex];
                }
                else
                {
                    NoScan.SubCarrierIndication = "";
                }
				
				NoScan.AudioDevLevel = CalculateDevPerc(ExtractUInt16(data, ref index));
				NoScan.AudioDevPeak = CalculateDevPerc(ExtractUInt16(data, ref index));
				NoScan.TrasmitterBatteryLevel = data[index++];
                NoScan.TrasmitterBatteryPercentage = data[index++];
            }
        }

        /// <summary>
        /// Returns the bytes consumed: 0 with no data; 1 when the leading byte is nonzero or the
        /// four values do not fit; 5 when the leading byte is 0 and margin and noise were read.
        /// </summary>
        internal int SetRx2FromPayload(Byte[] data, int index)
        {
            int dataLength = 0;

            if (data.Length - index >= sizeof(byte))
            {
                dataLength = 1;
                Byte value = data[index++];

                if (value == 0)
                {
                    if (data.Length - index >= RX2_DID0_PAYLOAD_SIZE)
                    {
                        Common.ChMargin[0] = data[index++];
                        Common.ChMargin[1] = data[index++];
                        // Margins are read unsigned and noise values signed.
                        Common.ChNoise[0] = (sbyte)data[index++];
                        Common.ChNoise[1] = (sbyte)data[index++];
                        dataLength += RX2_DID0_PAYLOAD_SIZE;
                    }
                }
            }

            return dataLength;
        }

        /// <summary>
        /// Scales a 16-bit raw value so that 32767 gives 125 and 65535 gives 250, using
        /// Math.Round's default to-even rule. For example, 26214 gives 3276750 / 32767 = 100.0015,
        /// which rounds to 100.
        /// </summary>
        private int CalculateDevPerc(int value)
        {
            return (int)Math.Round((double)value * 125d / 32767d, 0);
        }
    }
}
