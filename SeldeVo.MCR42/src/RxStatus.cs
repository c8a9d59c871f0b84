/*
 * Parses a receiver status payload whose first three bytes hold a flags byte and two signed RSSI
 * values; the ScanData flag then selects one of two tails. With ScanData set, the payload carries
 * a scan frequency that ChMem decodes into Scan. Otherwise, six more bytes give receiver and
 * battery flags and two 16-bit deviation readings for NoScan. The three nested objects are created
 * once in the constructor and updated in place on each call, so the branch not taken keeps its
 * values from earlier payloads.
 */
using System;
using System.Linq;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MCR42
{
    public class RxStatus : DeviceData, ISetFromPayload
    {
        internal const int COMMON_PAYLOAD_SIZE = 3;
        internal const int SCAN_PAYLOAD_SIZE = 6;
        internal const int NO_SCAN_PAYLOAD_SIZE = 9;

        #region Constants
        /// <summary>
        /// Integer division makes 125 / 141 evaluate to 0, so this minimum is 0.
        /// </summary>
        public const int DEV_PERC_MIN = (int)(125 / 141);
        public const int DEV_PERC_MAX = 125;
        #endregion

        #region Public Properties
        public CommonData Common { get; private set; }

        public NoScanData NoScan { get; private set; }

        public ScanData Scan { get; private set; }
        #endregion

        /// <summary>
        /// The endianness goes to the base class and is read back as _endianness when multi-byte
        /// fields are decoded.
        /// </summary>
        public RxStatus(WDevice.Endianness endiannes) : base(endiannes)
        {
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null) throw new MsgPayloadSizeException("RxStatus: null payload data.");
            // At least three bytes after index are needed for the flags and the two RSSI bytes;
            // the tail is checked separately once the ScanData flag is known.
            if ((data.Length - index) < COMMON_PAYLOAD_SIZE) throw new MsgPayloadSizeException("RxStatus: invalid payload common data length.");

            byte flags = data[index];
            Common.EventsPending = ((flags & 0x01) != 0);
            Common.ErrorsPending = ((flags & 0x02) != 0);
            Common.PllLocked = ((flags & 0x04) != 0);
            Common.ScanRunning = ((flags & 0x10) != 0);
            Common.ScanData = ((flags & 0x20) != 0);
            // Casting through sbyte keeps RSSI signed, so 0xB0 becomes -80.
            Common.RssiA = (sbyte)data[index + 1];
            Common.RssiB = (sbyte)data[index + 2];

            if (Common.ScanData)
            {
                // The scan case needs six bytes: the three common ones plus the tail that ChMem
                // reads from index + 3.
                if ((data.Length - index) < SCAN_PAYLOAD_SIZE) throw new MsgPayloadSizeException("RxStatus: invalid payload no scan data length.");
                Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index + 3, 250, _endianness);
            }
            else
            {
                // The non-scan case needs nine bytes: three common, two flag bytes, and two 16-bit
                // deviation words at index + 5 and index + 7.
                if ((data.Length - index) < NO_SCAN_PAYLOAD_SIZE) throw new MsgPayloadSizeException("RxStatus: invalid payload scan data length.");
                
                flags = data[index + 3];
                NoScan.RxA = ((flags & 0x01) != 0);
                NoScan.RxB = ((flags & 0x02) != 0);
                NoScan.LineOn = ((flags & 0x04) != 0);
                NoScan.HpComOn = ((flags & 0x08) != 0);
                NoScan.TsqActive = ((flags & 0x10) != 0);
                NoScan.TsqDetected = ((flags & 0x20) != 0);
                NoScan.CalToneOn = ((flags & 0x40) != 0);

                flags = data[index + 4];
                NoScan.BatteryActive = ((flags & 0x01) != 0);
                NoScan.BatteryValid = ((flags & 0x02) != 0);
                NoScan.BatteryLow = ((flags & 0x04) != 0);
                NoScan.BatteryLevelExt = ((flags & 0x08) != 0);
                // The upper nibble is the battery level, from 0 to 15.
                NoScan.BatteryLevel = (flags >> 4);
                if (NoScan.BatteryValid)
                {
                    // In the extended form the level counts tens of percent, so 7 gives 70 and 15
                    // gives 150.
                    if (NoScan.BatteryLevelExt)
                    {
                        NoScan.BatteryPercentage = NoScan.BatteryLevel * 10;
                    }
                    else
                    {
                        // In the short form, levels 0 to 7 map to eighths rounded down, with 3
                        // giving 50 and 7 giving 100; levels 8 to 15 give 0.
                        switch (NoScan.BatteryLevel)
                        {
                            case 0:
                                NoScan.BatteryPercentage = 12;
                                break;
                            case 1:
                                NoScan.BatteryPercentage = 25;
                                break;
                            case 2:
                                NoScan.BatteryPercentage = 37;
                                break;
                            case 3:
                                NoScan.BatteryPercentage = 50;
                                break;
                            case 4:
                                NoScan.BatteryPercentage = 62;
                                break;
                            case 5:
                                NoScan.BatteryPercentage = 75;
                                break;
                            case 6:
                                NoScan.BatteryPercentage = 87;
                                break;
                            case 7:
                                NoScan.BatteryPercentage = 100;
                                break;
                            default:
                                NoScan.BatteryPercentage = 0;
                                break;
                        }
                    }
                }
                else NoScan.BatteryPercentage = 0;

                // The two words are reversed in place within the caller's buffer, so after this
                // call those bytes hold the reordered value.
                if (WDevice.NeedArrayReverse(_endianness))
                {
                    Array.Reverse(data, index + 5, 2);
                    Array.Reverse(data, index + 7, 2);
                }

                int devRms = BitConverter.ToUInt16(data, index + 5);
                int devPeak = BitConverter.ToUInt16(data, index + 7);

                // The percentage is recomputed only when the raw reading changes. Raw value and
                // percentage both start at 0, so a first reading of 0 needs no update.
                if (devRms != NoScan._devRms)
                {
                    NoScan._devRms = devRms;
                    NoScan.DevRmsPerc = GetDeviationPerc(devRms, 0x7FFF);
                }
                if (devPeak != NoScan._devPeak)
                {
                    NoScan._devPeak = devPeak;
                    NoScan.DevPeakPerc = GetDeviationPerc(devPeak, 0x7FFF);
                }
            }


        }

        #region Private Methods

        private double GetDeviationDb(int value, double norm)
        {
            return Math.Round(20 * Math.Log10(value / norm), 2);
        }

        /// <summary>
        /// Scales a raw reading against norm onto a 0 to 141 range, so full scale 0x7FFF gives 141.
        /// For 16384, 16384 / 32767 * 141 = 70.50, which rounds to 71; values above norm give more
        /// than 141.
        /// </summary>
        private int GetDeviationPerc(int value, double norm)
        {
            return (int)Math.Round(((double)value / norm) * 141, 0);
        }

        #endregion

        public class CommonData
        {
            #region Public Properties

            public bool EventsPending { get; internal set; }

            public bool ErrorsPending { get; internal set; }

            public bool PllLocked { get; internal set; }

            public bool ScanRunning { get; internal set; }

            public bool ScanData { get; internal set; }

            public int RssiA { get; internal set; }

            public int RssiB { get; internal set; }


            #endregion

            /// <summary>
            /// PllLocked reads true until the first payload is parsed, while the other flags start
            /// false.
            /// </summary>
            public CommonData()
            {
                PllLocked = true;
            }
        }

        public class NoScanData
        {
            #region Public Properties

            public bool RxA;

            public bool RxB;

            public bool LineOn;

            public bool HpComOn;

            public bool TsqActive;

            public bool TsqDetected;

            public bool CalToneOn;

            public bool BatteryActive;

            public bool BatteryValid;

            public bool BatteryLow;

            public bool BatteryLevelExt { get; internal set; }

            public int BatteryLevel;

            public int BatteryPercentage { get; internal set; }

            internal int _devRms { get; set; }
            public int DevRmsPerc { get; internal set; }

            internal int _devPeak { get; set; }
            public int DevPeakPerc { get; internal set; }
            #endregion

            internal NoScanData()
            {
                // Both percentages start at DEV_PERC_MIN, which is 0. This matches the raw
                // readings' starting value of 0, which the change check in SetFromPayload compares
                // against.
                DevRmsPerc = DEV_PERC_MIN;
                DevPeakPerc = DEV_PERC_MIN;
            }
        }

        public class ScanData
        {
            #region Public Prperties
            /// <summary>
            /// Updated from scan payloads; non-scan payloads leave it unchanged.
            /// </summary>
            public int Freq { get; internal set; }
            #endregion
        }
    }
}
