/*
 * Wraps a 16-bit zone input-enable mask. In the low byte, bits 0 and 1 are RX1 inputs 3-4 and 5-6;
 * in the high byte, bits 8 and 9 are the same inputs for RX2. Each property reads or sets only its
 * own bit in Value.
 */
namespace SeldeVo.MRK980
{
    public class ZoneInputEnable
    {
        public ushort Value { get; private set; }

        public bool RX1_In_3_4
        {
            get { return (Value & 0x01) != 0; }
            set
            {
                if (value)
                    Value |= 0x01;
                else
                    Value = (ushort)(Value & ~0x01);
            }
        }

        public bool RX1_In_5_6
        {
            get { return (Value & 0x02) != 0; }
            set
            {
                if (value)
                    Value |= 0x02;
                else
                    Value = (ushort)(Value & ~0x02);
            }
        }

        public bool RX2_In_3_4
        {
            get { return (Value & 0x0100) != 0; }
            set
            {
                if (value)
                    Value |= 0x0100;
                else
                    Value = (ushort)(Value & ~0x0100);
            }
        }

        public bool RX2_In_5_6
        {
            get { return (Value & 0x0200) != 0; }
            set
            {
                if (value)
                    Value |= 0x0200;
                else
                    Value = (ushort)(Value & ~0x0200);
            }
        }

        public ZoneInputEnable(ushort value)
        {
            // The property setters below write back the same bits, so Value keeps every bit that
            // was passed in. For example, 0x0301 sets RX1_In_3_4, RX2_In_3_4 and RX2_In_5_6.
            Value = value;
            RX1_In_3_4 = (value & 0x01) != 0;
            RX1_In_5_6 = (value & 0x02) != 0;
            RX2_In_3_4 = (value & 0x0100) != 0;
            RX2_In_5_6 = (value & 0x0200) != 0;
        }
    }
}
