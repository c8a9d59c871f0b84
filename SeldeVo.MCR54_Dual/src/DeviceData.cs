/*
 * Decodes raw device payloads into typed properties: main status, receiver status, and
 * configuration. Each SetFromPayload reads from the caller's byte array starting at a given index,
 * consuming bytes in a fixed order. Multi-byte fields go through the
 * ExtractUInt8/ExtractUInt16/ExtractInt32 helpers from DeviceData, which take the index by ref,
 * using the endianness handed to the base constructor. RxStatus first reads a fixed common block,
 * and the scan mode decoded there decides which trailing block follows. Config reads a header,
 * then a counted run of 12-byte band records, then two optional trailing bytes.
 */
using System; 
using System.Collections.Generic;
using Norberio.Common;

namespace SeldeVo.MCR54_Dual
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Raw data
    /// </summary>
    public class MainStatus : DeviceData, ISetFromPayload
    {
        public bool BootFailed { get; internal set; }
        public bool Locked { get; internal set; }
        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }
        public int Booster { get; internal set; }


        public MainStatus(WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        /// <summary>
        /// The index parameter is passed by value, so advancing it here never moves the caller's
        /// position.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "MainStatus: null payload data.");
            // The length check is a DebugAssert only, so a short array is not rejected here before
            // indexing.
            DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "MainStatus: invalid payload data length.");

            // Extract here data

            byte extracted = data[index++];
            BootFailed = (extracted & 0x01) != 0;
            Locked = (extracted & 0x02) != 0;
            EventsPending = (extracted & 0x04) != 0;
            ErrorsPending = (extracted & 0x08) != 0;
        }

        /// <summary>
        /// The minimum number of bytes the caller must supply from index.
        /// </summary>
        internal const int PAYLOAD_SIZE = 2;
    }

    /// <summary>
    /// Raw data
    /// </summary>
    public class RxStatus : DeviceData, ISetFromPayload
    {
        #region Private constants

        /// <summary>
        /// The common block is one flags byte, one LED byte, two RSSI bytes and two quality bytes.
        /// The no-scan block is two flag bytes, two 16-bit deviation values and two battery bytes.
        /// The frequency block is one Int32, and the group block is an Int32 plus three single
        /// bytes.
        /// </summary>
        internal const int COMMON_PAYLOAD_SIZE = 6;
        internal const int FREQ_SCAN_PAYLOAD_SIZE = 4;
        internal const int GROUP_SCAN_PAYLOAD_SIZE = 7;
        internal const int NO_SCAN_PAYLOAD_SIZE = 8;

        #endregion

        public CommonData Common;
        public ScanData Scan { get; private set; }
        public NoScanData NoScan { get; private set; }

        /// <summary>
        /// The three sub-objects are created once and reused. Each parse overwrites Common but only
        /// one of Scan or NoScan, so the other keeps values from earlier payloads.
        /// </summary>
        public RxStatus(WDevice.Endianness endianness) : base(endianness)
        {
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }
        public class CommonData
        {
            public bool EventsPending { get; internal set; }
            public bool ErrorsPending { get; internal set; }
            public bool PllLocked { get; internal set; }
            public bool IsBusy { get; internal set; }
            public bool IsScanRunning { get; internal set; }
            public RemoteScanMode RemoteScanMode { get; internal set; }
            public bool PoweredOn { get; internal set; }
            public LedColor Led { get; internal set; }
            /// <summary>
            /// Both arrays always have two entries, indices 0 and 1, filled from consecutive
            /// payload bytes.
            /// </summary>
            public int[] Rssi { get; internal set; }
            public int[] ChQuality { get; internal set; }
            internal CommonData() {
                Rssi = new int[2];
                ChQuality = new int[2];
            }
        }

        public class NoScanData
        {
            public bool RxA;
            public bool RxB;
            public bool MainOutActive { get; internal set; }
            public bool RxOutOfBand { get; internal set; }
            public bool TsqActive { get; internal set; }
            public bool TsqDetected { get; internal set; }
            public bool CalToneOn { get; internal set; }
            public bool BatteryActive { get; internal set; }
            public bool BatteryValid { get; internal set; }
            public int AudioDevLevel { get; internal set; }
            public int AudioDevPeak { get; internal set; }
            public int TrasmitterBatteryLevel { get; internal set; }
            public int TrasmitterBatteryPercentage { get; internal set; }
        }

        public class ScanData
        {
            public int Freq { get; internal set; }
        }

        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "RxStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= COMMON_PAYLOAD_SIZE, "RxStatus: invalid payload data length.");

            byte extracted = data[index++];
            Common.EventsPending = (extracted & 0x01) != 0;
            Common.ErrorsPending = (extracted & 0x02) != 0;
            Common.PllLocked = (extracted & 0x04) != 0;
            Common.IsBusy = (extracted & 0x08) != 0;
            Common.IsScanRunning = (extracted & 0x10) != 0;
            // Bits 5 and 6 give a value from 0 to 3; for example 0x40 masked and shifted gives 2.
            // Values with no matching case fall through to default.
            Common.RemoteScanMode = (RemoteScanMode)((extracted & 0x60) >> 5);
            Common.PoweredOn = (extracted & 0x80) != 0;

            extracted = data[index++];
            // Only the low two bits carry the LED color; the rest of this byte is ignored.
            Common.Led = (LedColor)(extracted & 0x03);

            // Casting through sbyte sign-extends, so byte 0xC4 (196) becomes -60.
            Common.Rssi[0] = (sbyte)data[index++];
            Common.Rssi[1] = (sbyte)data[index++];

            Common.ChQuality[0] = data[index++];
            Common.ChQuality[1] = data[index++];

            // The mode just decoded chooses the trailing block, and each case checks its own
            // minimum remaining length.
            switch (Common.RemoteScanMode)
            {
                case RemoteScanMode.None:
                {
                    // Extract here data for scan off
                        DebugAssert.Assert(data.Length - index >= NO_SCAN_PAYLOAD_SIZE, "RxStatus Status no scan: invalid payload data length.");
                        extracted = data[index++];
                        NoScan.RxA = (extracted & 0x01) != 0;
                        NoScan.RxB = (extracted & 0x02) != 0;
                        NoScan.MainOutActive = (extracted & 0x04) != 0;
                        NoScan.RxOutOfBand = (extracted & 0x08) != 0;
                        NoScan.TsqActive = (extracted & 0x10) != 0;
                        NoScan.TsqDetected = (extracted & 0x20) != 0;
                        NoScan.CalToneOn = (extracted & 0x40) != 0;
                        NoScan.BatteryActive = (extracted & 0x80) != 0;

                        extracted = data[index++];
                        NoScan.BatteryValid = (extracted & 0x01) != 0;

                        // Both deviation values are raw 16-bit readings, scaled to a percentage by
                        // CalculateDevPerc.
                        NoScan.AudioDevLevel = CalculateDevPerc(ExtractUInt16(data, ref index));
                        NoScan.AudioDevPeak = CalculateDevPerc(ExtractUInt16(data, ref index));

                        NoScan.TrasmitterBatteryLevel = data[index++];
                        NoScan.TrasmitterBatteryPercentage = data[index++];
                }
                break;

                case RemoteScanMode.Frequency:
                {
                    // Extract here data for frequency scan
                        DebugAssert.Assert(data.Length - index >= FREQ_SCAN_PAYLOAD_SIZE, "RxStatus Status frequency scan: invalid payload data length.");
                        Scan.Freq = ExtractInt32(data, ref index);
                }
                break;

                case RemoteScanMode.Group:
                {
                    // Extract here data for group scan
                        DebugAssert.Assert(data.Length - index >= GROUP_SCAN_PAYLOAD_SIZE, "RxStatus Status group scan: invalid payload data length.");
                        // The group-scan values are only written to the trace log and are not kept
                        // on this object.
                        int freq = ExtractInt32(data, ref index);
                        byte g = ExtractUInt8(data, ref index);
                        byte ch = ExtractUInt8(data, ref index);
                        extracted = ExtractUInt8(data, ref index);

                        Log.Trace(String.Format("Group scan: {0:D2}.{1:D2} @ {2} = {3}, {4}", g, ch, freq, Common.Rssi[0], Common.Rssi[1]));
                        // A nonzero fourth byte marks the end of the group scan.
                        if (extracted != 0)
                            Log.Trace("Group scan: completed!");

                }
                break;

                // For an unmatched mode, no bytes past the common block are read, and Scan and
                // NoScan stay as they were.
                default:
                    // Do nothing
                break;
            }
        }

        private int CalculateDevPerc(int value)
        {
            // Scales so that 32767 maps to 125. For example, 26214 × 125 / 32767 ≈ 100.0015, which
            // rounds to 100, so readings above that exceed 100.
            return (int)Math.Round((((double)value * 125) / 32767), 0);
        }
    }

    /// <summary>
    /// Raw data
    /// </summary>
    public class Config : DeviceData, ISetFromPayload
    {
        #region Private constants

        /// <summary>
        /// The fixed header is three single bytes, a 16-bit PllStep and the one-byte band count, 6
        /// bytes in all.
        /// </summary>
        internal const int MIN_PAYLOAD_SIZE = 6;

        #endregion

        public int RxNum { get; private set; }
        public int GrNum { get; private set; }
        public int ChNum { get; private set; }
        public int PllStep { get; private set; }
        public int BandsNum { get; private set; }
        public List<FreqRangeBw> Ranges;

        public Config(WDevice.Endianness endianness)
            : base(endianness)
        {
        }

        public BaseId BaseId { get; private set; }
        public SupplySource SupplySource { get; private set; }

        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Config: null payload data.");
            DebugAssert.Assert(data.Length - index >= MIN_PAYLOAD_SIZE, "Config: invalid payload data length.");

            RxNum = ExtractUInt8(data, ref index);
            GrNum = ExtractUInt8(data, ref index);
            ChNum = ExtractUInt8(data, ref index);
            PllStep = ExtractUInt16(data, ref index);

            BandsNum = ExtractUInt8(data, ref index);
            // The list is created on the first call and cleared on later ones, so a new payload
            // replaces the bands instead of appending to them.
            if (Ranges == null)
                Ranges = new List<FreqRangeBw>();
            Ranges.Clear();

            for (int i = 0; i < BandsNum; i++)
            {
                // FreqRangeBw receives the index by value, so the loop moves past each 12-byte
                // record itself. With 3 bands after the 6-byte header, index ends 42 bytes past
                // the start.
                FreqRangeBw fr = new FreqRangeBw(_endianness);
                fr.SetFromPayload(data, index);
                Ranges.Add(fr);
                index += 12;
            }

            // The two trailing bytes are read only if at least two remain. With a 42-byte payload
            // from index 0, 42 <= 40 fails and they are skipped, keeping their previous values.
            // With 44 bytes, they are read.
            if (index <= data.Length - 2)
            {
                BaseId = (BaseId)ExtractUInt8(data, ref index);
                SupplySource = (SupplySource)ExtractUInt8(data, ref index);
            }
        }
    }
}
