/*
 * Declares the enums for a device's settings and state. Most members carry a System.ComponentModel
 * Description attribute that holds the display label, which can differ from the member name.
 * Values follow declaration order from zero unless set explicitly, as in the lock timeout and
 * compander enums, so the number and the label are two separate views of a member.
 */
using System.ComponentModel;

namespace SeldeVo.MPR60Iem.Data
{
    /// <summary>
    /// NUM has value 2, equal to the number of members declared before it, so it can serve as a
    /// count of A and B.
    /// </summary>
    public enum Diversity
    {
        A,
        B,
        NUM
    }

    /// <summary>
    /// The only enum here with no Description labels; Off is the zero value.
    /// </summary>
    public enum LedColor
    {
        Off,
        Red,
        Green,
        Blue
    }

    /// <summary>
    /// The labels do not match the names: Normal shows as "Up" and Inverted as "Down".
    /// </summary>
    public enum DL_DpyDirection
    {
        [Description("Up")] Normal,
        [Description("Down")] Inverted
    }

    /// <summary>
    /// Auto is 0, so each level's numeric value equals its number, for example Lev3 is 3.
    /// </summary>
    public enum DL_DpyBr
    {
        [Description("Auto")] Auto,
        [Description("1")] Lev1,
        [Description("2")] Lev2,
        [Description("3")] Lev3,
        [Description("4")] Lev4,
        [Description("5")] Lev5
    };

    /// <summary>
    /// The explicit values are the timeout in seconds, so casting Lock_30s to int gives 30, and
    /// LockOff is 0.
    /// </summary>
    public enum DL_DpyLockTimeout
    {
        [Description("OFF")] LockOff = 0,
        [Description("15 s")] Lock_15s = 15,
        [Description("30 s")] Lock_30s = 30,
        [Description("60 s")] Lock_60s = 60
    }

    public enum DL_Ledstyle
    {
        [Description("Standard")] Standard,
        [Description("Only Alarms")] OnlyAlarms,
        [Description("OFF")] Off
    }

    /// <summary>
    /// This enum and DL_BatteryModel use different numbering for names that look alike. LithiumAa
    /// is 4 here but 2 in DL_BatteryModel, so a numeric cast between the two enums does not keep
    /// the meaning.
    /// </summary>
    public enum DL_BatteryType
    {
        [Description("Unknown")] Unknown,
        [Description("None/USB")] NoneUsb,
        [Description("AA")] Aa,
        [Description("Lithium Pack")] LithiumPack,
        [Description("Lithium AA")] LithiumAa
    }

    public enum DL_BatteryModel
    {
        [Description("MPRLBP")] LithiumPack,
        [Description("LBPXL")] LithiumPackXl,
        [Description("AA Ion-Li")] LithiumAa,
        [Description("Alkaline")] Alkaline,
        [Description("Eneloop")] Eneloop,
        [Description("Ladda")] Ladda,
        [Description("Li-Energizer")] LiEnergizer,
        [Description("Li-Varta")] LiVarta,
        [Description("LiFe-Nice")] LifeNice
    }

    public enum DL_BatteryShowMode
    {
        [Description("Percent")] Percent,
        [Description("Time")] Time
    }

    /// <summary>
    /// Off is the last member, with value 2, so the zero value here is the 50 mW limit, not off.
    /// </summary>
    public enum DL_PwrLimit
    {
        [Description("50 mW")] _50Mw,
        [Description("100 mW")] _100Mw,
        [Description("OFF")] Off
    }

    public enum DL_LedTop
    {
        [Description("OFF")] Off,
        [Description("Communication")] Communication,
        [Description("Only")] Only
    }

    public enum DL_BtMode
    {
        [Description("XSS")] Xss,
        [Description("Wisy")] Wisy
    }

    public enum DL_FreqPlan
    {
        [Description("None")] None,
        [Description("EU")] Eu,
        [Description("US-CA")] UsCa,
        [Description("JP")] Jp,
        [Description("JP-1.2GHz")] Jp12Ghz,
        [Description("KR")] Kr,
        [Description("AU")] Au,
        [Description("NZ")] Nz
    }

    public enum DL_ScanMode
    {
        [Description("Channel")] Channel,
        [Description("Freq")] Freq
    }

    public enum DL_LoraMode
    {
        [Description("None")] None,
        [Description("Test")] Test
    }

    public enum DL_SyncMode
    {
        [Description("Irda")] Irda,
        [Description("Bt")] Bt
    }

    /// <summary>
    /// Afdma, value 3, shows as "3ch-IFB".
    /// </summary>
    public enum DL_OpMode
    {
        [Description("IFB")] Ifb,
        [Description("IEM")] Iem,
        [Description("IEM Low Latency")] IemLl,
        [Description("3ch-IFB")] Afdma
    }

    public enum DL_IfbLegacy
    {
        [Description("Auto setup")] AutoSetup,
        [Description("TX6 ENS-WB")] Tx6EnsWb,
        [Description("TX6 ENS-NB")] Tx6EnsNb,
        [Description("TX6 JNS-WB")] Tx6JnsWb,
        [Description("TX6 JNS-NB")] Tx6JnsNb,
        [Description("TX4 ENR-WB")] Tx4EnrWb,
        [Description("TX4 ENR-NB")] Tx4EnrNb,
        [Description("TX4 JNR-WB")] Tx4JnrWb,
        [Description("TX4 JNR-NB")] Tx4JnrNb,
        [Description("TX4 ENC-WB")] Tx4EncWb,
        [Description("TX4 ENC-NB")] Tx4EncNb,
        [Description("TX4 JNC-WB")] Tx4JncWb,
        [Description("TX4 JNC-NB")] Tx4JncNb,
        [Description("SEN")] Sen,
        [Description("EVO")] Evo,
        [Description("MTK MPR50-IFB")] MtkMpr50Ifb
    }

    public enum DL_Tsq
    {
        [Description("OFF")] Off,
        [Description("ON")] On
    }

    public enum DL_SquelchMode
    {
        [Description("Long Range")] LongRange,
        [Description("Normal")] Normal,
        [Description("User")] User
    }

    /// <summary>
    /// The numeric value does not grow linearly with the dB label. The steps are 3 dB up to 24,
    /// then 4 dB up to 40, then 6 dB. For example, _12Db is 5 and _40Db is 13.
    /// </summary>
    public enum DL_SquelchLevel
    {
        [Description("OFF")] Off,
        [Description("0 dBuV")] _0Db,
        [Description("3 dBuV")] _3Db,
        [Description("6 dBuV")] _6Db,
        [Description("9 dBuV")] _9Db,
        [Description("12 dBuV")] _12Db,
        [Description("15 dBuV")] _15Db,
        [Description("18 dBuV")] _18Db,
        [Description("21 dBuV")] _21Db,
        [Description("24 dBuV")] _24Db,
        [Description("28 dBuV")] _28Db,
        [Description("32 dBuV")] _32Db,
        [Description("36 dBuV")] _36Db,
        [Description("40 dBuV")] _40Db,
        [Description("46 dBuV")] _46Db
    }

    public enum DL_VolumeLockMode
    {
        [Description("None")] None,
        [Description("Max")] Max,
        [Description("Fixed")] Fixed
    }

    public enum DL_OutMode
    {
        [Description("Mono")] Mono,
        [Description("Stereo")] Stereo,
        [Description("Mix")] Mix
    }

    /// <summary>
    /// LR, value 2, selects both channels together.
    /// </summary>
    public enum DL_OutMono
    {
        [Description("Left")] L,
        [Description("Right")] R,
        [Description("Left + Right")] LR
    }

    public enum DL_QuickMenu
    {
        [Description("None")] None,
        [Description("Balance/Mixer")] BalanceMixer,
        [Description("Clone")] Clone,
        [Description("Group/Channel/Frequency Editing")] ChSel,
        [Description("Volume view")] VolView,
        [Description("Channel scroll within same Group")] ChScroll,
        [Description("3ch-IFB subchannel scroll")] _3ifbScroll
    }

    public enum DL_HeadphoneJack
    {
        [Description("Mono")] Mono,
        [Description("Stereo")] Stereo
    }

    /// <summary>
    /// The value times 5 gives the boost in dB, for example _10Db is 2, so 10 dB.
    /// </summary>
    public enum DL_VolumeBoost
    {
        [Description("OFF")] Off,
        [Description("5 dB")] _5Db,
        [Description("10 dB")] _10Db,
        [Description("15 dB")] _15Db
    }

    public enum DL_EqMode
    {
        [Description("Bypass")] ByPass,
        [Description("User")] User,
        [Description("Wisy EQ")] WisyEq
    }

    public enum DL_HpFilter
    {
        [Description("Flat")] Flat,
        [Description("35 Hz")] _35Hz,
        [Description("45 Hz")] _45Hz,
        [Description("60 Hz")] _60Hz,
        [Description("80 Hz")] _80Hz,
        [Description("120 Hz")] _120Hz,
        [Description("170 Hz")] _170Hz,
        [Description("240' Hz")] _240Hz,
        [Description("300 Hz")] _300Hz
    }

    /// <summary>
    /// The values are set explicitly and are not in declaration order. Enr (27) is listed before
    /// Jns (23). Enum.GetValues sorts by value, so it returns these in a different order from the
    /// one shown. Casting an unlisted number such as 26 still gives a value, but no named member.
    /// </summary>
    public enum DL_Compander
    {
        [Description("ENS-IFB")] EnsIfb = 21,
        [Description("ENS")] Ens = 22,
        [Description("ENR")] Enr = 27,
        [Description("ENC")] Enc = 28,
        [Description("JNS")] Jns = 23,
        [Description("JNR")] Jnr = 24,
        [Description("JNC")] Jnc = 25,
        [Description("3-IFB")] Afdma = 48
    }

    /// <summary>
    /// The names count from zero and the labels from one, so each label's channel number is the
    /// value plus 1. For example, Ch2 is 2 and shows "Channel 3".
    /// </summary>
    public enum DL_AfdmaChSel
    {
        [Description("Channel 1")] Ch0,
        [Description("Channel 2")] Ch1,
        [Description("Channel 3")] Ch2
    }

    /// <summary>
    /// The labels name the statistic to show for a received signal strength reading: the current
    /// value, minimum, maximum or mean.
    /// </summary>
    public enum DL_RssiDetector
    {
        [Description("Current")] Current,
        [Description("Min")] Min,
        [Description("Max")] Max,
        [Description("Mean")] Mean
    }

    public enum DL_DiversityMode
    {
        [Description("RSSI")] Rssi,
        [Description("Channel quality")] ChQuality
    }

    public enum DL_ChMod
    {
        [Description("Narrow")] Narrow,
        [Description("Wide")] Wide
    }
}
