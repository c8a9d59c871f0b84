using Norberio.Common;

namespace SeldeVo.MTP61
{
    /// <summary>
    /// MTP61 Main status
    /// </summary>
    public class MainStatus : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// Payload layout: one status byte, one reserved byte, then two LED bytes.
        /// </summary>
        internal const int PAYLOAD_SIZE = 4;
        /// <summary>
        /// True if Boot has failed.
        /// </summary>
        public bool BootFailed { get; internal set; }
        /// <summary>
        /// True if Device is locked.
        /// </summary>
        public bool Locked { get; internal set; }
        /// <summary>
        /// True if there are events pending.
        /// </summary>
        public bool EventsPending { get; internal set; }
        /// <summary>
        /// True if there are errors pending.
        /// </summary>
        public bool ErrorsPending { get; internal set; }
        /// <summary>
        /// True if Device is recording.
        /// </summary>
        public bool Recording { get; internal set; }
        /// <summary>
        /// True if battery is connected.
        /// </summary>
        public bool BatteryPresent { get; internal set; }
        /// <summary>
        /// Audio Led status.
        /// </summary>
        public LedColor LedAudio { get; private set; }
        /// <summary>
        /// RF Led status.
        /// </summary>
        public LedColor LedRf { get; private set; }
        /// <summary>
        /// REC Led status.
        /// </summary>
        public LedColor LedRec { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="endianness">Device endianness.</param>
        public MainStatus(WDevice.Endianness endianness) : base(endianness) { }

        /// <summary>
        /// Fill MainStatus from the raw payload.
        /// </summary>
        /// <param name="data"> Byte array containing the raw payload data, coherent with the endianness.</param>
        /// <param name="index"> Index of the first payload data in byte array.</param>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "MainStatus: null payload data.");
            DebugAssert.Assert(data.Length - index >= PAYLOAD_SIZE, "MainStatus: invalid payload data length.");

            // Byte 0 holds the status flags: bit 0 boot failed, bit 1 locked, bit 2 events, bit 3
            // errors, bit 4 recording, bit 5 battery present. Bits 6 and 7 are not read.
            byte status = data[index];
            BootFailed = (status & 0x1) != 0;
            Locked = (status & 0x2) != 0;
            EventsPending = (status & 0x4) != 0;
            ErrorsPending = (status & 0x8) != 0;
            Recording = (status & 0x10) != 0;
            BatteryPresent = (status & 0x20) != 0;

            // Skips the status byte and the reserved byte, so the LED bytes are read from offsets
            // 2 and 3.
            index = index + 2; //1st byte is reserved

            byte temp = ExtractUInt8(data, ref index);
            // Each LED takes one nibble. For example, 0x21 gives audio colour 1 and RF colour 2.
            LedAudio = (LedColor)(temp & 0x0F);
            LedRf = (LedColor)((temp & 0xF0) >> 4);
            temp = ExtractUInt8(data, ref index);
            // Only the low nibble of the last byte is used. Its high nibble is ignored.
            LedRec = (LedColor)(temp & 0x0F);
        }
    }
}
