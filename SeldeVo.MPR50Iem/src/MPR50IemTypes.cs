namespace SeldeVo.MPR50Iem
{
    public enum LedColor
    {
        Off   = 0,
        Red   = 1,
        Green = 2,
        Blue  = 3,
    }

    public enum LineOut
    {
        On         = 0,
        OffSquelch = 1,
        OffPilot   = 2,
        OffLowBat  = 3,
    }

    public enum QuickMenu
    {
        BalanceMix = 0,
        Clone      = 1,
        Channel    = 2,
        Volume     = 3,
        OFF        = 4,
    }

    public enum RxSigType
    {
        /// <summary>
        /// Zero is the default of any unset RxSigType field, so an unassigned value reads as
        /// Invalid.
        /// </summary>
        Invalid = 0,
        Mono    = 1,
        Stereo  = 2,
        None    = 3,
    }

    public enum VolBoost
    {
        VolBoost_OFF = 0,
        VolBoost_5dB = 1,
        VolBoost_10dB = 2,
        VolBoost_15dB = 3,
        /// <summary>
        /// Equals the number of boost levels above it (four: off, 5, 10 and 15 dB), so it is a
        /// count rather than a level.
        /// </summary>
        VolBoost_Count = 4
    }
}
