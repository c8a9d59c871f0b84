/*
 * Input-side enums: LED colors, the eight slot ids numbered 0 to 7, and slot kinds.
 */
namespace SeldeVo.MATF.Data
{
    public enum InputLedColor
    {
        Off = 0,
        Red,
        Green,
        Blue,
        OffGreen,
        OffBlue
    }

    public enum InputSlotId
    {
        IN_1 = 0,
        IN_2,
        IN_3,
        IN_4,
        IN_5,
        IN_6,
        IN_7,
        IN_8
    }

    public enum InputSlotType
    {
        /// <summary>
        /// Unknown sits at -1, so Rf takes zero and Optical one.
        /// </summary>
        Unknown = -1,
        Rf = 0,
        Optical
    }
}
