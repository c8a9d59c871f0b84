using System;
using Norberio.Common.Exceptions;

namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// Configuration of one receiver module (CONFIG reply at the module's address): tuning range,
    /// channel memory size and the outputs the module is fitted with. Until the reply comes the
    /// channel memory keeps the size the module's channel memory manager is built with.
    /// </summary>
    public class ModuleConfig : DeviceData, ISetFromPayload
    {
        // layout not in the code: min MHz (2 bytes), max MHz (2), PLL step Hz (2), groups (1),
        // channels (1), then one output byte: bit 0 COM transformer, bit 1 COM unbalanced,
        // bit 2 COM XLR, bit 3 GPI, bit 4 AES, bit 5 output level offset (+6 dB)
        internal const int PAYLOAD_SIZE = 2 + 2 + 2 + 1 + 1 + 1;

        public int MinFreqMHz { get; private set; }
        public int MaxFreqMHz { get; private set; }
        public int PllStepHz { get; private set; }
        public int ChMemGroups { get; private set; } = 40;
        public int ChMemChannels { get; private set; } = 60;
        public bool ComOutTrafo { get; private set; }
        public bool ComOutUnbalanced { get; private set; }
        public bool ComOutXLRPresent { get; private set; }
        public bool GPIOutPresent { get; private set; }
        public bool AESOutPresent { get; private set; }
        public bool AddOutLevelOffset { get; private set; }

        public ModuleConfig(WDevice.Endianness endianness) : base(endianness)
        {
        }

        public void SetFromPayload(byte[] data, int index)
        {
            if (data == null || (data.Length - index) < PAYLOAD_SIZE)
            {
                throw new MsgPayloadSizeException("Config: invalid payload data length.");
            }
            if (WDevice.NeedArrayReverse(_endianness))
            {
                Array.Reverse(data, index, 2);
                Array.Reverse(data, index + 2, 2);
                Array.Reverse(data, index + 4, 2);
            }
            MinFreqMHz = BitConverter.ToUInt16(data, index);
            MaxFreqMHz = BitConverter.ToUInt16(data, index + 2);
            PllStepHz = BitConverter.ToUInt16(data, index + 4);
            ChMemGroups = data[index + 6];
            ChMemChannels = data[index + 7];
            byte outputs = data[index + 8];
            ComOutTrafo = (outputs & (1 << 0)) != 0;
            ComOutUnbalanced = (outputs & (1 << 1)) != 0;
            ComOutXLRPresent = (outputs & (1 << 2)) != 0;
            GPIOutPresent = (outputs & (1 << 3)) != 0;
            AESOutPresent = (outputs & (1 << 4)) != 0;
            AddOutLevelOffset = (outputs & (1 << 5)) != 0;
        }
    }
}
