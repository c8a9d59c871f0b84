/*
 * Decodes an 8-byte receiver status payload into flag bits, line-out and signal-type fields, three
 * LED colours and two signed RSSI values. The meaning of the last section depends on the scan-data
 * flag. Bytes 5 onward fill either Scan.Freq or the NoScan audio and battery values, so the other
 * group keeps whatever an earlier payload left in it. The endianness passed to the constructor is
 * kept by the base class and used here for the frequency decode.
 */
using Norberio.Protocol;

using Norberio.Common.Exceptions;

namespace SeldeVo.MPR50Iem {
    public class Status : DeviceData, ISetFromPayload {
        internal const int PAYLOAD_SIZE = 8;

        #region Constructors
        public Status(WDevice.Endianness endianness) : base(endianness) {
            NoScan = new NoScanData();
            Scan = new ScanData();
        }
        #endregion

        #region Internal
        public class NoScanData {
            public int AudioDevLevel { get; internal set; }
            public int AudioDevPeak { get; internal set; }
            public int BatteryCharge { get; internal set; }
        }
        public class ScanData {
            public int Freq { get; internal set; }
        }
        #endregion
        #region Properties
       
        // flags
        
        public bool EventsPending { get; private set; }
        public bool ErrorsPending { get; private set; }
        public bool PllLocked { get; private set; }
        public bool IsScanRunning { get; private set; }
                      
        public bool RxA { get; private set; }
        public bool RxB { get; private set; }
        public LineOut LineOut { get; internal set; }
        public RxSigType RxSigType { get; private set; }        // b2-3
        public bool IsScanData { get; private set; }
        public bool IsCloneLoaded { get; private set; }
        public LedColor LedOn { get; private set; }
        public LedColor LedAudio { get; private set; }
        public LedColor LedTop { get; private set; }
        // rssi
        public int RssiA { get; private set; }
        public int RssiB { get; private set; }
        // no scan
        public Status.NoScanData NoScan { get; private set; }
        // scan
        public Status.ScanData Scan { get; private set; }
       
        #endregion

        #region ISetFromPayload
        public void SetFromPayload(byte[] data, int index) {
            if (data == null) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Status: null payload data.");
            }
            if (data.Length - index < PAYLOAD_SIZE) {
                throw new Norberio.Common.Exceptions.MsgPayloadSizeException("Status: invalid payload data length.");
            }
            // Byte 0 holds single-bit flags: bit 0 events, bit 1 errors, bit 2 PLL lock, bit 5
            // scan running, and bits 6 and 7 the A and B receivers. Bits 3 and 4 are not read.
            byte a = data[index];
            EventsPending = (a & 0x01) != 0 ? true : false;
            ErrorsPending = (a & 0x02) != 0 ? true : false;
            PllLocked = (a & 0x04) != 0 ? true : false;
            IsScanRunning = (a & 0x20) != 0 ? true : false;
            RxA = (a & 0x40) != 0 ? true : false;
            RxB = (a & 0x80) != 0 ? true : false;
            a = data[index + 1];
            // Byte 1 packs small fields: 0x1E gives LineOut 2, RxSigType 3, IsScanData true and
            // IsCloneLoaded false.
            LineOut = (LineOut)(a & 0x03);
            RxSigType = (RxSigType)((a & 0x0c) >> 2);
            IsScanData = (a & 0x10) != 0 ? true : false;
            IsCloneLoaded = (a & 0x20) != 0 ? true : false;

            a = data[index + 2];
            // Byte 2 holds three two-bit LED colours: 0x39 gives LedOn 1, LedAudio 2 and LedTop 3.
            // Bits 6 and 7 are ignored.
            LedOn = (LedColor)(a & 0x03);
            LedAudio = (LedColor)((a & 0x0c) >> 2);
            LedTop = (LedColor)((a & 0x30) >> 4);
        
            // RSSI bytes are read as signed, so 0xB5 becomes -75 rather than 181.
            RssiA = (sbyte)data[index + 3];
            RssiB = (sbyte)data[index + 4];
         
            if (IsScanData) {
                Scan.Freq = ChMem.GetFreqFromMsgPayload(data, index + 5, 250, _endianness);
            }
            else {
                NoScan.AudioDevLevel = data[index + 5];
                NoScan.AudioDevPeak = data[index + 6];
                // The byte counts tens of percent, so 7 gives 70. A byte of 11 would give 110,
                // which is above 100 and is reported as 0.
                NoScan.BatteryCharge = data[index + 7]*10;
                if (NoScan.BatteryCharge > 100) {
                    NoScan.BatteryCharge = 0;
                }
            }
           
        }
        #endregion
    }
}
