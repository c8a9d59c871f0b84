/*
 * Data and event-argument classes for service tests. Their setters are internal, so only code in
 * this assembly fills them.
 */
using System;
using Norberio.Common;

namespace SeldeVo.MRK980
{
    public class TransmitterFreqRespData
    {
        public double FrequencyHz { get; internal set; }
        public double Level { get; internal set; }
        public bool IsAudioCheckMeasure { get; internal set; }
    }

    public class ServiceTestStartedEventArgs : EventArgs 
    {
        public ServiceTestId TestId { get; internal set; }
    }

    /// <summary>
    /// The stopped and frequency-response arguments derive from the started arguments, so each also
    /// carries TestId.
    /// </summary>
    public class ServiceTestStoppedEventArgs : ServiceTestStartedEventArgs
    {
        public ServiceTestResult Result { get; internal set; }
    }

    public class ServiceTestFreqRespRunningEventArgs : ServiceTestStartedEventArgs
    {
        public TransmitterFreqRespData Data { get; internal set; }
    }

    public class SubCarrierModulationTestData
    {
        public float MinKHz { get; internal set; }
        public float MaxKHz { get; internal set; }
    }
}
