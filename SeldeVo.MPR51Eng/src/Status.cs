/*
 * Decodes the device status frame into three groups: flags and RSSI common to every frame, a scan
 * frequency and audio, battery and receive flags. SetFromPayload reads the common part first, then
 * the IsScanRunning flag chooses which of the other two parts is decoded. The part that is not
 * decoded keeps its earlier values, so readers must check Common.IsScanRunning before trusting
 * Scan or NoScan.
 */
using System;

using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Physical;
using Norberio.Protocol;

namespace SeldeVo.MPR51Eng
{
    /// <summary>
    /// Status frame. It starts with a 4-byte common part, followed by either 3 bytes of scan data
    /// while a scan runs or 8 bytes of audio and battery data otherwise.
    /// </summary>
    public class Status : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Byte counts checked before each part is decoded; the NoScan count matches the eight
        /// bytes read in that branch.
        /// </summary>
        internal const int COMMON_PAYLOAD_SIZE = 4;
        internal const int SCAN_PAYLOAD_SIZE = 3;
        internal const int NO_SCAN_PAYLOAD_SIZE = 8;

        /// <summary>
        /// Flags and signal strengths present in every status frame.
        /// </summary>
        public class CommonData
        {
            public bool EventsPending { get; internal set; }

            public bool ErrorsPending { get; internal set; }

            public bool PllLocked { get; internal set; }

            public bool IsBusy { get; internal set; }

            public bool IsScanRunning { get; internal set; }

            public bool IsScanData { get; internal set; }

            public LedColor LedOn { get; internal set; }

            public LedColor LedRf { get; internal set; }

            public int RssiA { get; internal set; }

            public int RssiB { get; internal set; }
        }

        /// <summary>
        /// Audio, output and battery values decoded only when no scan is running.
        /// </summary>
        public class NoScanData
        {
            public bool RxA { get; internal set; }

            public bool RxB { get; internal set; }

            public bool LineOutActive { get; internal set; }

            public bool HeadPhoneOutActive { get; internal set; }

            public bool TsqActive { get; internal set; }

            public bool TsqDetected { get; internal set; }

            public bool CalToneOn { get; internal set; }

            public bool BatteryActive { get; internal set; }

            public bool BatteryValid { get; internal set; }

            public bool BatteryLevelExt { get; internal set; }

            public int AudioDevLevel { get; internal set; }

            public int AudioDevPeak { get; internal set; }

            public int DeviceBatteryLevel { get; internal set; }

            public int TrasmitterBatteryLevel { get; internal set; }

            public int DeviceBatteryPercentage { get; internal set; }

            public int TrasmitterBatteryPercentage { get; internal set; }
        }

        /// <summary>
        /// Frequency decoded only while a scan is running.
        /// </summary>
        public class ScanData
        {
            public int Freq { get; internal set; }
        }

        /// <summary>
        /// The three parts are created once in the constructor and updated in place by each decode,
        /// so references held by callers stay current.
        /// </summary>
        public CommonData Common;
        public ScanData Scan { get; private set; }
        public NoScanData NoScan { get; private set; }

        public Status(WDevice.Endianness endianness) : base(endianness)
        {
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }

        /// <summary>
        /// Reads the common part first and then one of the two other parts, advancing index past
        /// each byte read. Each length check throws MsgPayloadSizeException before its part is
        /// touched, but a failure in a later part leaves the common values already updated.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null)
            {
                throw new MsgPayloadSizeException("Status: null payload data.");
            }

            if ((data.Length - index) < COMMON_PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Status: invalid payload data length.");
            }

            // Common part .
            byte tmpStat1 = data[index++];
            // Bits 0 to 5 of the first byte each map to one flag; bits 6 and 7 are not read.
            Common.EventsPending = (tmpStat1 & 0x01) != 0;
            Common.ErrorsPending = (tmpStat1 & 0x02) != 0;
            Common.PllLocked = (tmpStat1 & 0x04) != 0;
            Common.IsBusy = (tmpStat1 & 0x08) != 0;
            Common.IsScanRunning = (tmpStat1 & 0x10) != 0;
            Common.IsScanData = (tmpStat1 & 0x20) != 0;

            tmpStat1 = data[index++];
            // Bits 0 and 1 give LedOn and bits 2 and 3 give LedRf; for 0x06, LedOn is 2 and LedRf
            // is 1.
            Common.LedOn = (LedColor)(tmpStat1 & 0x03);
            Common.LedRf = (LedColor)((tmpStat1 & 0x0C) >> 2);

            // Both RSSI bytes are signed, so 0xB0 gives -80.
            Common.RssiA = (sbyte)data[index++];
            Common.RssiB = (sbyte)data[index++];

            // The branch follows IsScanRunning, not IsScanData, which only affects whether
            // UpdateWalkTest in Rx adds a sample.
            if (Common.IsScanRunning)
            {
                // Scan part.
                if ((data.Length - index) < SCAN_PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("Status scan: invalid payload data length.");
                }

                // Index is not advanced after the frequency because nothing else is read in this
                // branch.
                Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index, 250, _endianness);
            }
            else
            {
                // NoScan part.
                if ((data.Length - index) < NO_SCAN_PAYLOAD_SIZE)
                {
                    throw new MsgPayloadSizeException("Status no scan: invalid payload data length.");
                }

                // Each of the eight bits of this byte is one receive, output, tone or battery
                // flag.
                tmpStat1 = data[index++];
                NoScan.RxA = (tmpStat1 & 0x01) != 0;
                NoScan.RxB = (tmpStat1 & 0x02) != 0;
                NoScan.LineOutActive = (tmpStat1 & 0x04) != 0;
                NoScan.HeadPhoneOutActive = (tmpStat1 & 0x08) != 0;
                NoScan.TsqActive = (tmpStat1 & 0x10) != 0;
                NoScan.TsqDetected = (tmpStat1 & 0x20) != 0;
                NoScan.CalToneOn = (tmpStat1 & 0x40) != 0;
                NoScan.BatteryActive = (tmpStat1 & 0x80) != 0;

                // Only bits 0 and 2 of this byte are used.
                tmpStat1 = data[index++];
                NoScan.BatteryValid = (tmpStat1 & 0x01) != 0;
                NoScan.BatteryLevelExt = (tmpStat1 & 0x04) != 0;
                // The RMS value is scaled by 1.414 and truncated before conversion. A raw 10000
                // becomes 14140, which CalculateDevPerc turns into 72.
                int rms = (int)(ExtractUInt16(data, ref index) * 1.414);
                UInt16 peak = ExtractUInt16(data, ref index);
                NoScan.AudioDevLevel = CalculateDevPerc(rms);
                NoScan.AudioDevPeak = CalculateDevPerc(peak);
                // The last two bytes are the device and transmitter battery levels, stored raw
                // before the percentage is worked out.
                NoScan.DeviceBatteryLevel = data[index++];
                NoScan.TrasmitterBatteryLevel = data[index++];

                // A valid extended level is read in tens (level 7 gives 70), while a standard
                // level 0 to 7 maps to eighths rounded down, from 12 up to 100.
                if (NoScan.BatteryValid)
                {
                    if (NoScan.BatteryLevelExt)
                    {
                        NoScan.TrasmitterBatteryPercentage = NoScan.TrasmitterBatteryLevel * 10;
                    }
                    else
                    {
                        switch (NoScan.TrasmitterBatteryLevel)
                        {
                            case 0:
                                NoScan.TrasmitterBatteryPercentage = 12;
                                break;

                            case 1:
                                NoScan.TrasmitterBatteryPercentage = 25;
                                break;

                            case 2:
                                NoScan.TrasmitterBatteryPercentage = 37;
                                break;

                            case 3:
                                NoScan.TrasmitterBatteryPercentage = 50;
                                break;

                            case 4:
                                NoScan.TrasmitterBatteryPercentage = 62;
                                break;

                            case 5:
                                NoScan.TrasmitterBatteryPercentage = 75;
                                break;

                            case 6:
                                NoScan.TrasmitterBatteryPercentage = 87;
                                break;

                            case 7:
                                NoScan.TrasmitterBatteryPercentage = 100;
                                break;

                            // A standard level above 7 marks the battery invalid and zeroes both
                            // level and percentage.
                            default:
                                NoScan.BatteryValid = false;
                                NoScan.TrasmitterBatteryLevel = 0;
                                NoScan.TrasmitterBatteryPercentage = 0;
                                break;
                        }
                    }
                }
                else
                {
                    // When the battery flag is not valid, only the percentage is cleared; the raw
                    // transmitter level stays as received.
                    NoScan.TrasmitterBatteryPercentage = 0;
                }
            }
        }

        /// <summary>
        /// Scales a deviation value by 96/18880 and rounds with Math.Round's default
        /// midpoint-to-even rule, so 18880 gives 96 and 9440 gives 48.
        /// </summary>
        private int CalculateDevPerc(int value)
        {
            return (int)Math.Round(value * 96.0 / 18880, 0);
        }
    }
}
