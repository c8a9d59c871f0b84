/*
 * Follows the transmitter calibration service tests by decoding device event payloads and raising
 * events for test start, stop, frequency-response points, sub-carrier modulation results and RMS
 * detector levels. RunningTest carries the current test id from one message to the next. A start
 * sets it, and a frequency-response start also clears earlier points. A stop reports the test and
 * resets RunningTest to None. Running and RMS events are delivered only when the test id in the
 * payload matches RunningTest. SetTestStartedFromPayload and SetTestStoppedFromPayload offer a
 * second decoding path: a 32-bit test id for a start, and an optional result byte for a stop.
 */
using System;
using System.Collections.Generic;
using Norberio.Common;

namespace SeldeVo.MRK980
{
    /// <summary>
    /// Carries one sub-carrier modulation result, a minimum and maximum in kHz, plus whether the
    /// test has finished.
    /// </summary>
    public class ServiceTestSubCarrierModulationRunningEventArgs : ServiceTestStartedEventArgs
    {
        public SubCarrierModulationTestData Data { get; internal set; }
        public bool Done { get; internal set; }
    }

    /// <summary>
    /// Carries one RMS detector reading and whether the measurement has finished.
    /// </summary>
    public class ServiceTestRmsDetectorEventArgs : ServiceTestStartedEventArgs
    {
        public float Level { get; internal set; }
        public bool Done { get; internal set; }
    }

    /// <summary>
    /// Collects frequency-response points in the order the device reports them.
    /// </summary>
    public class TransmitterFreqRespTest
    {
        public List<TransmitterFreqRespData> Data { get; internal set; }

        public TransmitterFreqRespTest()
        {
            Data = new List<TransmitterFreqRespData>();
        }

        /// <summary>
        /// Called when a new frequency response scane is launched by the device
        /// </summary>
        internal void Reset()
        {
            Data.Clear();
        }
    }

    public class TransmitterCalibrationTest : DeviceData
    {
        public ServiceTestId RunningTest { get; private set; }
        public TransmitterFreqRespTest TransmitterFreqRespTest;

        public event EventHandler<ServiceTestStartedEventArgs> TestStarted;
        public event EventHandler<ServiceTestStoppedEventArgs> TestStopped;
        public event EventHandler<ServiceTestFreqRespRunningEventArgs> TestFreqRespRunning;
        public event EventHandler<ServiceTestSubCarrierModulationRunningEventArgs> TestSubCarrierModulationRunning;
        public event EventHandler<ServiceTestRmsDetectorEventArgs> TestRmsDetectorEvent;

        public TransmitterCalibrationTest(WDevice.Endianness endianness)
            : base(endianness)
        {
            RunningTest = ServiceTestId.None;
            TransmitterFreqRespTest = new TransmitterFreqRespTest();
        }

        /// <summary>
        /// The first byte is the event type and the second is a test id, so at least 2 bytes are
        /// asserted. Unknown event types are ignored.
        /// </summary>
        public void SetFromPayload(byte[] data, int index)
        {
            DebugAssert.Assert(data != null, "TransmitterCalibrationTest: null payload data.");
            DebugAssert.Assert(data.Length - index >= 2, "TransmitterCalibrationTest: invalid payload data length.");

            var eventType = (ServiceEvent)ExtractUInt8(data, ref index);

            switch (eventType)
            {
                case ServiceEvent.TestStarted:
                    {
                        // RunningTest is set before the event fires, so handlers already see the
                        // new test as running.
                        RunningTest = (ServiceTestId)ExtractUInt8(data, ref index);
                        switch (RunningTest)
                        {
                            case ServiceTestId.FrequencyResponse:
                                TransmitterFreqRespTest.Reset();
                                break;
                            default:
                                break;
                        }
                        FireTestStarted(RunningTest);
                    }
                    break;
                case ServiceEvent.TestStopped:
                    {
                        var runningTest = (ServiceTestId)ExtractUInt8(data, ref index);
                        var result = (ServiceTestResult)ExtractUInt8(data, ref index);
                        // The stop event uses the test id from the payload. RunningTest is reset
                        // only afterwards, so handlers can still read the test that was running.
                        FireTestStopped(runningTest, result);
                        RunningTest = ServiceTestId.None;
                    }
                    break;
                case ServiceEvent.TestRunning:
                    {
                        var runningTest = ExtractUInt8(data, ref index);
                        // Progress for a test other than the current one is dropped, for example
                        // any running event received while RunningTest is None.
                        if ((int)RunningTest == runningTest)
                        {
                            switch (RunningTest)
                            {
                                case ServiceTestId.FrequencyResponse:
                                    {
                                        // The 9-byte minimum covers a 32-bit frequency, a 32-bit
                                        // float level and a one-byte flag. Object initializers run
                                        // in textual order, so the fields are read in that
                                        // sequence.
                                        DebugAssert.Assert(data.Length - index >= 9, "TransmitterCalibrationTest: invalid payload data length for frequency response event.");
                                        TransmitterFreqRespData respData = new TransmitterFreqRespData
                                        {
                                            FrequencyHz = ExtractUInt32(data, ref index),
                                            Level = ExtractFloat(data, ref index),
                                            IsAudioCheckMeasure = ExtractBool(data, ref index),
                                        };
                                        TransmitterFreqRespTest.Data.Add(respData);
                                        FireTestFreqRespRunning(respData);
                                    }
                                    break;
                                case ServiceTestId.SubCarrierModulation:
                                    {
                                        DebugAssert.Assert(data.Length - index >= 9, "TransmitterCalibrationTest: invalid payload data length for frequency response event.");
                                        // C# evaluates arguments left to right, so min, max and
                                        // done are read from the payload in that order.
                                        FireTestSubCarrierModulationRunning(ExtractFloat(data, ref index), ExtractFloat(data, ref index), ExtractBool(data, ref index));
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                    break;
                case ServiceEvent.RmsDetector:
                    {
                        var runningTest = ExtractUInt8(data, ref index);
                        if ((int)RunningTest == runningTest)
                        {
                            DebugAssert.Assert(data.Length - index >= 5, "TransmitterCalibrationTest: invalid payload data length for RMS detector event.");
                            // The 5-byte minimum covers a float level followed by a one-byte done
                            // flag, again read left to right.
                            FireRmsDetectorEvent(RunningTest, ExtractFloat(data, ref index), ExtractBool(data, ref index));
                        }
                    }
                    break;
                default:
                    break;

            }
        }

        internal void SetTestStartedFromPayload(byte[] data, int index)
        {
            // On this path the test id is a 32-bit value rather than one byte, and the payload
            // length is not checked.
            RunningTest = (ServiceTestId)ExtractUInt32(data, ref index);
            switch (RunningTest)
            {
                case ServiceTestId.FrequencyResponse:
                    TransmitterFreqRespTest.Reset();
                    break;
                default:
                    break;
            }
            FireTestStarted(RunningTest);
        }

        internal void SetTestStoppedFromPayload(byte[] data, int index)
        {
            // The result byte is optional, and a missing byte counts as Cancelled. Either way, the
            // event reports RunningTest rather than an id from the payload.
            if (data.Length > index)
            {
                // In case of cancelled test: device seems to have test running id set to cancelled test id
                // In case of done test: device seems to have test running id set to test to done
                FireTestStopped(RunningTest, (ServiceTestResult)data[index]);
            }
            else
            {
                FireTestStopped(RunningTest, ServiceTestResult.Cancelled);
            }
            RunningTest = ServiceTestId.None;
        }

        private void FireTestStarted(ServiceTestId test)
        {
            TestStarted?.Invoke(this, new ServiceTestStartedEventArgs { TestId = test });
        }

        private void FireTestStopped(ServiceTestId test, ServiceTestResult result)
        {
            TestStopped?.Invoke(this, new ServiceTestStoppedEventArgs { TestId = test, Result = result });
        }

        private void FireTestFreqRespRunning(TransmitterFreqRespData data)
        {
            TestFreqRespRunning?.Invoke(this, new ServiceTestFreqRespRunningEventArgs { Data = data });
        }

        private void FireTestSubCarrierModulationRunning(float min, float max, bool done)
        {
            TestSubCarrierModulationRunning?.Invoke(this, new ServiceTestSubCarrierModulationRunningEventArgs 
            { 
                Data = new SubCarrierModulationTestData
                {
                    MinKHz = min,
                    MaxKHz = max,
                }, 
                Done = done, 
            });
        }

        private void FireRmsDetectorEvent(ServiceTestId testId, float value, bool done)
        {
            // TestId comes from RunningTest, so handlers can tell which test produced the level.
            TestRmsDetectorEvent?.Invoke(this, new ServiceTestRmsDetectorEventArgs
            {
                Level = value,
                Done = done,
                TestId = testId,
            });
        }
    }
}
