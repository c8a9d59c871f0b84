/*
 * Decodes one main status chunk, 12 bytes in all: a UInt16 flag word whose bits 0 to 3 give boot
 * failed, events pending, errors pending and init done, then one byte each for the AC and DC LED
 * colours and for the eight input LEDs. LED bytes are cast straight to the colour enums, so a
 * value outside an enum is kept as it is.
 */
using Norberio.Common.Data;

namespace SeldeVo.MATF.Data
{
    public class MainStatus : DeviceData, IExtractChunkData
    {
        public MainStatus(WDevice.Endianness endianness) : base(endianness) { }

        #region Data

        public bool BootFailed { get; private set; }
        public bool EventsPending { get; private set; }
        public bool ErrorsPending { get; private set; }
        public bool InitDone { get; private set; }

        private LedColor _acLed;
        public LedColor AcLed { get { return _acLed; } private set { Set(ref _acLed, value); } }
        private LedColor _dcLed;
        public LedColor DcLed { get { return _dcLed; } private set { Set(ref _dcLed, value); } }

        public InputLedColor[] InputLed { get; private set; } = new InputLedColor[8];

        #endregion Data

        public void ExtractChunkData(int chunkId, byte[] data, int index, int chunkSize)
        {
            ushort flags = ExtractUInt16(data, ref index);
            BootFailed = (flags & (1 << 0)) != 0;
            EventsPending = (flags & (1 << 1)) != 0;
            ErrorsPending = (flags & (1 << 2)) != 0;
            InitDone = (flags & (1 << 3)) != 0;

            AcLed = (LedColor)data[index++];
            DcLed = (LedColor)data[index++];
            for (int i = 0; i < InputLed.Length; i++)
            {
                InputLed[i] = (InputLedColor)data[index++];
            }
        }
    }
}
