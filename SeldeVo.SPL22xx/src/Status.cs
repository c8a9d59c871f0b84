/*
 * Decodes a fixed-size device status payload into boolean alarm and state flags, per-channel flag
 * arrays, LED colours and two signed RF values. SetFromPayload reads the bytes in order, starting
 * at the caller's index: four flag bytes, a 32-bit LED word read through the base class helper,
 * and then two signed bytes. The endianness passed to the constructor goes to DeviceData. The same
 * Status, Led and array instances are overwritten on each call, so anyone holding a reference sees
 * the newest decoded values.
 */
using Norberio.Common;
using SeldeVo;

namespace SeldeVo.SPL22xx
{
    public class Status : DeviceData, ISetFromPayload
    {
        /// <summary>
        /// This is the sum of the layout read by SetFromPayload: 4 flag bytes, a 4-byte uint and 2
        /// signed bytes.
        /// </summary>
        internal const int PAYLOAD_SIZE = 10;
        #region Properties
        public bool BootError { get; private set; }
        public bool Locked { get; internal set; }
        public bool EventsPending { get; internal set; }
        public bool ErrorsPending { get; internal set; }
        public bool Dc1 { get; internal set; }
        public bool Dc2 { get; internal set; }
        public bool AlarmRfA { get; internal set; }
        public bool AlarmRfB { get; internal set; }

        public bool AlarmBiasPwr { get; internal set; }
        public bool AlarmOverloadA { get; internal set; }
        public bool AlarmOverloadB { get; internal set; }
        /// <summary>
        /// The AlarmVBias, In and Bias arrays are public fields of length 4, indexed in the same
        /// order as the antenna channels. SetFromPayload writes their elements in place and never
        /// replaces the arrays.
        /// </summary>
        public bool[] AlarmVBias = new bool[4];

        public bool[] AlarmIBiasLow { get; internal set; } = new bool[4];
        public bool[] AlarmIBiasHigh { get; internal set; } = new bool[4];

        public bool[] In = new bool[4];
        public bool[] Bias = new bool[4];

        public Led Leds { get; private set; }
        public int RfA { get; private set; }
        public int RfB { get; private set; }
        #endregion

        #region Constructors
        public Status(WDevice.Endianness endianness) : base(endianness)
        {
            // Leds is created once here and only updated by SetFromPayload afterwards.
            Leds = new Led();
        }
        #endregion

        #region Public members
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "Status: null payload data.");
            DebugAssert.Assert(data.Length - index >= Status.PAYLOAD_SIZE, "Status: invalid payload data length.");

            // The bits are read from least significant to most, so bit 0 of the first byte is
            // BootError and bit 7 is AlarmRfB.
            byte flags_1 = data[index++];
            BootError = (flags_1 & (1 << 0)) != 0;
            Locked = (flags_1 & (1 << 1)) != 0;
            ErrorsPending = (flags_1 & (1 << 2)) != 0;
            EventsPending = (flags_1 & (1 << 3)) != 0;
            Dc1 = (flags_1 & (1 << 4)) != 0;
            Dc2 = (flags_1 & (1 << 5)) != 0;
            AlarmRfA = (flags_1 & (1 << 6)) != 0;
            AlarmRfB = (flags_1 & (1 << 7)) != 0;

            byte flags_2 = data[index++];
            AlarmBiasPwr = (flags_2 & (1 << 0)) != 0;
            AlarmOverloadA = (flags_2 & (1 << 1)) != 0;
            AlarmOverloadB = (flags_2 & (1 << 2)) != 0;
            AlarmVBias[0] = (flags_2 & (1 << 3)) != 0;
            AlarmVBias[1] = (flags_2 & (1 << 4)) != 0;
            AlarmVBias[2] = (flags_2 & (1 << 5)) != 0;
            AlarmVBias[3] = (flags_2 & (1 << 6)) != 0;
            // The per-channel arrays do not line up with byte boundaries. The first element of
            // AlarmIBiasLow is in bit 7 of this byte, and its other three elements are in the next
            // byte. In the same way, In[0] ends the third byte.
            AlarmIBiasLow[0] = (flags_2 & (1 << 7)) != 0;

            flags_2 = data[index++];
            AlarmIBiasLow[1] = (flags_2 & (1 << 0)) != 0;
            AlarmIBiasLow[2] = (flags_2 & (1 << 1)) != 0;
            AlarmIBiasLow[3] = (flags_2 & (1 << 2)) != 0;
            AlarmIBiasHigh[0] = (flags_2 & (1 << 3)) != 0;
            AlarmIBiasHigh[1] = (flags_2 & (1 << 4)) != 0;
            AlarmIBiasHigh[2] = (flags_2 & (1 << 5)) != 0;
            AlarmIBiasHigh[3] = (flags_2 & (1 << 6)) != 0;
            In[0] = (flags_2 & (1 << 7)) != 0;


            // Only bits 0–6 of the fourth flag byte are read, and bit 7 is ignored.
            flags_2 = data[index++];
            In[1] = (flags_2 & (1 << 0)) != 0;
            In[2] = (flags_2 & (1 << 1)) != 0;
            In[3] = (flags_2 & (1 << 2)) != 0;
            Bias[0] = (flags_2 & (1 << 3)) != 0;
            Bias[1] = (flags_2 & (1 << 4)) != 0;
            Bias[2] = (flags_2 & (1 << 5)) != 0;
            Bias[3] = (flags_2 & (1 << 6)) != 0;

            // Each LED takes two bits at an even offset, and the 14 LEDs fill bits 0–27, while
            // bits 28–31 are not read. The byte order of this word comes from the endianness
            // handled by the base class.
            uint flags_3 = ExtractUInt32(data, ref index);
            Leds.Lock = Led.GetColor(flags_3, 0);
            Leds.Ant1A = Led.GetColor(flags_3, 2);
            Leds.Ant1B = Led.GetColor(flags_3, 4);
            Leds.Ant2A = Led.GetColor(flags_3, 6);
            Leds.Ant2B = Led.GetColor(flags_3, 8);
            Leds.Bias1A = Led.GetColor(flags_3, 10);
            Leds.Bias1B = Led.GetColor(flags_3, 12);
            Leds.Bias2A = Led.GetColor(flags_3, 14);
            Leds.Bias2B = Led.GetColor(flags_3, 16);
            Leds.RfA = Led.GetColor(flags_3, 18);
            Leds.RfB = Led.GetColor(flags_3, 20);
            Leds.BiasPwr = Led.GetColor(flags_3, 22);
            Leds.Dc1 = Led.GetColor(flags_3, 24);
            Leds.Dc2 = Led.GetColor(flags_3, 26);

            // Casting to sbyte sign-extends each byte, so 0xF6 becomes -10 rather than 246.
            RfA = (sbyte)data[index++];
            RfB = (sbyte)data[index++];
        }
        #endregion

        #region Inner classes
        public class Led
        {
            public LedColor Lock { get; internal set; }
            public LedColor Ant1A { get; internal set; }
            public LedColor Ant1B { get; internal set; }
            public LedColor Ant2A { get; internal set; }
            public LedColor Ant2B { get; internal set; }
            public LedColor Bias1A { get; internal set; }
            public LedColor Bias1B { get; internal set; }
            public LedColor Bias2A { get; internal set; }
            public LedColor Bias2B { get; internal set; }
            public LedColor RfA { get; internal set; }
            public LedColor RfB { get; internal set; }
            public LedColor BiasPwr { get; internal set; }
            public LedColor Dc1 { get; internal set; }
            public LedColor Dc2 { get; internal set; }

            /// <summary>
            /// The two bits at the given offset are shifted down and masked. For example, flags
            /// 0x24 (binary 100100) gives 1 at index 2 and 2 at index 4. The result is cast
            /// directly to LedColor, so the value range is 0–3.
            /// </summary>
            internal static LedColor GetColor(uint flags, int index)
                => (LedColor)((flags >> index) & 0x0003);
        }
        #endregion
    }
}
