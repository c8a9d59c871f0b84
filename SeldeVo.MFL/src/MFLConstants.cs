/*
 * Enumerations for channel direction, filter choice, gain mode and channel mode. The numeric
 * values of Filter also serve as Ember+ integer ranges.
 */
namespace SeldeVo.MFL
{
    public enum ChType
    {
        RX,
        TX,
        Invalid
    }

    public enum Filter
    {
        BAND_PASS,
        EXTERNAL,
        INT_1,
        INT_2,
        NUM
    }

    public enum GainMode
    {
        Manual,
        LowNoise,
        Normal,
        HighIP3,
    }

    public enum Mode
    {
        ANT,
        IFB,

        IFB1,
        IFB2,
        IFB3,
        IFB4,

        NUM
    }
}
