/*
 * Holds the steps of the service window's control loop and of each bench test's state machine.
 * Each test enum starts with Idle, which has the value 0 and is therefore what a new, unassigned
 * field of that type holds.
 */
namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Steps of the service window's control loop, from the DUT search to a running test.
    /// </summary>
    public enum ControlLogicState
    {
        Reset,
        SearchingDut,
        DutConnected,
        InitializingForTest,
        InitializationFailed,
        Ready,
        TestRunning,
        TestCancelled
    }

    /// <summary>
    /// Deviation is measured at nominal and maximum level, once without and once with the notch.
    /// </summary>
    public enum DistortionTestState
    {
        Idle,
        MeasureNominalDeviation,
        MeasureMaximumDeviation,
        MeasureMaximumDeviationNotch,
        MeasureNominalDeviationNotch
    }

    public enum NotWeightedSNTestState
    {
        Idle,
        CheckSetup,
        MeasureSignal,
        MeasureNoise
    }

    public enum SubCarrierCalibrationTestState
    {
        Idle,
        Init,
        SetDutFreq,
        MinimumWaitAfterFreqSet,
        WaitForRssiLevel,
        WaitForStableSubCarrierDeviation,
        AdjustSubCarrierDeviation,
        StoreCalbrationData,
        ChangeHwRev,
        ChangeCalibMode,
        ChangeCalibModeVerify,
        ChangeOption,
        ChangeOptionVerify
    }

    /// <summary>
    /// The first six steps of the calibration enum, with the same names, with no adjust, store or
    /// change steps, since this test only measures.
    /// </summary>
    public enum SubCarrierModulationTestState
    {
        Idle,
        Init,
        SetDutFreq,
        MinimumWaitAfterFreqSet,
        WaitForRssiLevel,
        WaitForStableSubCarrierDeviation
    }
}
