/*
 * Decodes one receiver's status block, starting at a given offset, into three holders: common
 * flags and RSSI, the scan frequency, or the non-scan tone, deviation and battery values.
 * SetFromPayload reads the two common bytes first, and flag bit 0x20 then picks which of the other
 * two holders is filled. Payloads too short for the common part or for the chosen part raise
 * MsgPayloadSizeException.
 */
using System;
using Norberio.Common.Exceptions;

namespace SeldeVo.MPR52Eng
{
    /// <summary>
    /// Status block of one receiver: info flags and RSSI, then either the 3-byte scanned frequency
    /// (scan data) or 7 bytes of tone squelch and tone flags, RMS and peak deviation, transmitter
    /// battery level and heartbeat.
    /// </summary>
    public class RxStatus : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// A block is 5 bytes with scan data (2 + 3) or 9 bytes without it (2 + 7). Each length
        /// check compares these sizes with the bytes left from index onward.
        /// </summary>
        internal const int COMMON_PAYLOAD_SIZE = 2;
        internal const int SCAN_PAYLOAD_SIZE = 3;
        internal const int NO_SCAN_PAYLOAD_SIZE = 7;

        public class CommonData
        {
            public bool EventsPending { get; internal set; }
            public bool ErrorsPending { get; internal set; }
            public bool PllLocked { get; internal set; }
            public bool IsBusy { get; internal set; }
            public bool IsScanRunning { get; internal set; }
            public bool IsScanData { get; internal set; }
            public int Rssi { get; internal set; }
        }

        public class NoScanData
        {
            public bool TsqActive { get; internal set; }
            public bool TsqDetected { get; internal set; }
            public bool CalToneOn { get; internal set; }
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

        public CommonData Common { get; private set; }
        public ScanData Scan { get; private set; }
        public NoScanData NoScan { get; private set; }

        public RxStatus(WDevice.Endianness endianness) : base(endianness)
        {
            // The holders are created once here and then updated in place, so references taken by
            // callers stay current across updates.
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            // A null array is reported with the same exception type as a short one.
            if (data == null)
                throw new MsgPayloadSizeException("RxStatus: null payload data.");
            // For example, a 10-byte array with index 8 leaves 2 bytes, which is enough for the
            // common part only, so the scan or non-scan check below then throws.
            if ((data.Length - index) < COMMON_PAYLOAD_SIZE)
                throw new MsgPayloadSizeException("RxStatus: invalid payload data length.");

            byte flags = data[index++];
            Common.EventsPending = (flags & 0x01) != 0;
            Common.ErrorsPending = (flags & 0x02) != 0;
            Common.PllLocked = (flags & 0x04) != 0;
            Common.IsBusy = (flags & 0x08) != 0;
            Common.IsScanRunning = (flags & 0x10) != 0;
            Common.IsScanData = (flags & 0x20) != 0;
            // RSSI is a signed byte, so 0xB0 reads as -80.
            Common.Rssi = (sbyte)data[index++];

            // The other part keeps its last values.
            if (Common.IsScanData)
            {
                if ((data.Length - index) < SCAN_PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("RxStatus scan: invalid payload data length.");
                Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index, 250, _endianness);
            }
            else
            {
                if ((data.Length - index) < NO_SCAN_PAYLOAD_SIZE)
                    throw new MsgPayloadSizeException("RxStatus no scan: invalid payload data length.");
                // Only bits 0x10, 0x20 and 0x40 of this flags byte are decoded; the other bits are
                // ignored.
                flags = data[index++];
                NoScan.TsqActive = (flags & 0x10) != 0;
                NoScan.TsqDetected = (flags & 0x20) != 0;
                NoScan.CalToneOn = (flags & 0x40) != 0;
                // The level is scaled by 1.414 and truncated before conversion. For example, raw
                // 13352 becomes 18879.7, then 18879, then 96 %.
                NoScan.AudioDevLevel = CalculateDevPerc((int)(ExtractUInt16(data, ref index) * 1.414));
                NoScan.AudioDevPeak = CalculateDevPerc(ExtractUInt16(data, ref index));
                // Battery levels 0 to 7 are eighths of a full charge (level 3 is 50 %); any other
                // level means no valid reading.
                NoScan.TrasmitterBatteryLevel = data[index++];
                NoScan.BatteryValid = NoScan.TrasmitterBatteryLevel <= 7;
                // Integer division truncates: level 0 gives 12, level 7 gives 100, and an invalid
                // level gives 0.
                NoScan.TrasmitterBatteryPercentage = NoScan.BatteryValid ? (NoScan.TrasmitterBatteryLevel + 1) * 100 / 8 : 0;
            }
        }

        /// <summary>
        /// Raw deviation in percent: 18880 is 96 %.
        /// </summary>
        private int CalculateDevPerc(int value)
        {
            // Math.Round rounds midpoints to even, so raw 295 (exactly 1.5) gives 2 and raw 885
            // (exactly 4.5) gives 4.
            return (int)Math.Round(value * 96.0 / 18880, 0);
        }
    }
}
