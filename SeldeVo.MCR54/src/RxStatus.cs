/*
 * Decodes one receiver's status bytes into three result objects. SetFromPayload always fills
 * CommonData from the fixed six-byte head, then uses the scan mode it just decoded to choose how
 * to read the rest. With no scan the tail goes to NoScanData and with a frequency scan to
 * ScanData; a group scan tail is only written to the trace log. The object the mode does not
 * select keeps its values from earlier calls. All three parts are created once in the constructor
 * and overwritten in place by each call.
 */
using System;
using Norberio.Common;

namespace SeldeVo.MCR54
{
    /// <summary>
    /// Status block of one receiver: 6 common bytes (flags, LED, RSSI A/B, quality A/B), then a
    /// tail chosen by the remote scan mode in bits 5-6 of the first byte: 8 bytes with no scan,
    /// 4 (frequency) in a frequency scan, 7 (frequency, group, channel, done) in a group scan.
    /// </summary>
    public class RxStatus : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// The sizes match the bytes read below. Head: flags + LED + 2 RSSI + 2 quality = 6.
        /// No-scan tail: 1 + 1 + 2 + 2 + 1 + 1 = 8. Frequency tail: 4. Group tail: 4 + 1 + 1 + 1 =
        /// 7.
        /// </summary>
        internal const int COMMON_PAYLOAD_SIZE = 6;
        internal const int FREQ_SCAN_PAYLOAD_SIZE = 4;
        internal const int GROUP_SCAN_PAYLOAD_SIZE = 7;
        internal const int NO_SCAN_PAYLOAD_SIZE = 8;

        public CommonData Common { get; private set; }
        public ScanData Scan { get; private set; }
        public NoScanData NoScan { get; private set; }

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
            /// Index 0 and 1 hold the A and B values read from consecutive bytes; both arrays are
            /// fixed and refilled, never replaced.
            /// </summary>
            public int[] Rssi { get; } = new int[2];
            public int[] ChQuality { get; } = new int[2];
        }

        public class NoScanData
        {
            public bool RxA { get; internal set; }
            public bool RxB { get; internal set; }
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

        /// <summary>
        /// index is taken by value, so the caller's position does not move and no consumed length
        /// is returned. A caller stepping over several blocks must size each one from its scan mode
        /// itself.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "RxStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= COMMON_PAYLOAD_SIZE, "RxStatus: invalid payload data length.");

            byte flags = data[index++];
            Common.EventsPending = (flags & 0x01) != 0;
            Common.ErrorsPending = (flags & 0x02) != 0;
            Common.PllLocked = (flags & 0x04) != 0;
            Common.IsBusy = (flags & 0x08) != 0;
            Common.IsScanRunning = (flags & 0x10) != 0;
            // Example: flags 0x25 sets EventsPending and PllLocked, and (0x25 & 0x60) >> 5 = 1
            // gives the scan mode with value 1. The cast can only yield values 0 to 3.
            Common.RemoteScanMode = (RemoteScanMode)((flags & 0x60) >> 5);
            Common.PoweredOn = (flags & 0x80) != 0;
            // Only the low two bits of the LED byte count; the upper six are dropped.
            Common.Led = (LedColor)(data[index++] & 0x03);
            // RSSI bytes are signed, quality bytes unsigned.
            Common.Rssi[0] = (sbyte)data[index++];
            Common.Rssi[1] = (sbyte)data[index++];
            // Example: byte 0xF6 reads as -10 for RSSI but as 246 for quality.
            Common.ChQuality[0] = data[index++];
            Common.ChQuality[1] = data[index++];

            // A mode value that matches none of the three cases reads no tail and leaves NoScan
            // and Scan as they were.
            switch (Common.RemoteScanMode)
            {
                case RemoteScanMode.None:
                    DebugAssert.Assert(data.Length - index >= NO_SCAN_PAYLOAD_SIZE, "RxStatus no scan: invalid payload data length.");
                    flags = data[index++];
                    NoScan.RxA = (flags & 0x01) != 0;
                    NoScan.RxB = (flags & 0x02) != 0;
                    NoScan.MainOutActive = (flags & 0x04) != 0;
                    NoScan.RxOutOfBand = (flags & 0x08) != 0;
                    NoScan.TsqActive = (flags & 0x10) != 0;
                    NoScan.TsqDetected = (flags & 0x20) != 0;
                    NoScan.CalToneOn = (flags & 0x40) != 0;
                    NoScan.BatteryActive = (flags & 0x80) != 0;
                    NoScan.BatteryValid = (data[index++] & 0x01) != 0;
                    // ExtractUInt16 receives the same local index by ref, which the byte reads
                    // that follow also advance.
                    NoScan.AudioDevLevel = CalculateDevPerc(ExtractUInt16(data, ref index));
                    NoScan.AudioDevPeak = CalculateDevPerc(ExtractUInt16(data, ref index));
                    NoScan.TrasmitterBatteryLevel = data[index++];
                    NoScan.TrasmitterBatteryPercentage = data[index++];
                    break;
                case RemoteScanMode.Frequency:
                    DebugAssert.Assert(data.Length - index >= FREQ_SCAN_PAYLOAD_SIZE, "RxStatus frequency scan: invalid payload data length.");
                    // Only Freq changes here; NoScan keeps the values of the last no-scan payload.
                    Scan.Freq = ExtractInt32(data, ref index);
                    break;
                case RemoteScanMode.Group:
                    DebugAssert.Assert(data.Length - index >= GROUP_SCAN_PAYLOAD_SIZE, "RxStatus group scan: invalid payload data length.");
                    // Group scan samples are only traced.
                    int freq = ExtractInt32(data, ref index);
                    byte gr = ExtractUInt8(data, ref index);
                    byte ch = ExtractUInt8(data, ref index);
                    bool done = ExtractUInt8(data, ref index) != 0;
                    // Example: group 3, channel 7, frequency 470000000, RSSI -40 and -52 from this
                    // payload's head and a done byte of 1 trace as "Group scan: 03.07 @ 470000000
                    // = -40, -52 completed".
                    Norberio.Common.Log.Trace(String.Format("Group scan: {0:D2}.{1:D2} @ {2} = {3}, {4}{5}", gr, ch, freq, Common.Rssi[0], Common.Rssi[1], done ? " completed" : ""));
                    break;
            }
        }

        /// <summary>
        /// Deviation 0..32767 as 0..125 %.
        /// </summary>
        private int CalculateDevPerc(int value)
        {
            // Example: 32767 gives 125, 16384 gives 62.50… which rounds to 63, and 0 gives 0;
            // inputs above 32767 give more than 125. Math.Round with no mode rounds an exact .5 to
            // the even neighbour.
            return (int)Math.Round(value * 125.0 / 32767, 0);
        }
    }
}
