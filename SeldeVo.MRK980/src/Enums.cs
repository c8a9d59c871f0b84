/*
 * Declares the enumerations shared across the namespace; every type is public except ServiceEvent,
 * which is internal. Members take implicit values counting up from zero, except
 * ServiceTestId.None, which is set explicitly.
 */
namespace SeldeVo.MRK980
{
    public enum Rx
    {
        RX1,
        RX2,
        /// <summary>
        /// RX_NUM equals 2, the count of the members above it, and stays a valid count only while
        /// new receivers are inserted before it.
        /// </summary>
        RX_NUM,
    };

    public enum Diversity
    {
        A,
        B,
        /// <summary>
        /// NUM equals 2, the count of the diversity members before it.
        /// </summary>
        NUM
    }

    public enum Booster
    {
        A,
        B,
        AB
    }

    public enum RxBandwidth
    {
        Narrow,
        Wide
    }

    public enum CalToneOut
    {
        Main,
        Aux,
        MainAux
    }

    public enum CalToneMode
    {
        Tone,
        Sweep
    }

    public enum CalToneFreq
    {
        /// <summary>
        /// Values follow declaration order, so Freq_1000 is 0 and Freq_440 is 1: the number is an
        /// index, not the frequency.
        /// </summary>
        Freq_1000,
        Freq_440,
        Freq_442,
        Freq_444
    }

    public enum CalToneSweepFreqStep
    {
        Octave,
        Octave_1_3,
        Octave_1_6,
        Octave_1_12,
        Octave_1_24
    }

    public enum CalToneSweepTimeStep
    {
        Time_100ms,
        Time_1s,
    }

    public enum PresetType
    {
        User,
        Preset
    }

    public enum ServiceTestId
    {
        FrequencyResponse,
        Distortion1KHz,
        NotWeightedSN,
        SubCarrierModulation,
        SubCarrierCalibration,
        SubCarrierCalibrationUn,
        /// <summary>
        /// None is pinned to 255, clear of the test values 0 to 5, so new tests can be appended
        /// without colliding.
        /// </summary>
        None = 0xFF
    }

    public enum ServiceTestResult
    {
        Success,
        Failed,
        Cancelled,
    };


    public enum ExpBoardType
    {
        None,
        Exp1,
        Exp2,
        Exp3
    };

    public enum SubCarrierIndex
    {
        NoData,
        Talk,
        Lazy1,
        Lazy2,
        Lazy3,
        Squelch
    }

    public enum MacId
    {
        Mac,
        DanteMac1,
        DanteMac2,
        /// <summary>
        /// NUM equals 3, the count of the MAC identifiers before it.
        /// </summary>
        NUM
    }

    internal enum ServiceEvent
    {
        TestStarted,
        TestStopped,
        TestRunning,
        RmsDetector
    }

    public enum ServiceCommand
    {
        InternalGenerator,
        RmsRivelator,
        NotchFilter
    }

}
