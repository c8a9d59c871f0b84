using System;

using Norberio.Common;
using Norberio.Common.Data;
using Brarolio.Core.Data;

namespace SeldeVo.MPR60Iem.Data
{
    /// <summary>Contains the status of Rx</summary>
    public class RxStatus : DeviceData, ISetFromPayload
    {
        #region Attributes and Properties
        /// <summary>Minimum payload size.</summary>
        internal const int COMMON_PAYLOAD_SIZE = 6;
        /// <summary>Payload size for device scanning status.</summary>
        internal const int SCAN_PAYLOAD_SIZE = 4;
        /// <summary>Payload size for device non-scanning status.</summary>
        internal const int NO_SCAN_PAYLOAD_SIZE = 8;
        /// <summary>Payload size for Rx2 status.</summary>
        internal const int RX2_DID0_PAYLOAD_SIZE = 4;

        /// <summary>Status data common to scanning and non-scanning modes.</summary>
        public CommonData Common;

        /// <summary>Status data reported while scanning.</summary>
        public ScanData Scan { get; private set; }
        /// <summary>Status data reported while not scanning.</summary>
        public NoScanData NoScan { get; private set; }
        #region Non-scanning status attributes

        /// <summary>Whether the receiver sub-carrier is enabled.</summary>
        internal bool SubCarrierEnabled { get; set; }
        #endregion

        #endregion

        #region Constructors and Init
        /// <summary>Creates an instance of RxStatus class.</summary>
        public RxStatus(WDevice.Endianness endianness)
            : base(endianness)
        { 
            Common = new CommonData();
            NoScan = new NoScanData();
            Scan = new ScanData();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets model properties values from the given payload data.
        /// </summary>
        /// <param name="data">Payload data byte array.</param>
        /// <param name="index">Index of payload data to start reading.</param>
        /// <exception cref="Exceptions.MsgPayloadSizeException">
        /// when payload data does not have the minimum required size.
        /// </exception>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "RxStatus: null payload data.");
            DebugAssert.Assert((data.Length - index >= COMMON_PAYLOAD_SIZE),
                "RxStatus: invalid payload data length.");

            // The first byte is a bit field of eight status flags, from bit 0 (boot failed) to bit
            // 7 (scan data present).
            byte uint8Val = ExtractUInt8(data, ref index);

            Common.BootFailed = ((uint8Val & 0x01) != 0 ? true : false);
            Common.PanelLocked = ((uint8Val & 0x02) != 0 ? true : false);
            Common.EventsPending = ((uint8Val & 0x04) != 0 ? true : false);
            Common.ErrorsPending = ((uint8Val & 0x08) != 0 ? true : false);
            Common.PllLocked = ((uint8Val & 0x10) != 0 ? true : false);
            Common.IsBusy = ((uint8Val & 0x20) != 0 ? true : false);
            // IsScanRunning and IsScanData are separate bits, so a scan can be running while this
            // payload still carries non-scan data.
            Common.IsScanRunning = ((uint8Val & 0x40) != 0 ? true : false);
            Common.IsScanData = ((uint8Val & 0x80) != 0 ? true : false);

            // This second byte is read only to move the index past it and is not stored.
            uint8Val = ExtractUInt8(data, ref index);

            // Signal levels are signed bytes, so for example 0xC4 reads as -60. Quality bytes are
            // unsigned, 0 to 255.
            Common.Rssi[0] = (sbyte)data[index++];
            Common.Rssi[1] = (sbyte)data[index++];
            Common.ChQuality[0] = data[index++];
            Common.ChQuality[1] = data[index++];

            // non common data
            if (Common.IsScanData)
            {
                DebugAssert.Assert((data.Length - index >= SCAN_PAYLOAD_SIZE),
                    "RxStatus Status scan: invalid payload data length.");

                // In a scan payload, a 4-byte frequency follows the six common bytes.
                Scan.Freq = ExtractInt32(data, ref index);
            }
            else
            {
                DebugAssert.Assert((data.Length - index >= NO_SCAN_PAYLOAD_SIZE),
                    "RxStatus Status no scan: invalid payload data length.");

                uint8Val = data[index++];
                // Diversity keeps the two antenna bits as a value from 0 to 3. The same bits also
                // set RxA (bit 0) and RxB (bit 1).
                NoScan.Diversity = (byte)(uint8Val & 0x03);
                NoScan.RxA = ((uint8Val & 0x01) != 0 ? true : false);
                NoScan.RxB = ((uint8Val & 0x02) != 0 ? true : false);
                NoScan.MainOutActive = ((uint8Val & 0x04) != 0 ? true : false);
                NoScan.TsqActive = ((uint8Val & 0x08) != 0 ? true : false);
                NoScan.TsqDetected = ((uint8Val & 0x10) != 0 ? true : false);
                NoScan.CalToneOn = ((uint8Val & 0x20) != 0 ? true : false);
                NoScan.TxBatteryActive = ((uint8Val & 0x40) != 0 ? true : false);
                NoScan.TxBatteryValid = ((uint8Val & 0x80) != 0 ? true : false);

                // The byte after the antenna and audio flags is skipped, and its value is
                // overwritten on the next line.
                uint8Val = data[index++];

                uint8Val = ExtractUInt8(data, ref index);
                // Each LED byte holds two 4-bit colour codes: RF in the low nibble and audio in
                // the high nibble. Only the low nibble of the following byte is used, for the top
                // LED.
                NoScan.LedOnRf = (LedColor)(uint8Val & 0x0F);
                NoScan.LedAudio = (LedColor)((uint8Val & 0xF0) >> 4);
                uint8Val = ExtractUInt8(data, ref index);
                NoScan.LedTop = (LedColor)(uint8Val & 0x0F);

                // The raw 16-bit deviation values are scaled to percent by CalculateDevPerc.
                UInt16 val = ExtractUInt16(data, ref index);
                NoScan.AudioDevLevel = CalculateDevPerc(val);
                val = ExtractUInt16(data, ref index);
                NoScan.AudioDevPeak = CalculateDevPerc(val);

                // These two battery bytes bring the non-scan part to 10 bytes, although the length
                // check above asks for only 8.
                NoScan.TransmitterBatteryLevel = data[index++];
                NoScan.TransmitterBatteryPercentage = data[index++];
            }
        }
        /// <summary>
        /// Gets deviation value in peraentage values.
        /// </summary>
        /// <param name="value">Value obtained from the receiver.</param>
        /// <returns>Deviation value expressed as percentage value.</returns>
        private int CalculateDevPerc(int value)
        {
            // The scale maps 32767 to 125 percent, not 100, so readings above full scale are
            // possible. For example, 26214 gives 26214 × 125 / 32767 ≈ 100.
            return (int)Math.Round(((value * 125) / 32767.0), 0);
        }
        #endregion

        #region  Internal Classes
        /// <summary>
        /// Manages data
        /// </summary>
        public class CommonData :ModelBase
        {
            #region Attributes and Properties
            /// <summary>
            /// Gets whether the device boot failed.
            /// </summary>
            public bool BootFailed { get; internal set; }
            /// <summary>
            /// Gets whether the front panel is locked.
            /// </summary>
            public bool PanelLocked { get; internal set; }
            /// <summary>
            /// Gets whether there are pending events.
            /// </summary>
            public bool EventsPending { get; internal set; }
            /// <summary>
            /// Gets whether there are pending errors.
            /// </summary>
            public bool ErrorsPending { get; internal set; }
            /// <summary>
            /// Gets whether the PLL is locked.
            /// </summary>
            public bool PllLocked { get; internal set; }
            /// <summary>
            /// Gets whether the device is busy.
            /// </summary>
            public bool IsBusy { get; internal set; }

            /// <summary>
            /// Gets whether the device is scanning channels.
            /// </summary>
            public bool IsScanRunning { get; internal set; }

            /// <summary>
            /// Whether the device is reporting scan data.
            /// </summary>
            public bool IsScanData { get; internal set; }

            /// <summary>
            /// Gets diversity A and B antenna signal levels in dbm.
            /// </summary>
            public int[] Rssi { get; internal set; }

            /// <summary>
            /// Gets diversity A and B antenna signal quality in percent.
            /// </summary>
            public int[] ChQuality { get; internal set; }

            /// <summary>
            /// Gets diversity A and B antenna signal margin in dbm.
            /// </summary>
            public int[] ChMargin { get; internal set; }

            /// <summary>
            /// Gets diversity A and B antenna signal noise in dbm.
            /// </summary>
            public int[] ChNoise { get; internal set; }
           #endregion
            internal CommonData()
            {
 
                // Index 0 is antenna A and index 1 is antenna B in every array here. They are
                // created once and filled in place on each update.
                Rssi = new int[2];
                ChQuality = new int[2];
                ChMargin = new int[2];
                ChNoise = new int[2];
            }
        }
        /// <summary>
        /// Manages data
        /// </summary>
        public class NoScanData :ModelBase
        {
            #region Attributes and Properties
            /// <summary>
            /// Gets the diversity antenna state.
            /// </summary>
            public byte Diversity { get; internal set; }


            #region  rx Status  attributes
            /// <summary>
            /// Gets whether the audio is available from the antenna A.
            /// </summary>
            public bool RxA;

            /// <summary>
            /// Gets whether the audio is available from the antenna B.
            /// </summary>
            public bool RxB;


            /// <summary>
            /// Indicates if the audio output are enabled.
            /// </summary>
            public bool MainOutActive { get; internal set; }
            /// <summary>
            /// Signal noise squelch.
            /// </summary>
            public bool TsqActive { get; internal set; }
            /// <summary>
            /// Indicates what TSQ is triggering.
            /// </summary>
            public bool TsqDetected { get; internal set; }
            /// <summary>
            /// Indicates if the calibration tone is on.
            /// </summary>
            public bool CalToneOn { get; internal set; }
            /// <summary>
            /// Indicates is battery level indication is active.
            /// </summary>
            public bool TxBatteryActive { get; internal set; }
            /// <summary>
            /// Indicates if battery level reported by transmitter is valid.
            /// </summary>
            public bool TxBatteryValid { get; internal set; }

            /// <summary>
            /// Gets whether the subcarrier signal detection.
            /// </summary>
            public string  SubCarrierIndication { get; internal set; }




            private LedColor _ledOnRf;           
            /// <summary>
            /// Gets the color of the RF LED.
            /// </summary>
            public LedColor LedOnRf 
            {    
                // Only the LED colours go through Set, so they are the only properties here that
                // raise change notifications.
                get { return _ledOnRf; } 
                internal set { Set(ref _ledOnRf, value); } 
            }
            private LedColor _ledAudio;
            /// <summary>
            /// Gets the color of the audio LED.
            /// </summary>
            public LedColor LedAudio 
            {    
                get { return _ledAudio; } 
                internal set { Set(ref _ledAudio, value); } 
            }
            private LedColor _ledTop;
            /// <summary>
            /// Gets the color of the top LED.
            /// </summary>
            public LedColor LedTop 
            {    
                get { return _ledTop; } 
                internal set { Set(ref _ledTop, value); } 
            }

            /// <summary>
            /// Gets the audio deviation level in percent.
            /// </summary>
            public int AudioDevLevel { get; internal set; }

            /// <summary>
            /// Gets the audio deviation peak in percent.
            /// </summary>
            public int AudioDevPeak { get; internal set; }

            /// <summary>
            /// Gets the transmitter battery level.
            /// </summary>
            public int TransmitterBatteryLevel { get; internal set; }

            /// <summary>
            /// Gets the transmitter battery percentage.
            /// </summary>
            public int TransmitterBatteryPercentage { get; internal set; }
             #endregion


            #endregion
        }
        /// <summary>
        /// Manages data
        /// </summary>
        public class ScanData : ModelBase
        {
            #region Attributes and Properties
            /// <summary>
            /// Scanned frequency in Hz
            /// </summary>
            public int Freq { get; internal set; }
            #endregion
        }

      
        #endregion
    }
}
