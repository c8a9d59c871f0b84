/*
 * Declares numeric identifiers for preset parameters, grouped into blocks: general at 0x00, config
 * at 0x10, RF at 0x20, audio at 0x30 and mode at 0x50. Each block has a First member that shares
 * the value of its first parameter and a Last member one past its final parameter, so the block's
 * parameters span First up to but excluding Last.
 */
using System;
using Timer = System.Windows.Forms.Timer;

namespace SeldeVo.MTK952.Preset
{
    public enum Param
    {
        ConfigFirst = 0x10,
        TxName = 0x10,
        DpyBr,
        DpyTimeout,
        PwrOnStartup,
        /// <summary>
        /// ConfigLast is 0x14 because TxName through PwrOnStartup count up from 0x10 to 0x13.
        /// </summary>
        ConfigLast,

        RfFirst = 0x20,
        Gr = 0x20,
        Ch,
        Pwr,
        ExtAttEn,
        TxMode,
        RfLast,

        AudioFirst = 0x30,
        EqBypass = 0x30,
        EqLpGain,
        EqLpFreq,
        EqMidGain,
        EqMidFreq,
        EqMidQ,
        EqHpGain,
        EqHpFreq,
        AudioInAnalogGainL,
        AudioInAnalogGainR,
        AudioInDigitalGainL,
        AudioInDigitalGainR,
        AudioModGain,
        AudioInSel,
        AudioModSource,
        AudioLRLinked,
        Receiver,
        /// <summary>
        /// AudioLast is 0x41 because Receiver is 0x40, which keeps the block below ModeFirst at
        /// 0x50.
        /// </summary>
        AudioLast,

        ModeFirst = 0x50,
        ModeSel = 0x50,
        ModeHPF,
        ModeLPF,
        ModePre,
        ModeFmPeakDev,
        ModeTsq,
        ModeTsqDev,
        ModeCompander,
        ModeLast,

        /// <summary>
        /// This block is declared last but sits at 0x00, so GeneralLast is 0x03.
        /// </summary>
        GeneralFirst = 0x00,
        Name = 0x00,
        Flags,
        LockLoadFlags,
        GeneralLast
    }

    /// <summary>
    /// These values are numbered separately from Param: Receiver is 24 here but 0x40 in Param.
    /// </summary>
    public enum LoadLockParam
    {
        Name = 0,
        Gr = 1,
        Ch = 2,
        Mode = 3,
        Pwr = 4,
        Dpy = 5,
        PwrOnStartup = 6,
        EqCurve = 7,
        EqBypass = 8,
        TxMode = 9,
        ExtAttEn = 10,
        FreqMeterSlaveEn = 11,
        AfGain = 12,
        ModGain = 13,
        InSel = 14,
        ModSource = 15,
        LRGainLinked = 16,
        ModeLPF = 17,
        ModeHPF = 18,
        ModePre = 19,
        ModeFmPeakDev = 20,
        ModeTsq = 21,
        ModeTsqDev = 22,
        ModeCompander = 23,
        Receiver = 24,
    }

    /// <summary>
    /// UserMode (a user-defined mode loaded as preset) is named by the MTK952 config panel; no unit
    /// of this version reports it (layout not in the code: the next value).
    /// </summary>
    public enum Type { None, Default, User, Mode, UserMode }
}
