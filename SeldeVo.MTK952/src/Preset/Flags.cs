using System;
using static SeldeVo.WDevice;

namespace SeldeVo.MTK952.Preset
{
    /// <summary>
    /// Class for Flags attribute.
    /// </summary>
    public class Flags : DeviceData
    {
        /// <summary>
        /// Value of preset flags.
        /// </summary>
        public UInt16 Value
        {
            // Bit 0 holds the valid flag and bit 1 holds the visible flag. Header only ever stores
            // these two bits.
            get; set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SeldeVo.MTK952.Preset.Flags"/> class.
        /// </summary>
        public Flags(Endianness endianness)
            : base(endianness)
        {
            // Initial Flags.Value - valid flag = false, visible = false
            Value = 0x00;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get { return ((Value & 0x0001) != 0); }

            set
            {
                if (value == true)
                {
                    Value |= 0x0001;
                }
                else
                {
                    // Clears only bit 0 and leaves the visible bit unchanged.
                    Value &= 0xFFFE;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get { return ((Value & 0x0002) != 0); }

            set
            {
                if (value == true)
                {
                    Value |= 0x0002;
                }
                else
                {
                    // Clears only bit 1 and leaves the valid bit unchanged.
                    Value &= 0xFFFD;
                }
            }
        }

        /// <summary>
        /// Gets the byte value of the flags.
        /// </summary>
        /// <returns>The byte value.</returns>
        public byte[] GetBytes()
        {
            // BitConverter uses host byte order, so the two bytes are reversed when the device
            // endianness differs.
            byte[] flagBytes = BitConverter.GetBytes(Value);

            if (NeedArrayReverse(_endianness))
            {
                Array.Reverse(flagBytes, 0, flagBytes.Length);
            }

            return flagBytes;
        }
    }
}
