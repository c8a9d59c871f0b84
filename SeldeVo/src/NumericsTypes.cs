/*
 * Enumerations for scan filter bandwidth, preset kind and NR modes.
 */
namespace SeldeVo
{
    /// <summary>
    /// None is -1, so Narrow and Wide follow as 0 and 1.
    /// </summary>
    public enum ScanFilterBw { None = -1, Narrow, Wide }

    public enum PresetType { User, Preset }

    /// <summary>
    /// Values are explicit and not contiguous, for example 3 to 9 and 12 to 15 have no member, so
    /// casting an arbitrary byte may give a value with no name.
    /// </summary>
    public enum NR
    {
        A_FLAT = 0,
        A_NONE = 1,
        A_75us = 2,
        A_NR = 10,
        A_ENR = 11,
        D_DSP_FLAT = 16,
        D_DSP_NONE = 17,
        D_DSP_NONE_75us = 18,
        D_DSP_RAW = 19,
        D_DSP_IFB = 20,
        D_DSP_ENS_IFB = 21,
        D_DSP_ENS = 22,
        D_DSP_JNS = 23,
        D_DSP_JNR = 24,
        D_DSP_JNC = 25,
        D_DSP_NR = 26,
        D_DSP_ENR = 27,
        D_DSP_ENR_C = 28,
        D_DSP_ENR_V1_2 = 29,
        D_DSP_ENC_V1_2 = 30,
        D_DSP_SEN = 32,
        D_DSP_SU = 33,
        D_DSP_SK = 34,
        D_DSP_SR = 35,
        D_DSP_AL = 36,
        D_DSP_AT = 37,
        D_DSP_EVO = 38,
        D_DSP_SEN_0us = 39,
        D_DSP_OVL = 40,
        D_DSP_Q5X = 41,
        D_DSP_AFDMA = 48,
        D_USER0 = 240,
        D_USER1 = 241,
        D_USER2 = 242,
        D_USER3 = 243,
        AUTOSETUP = 254,
        UNAVAILABLE = 255
    }
}
