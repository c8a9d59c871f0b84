using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Documents;
using ReactiveUI;
using SeldeVo;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Test record per DUT fo for local (global) during application run
    /// </summary>
    public class TestExecutionRecord : ViewModelBase
    {
        #region Members

        private string _model;
        private string _serial;
        private string _fw;
        private string _hwRev;
        private DateTime _startTime;
        private DateTime _stopTime;
        private ObservableCollection<Inline> _executedTests;

        internal Dictionary<int, TransmitterCalibrationTest> TestExecuted;
        #endregion

        #region Properties

        public string Model
        {
            get => _model;
            private set => this.RaiseAndSetIfChanged(ref _model, value);
        }

        public string Serial
        {
            get => _serial;
            private set => this.RaiseAndSetIfChanged(ref _serial, value);
        }

        public string FW
        {
            get => _fw;
            private set => this.RaiseAndSetIfChanged(ref _fw, value);
        }

        public string HwRev
        {
            get => _hwRev;
            private set => this.RaiseAndSetIfChanged(ref _hwRev, value);
        }

        public DateTime StartTime
        {
            get => _startTime;
            private set => this.RaiseAndSetIfChanged(ref _startTime, value);
        }

        public DateTime StopTime
        {
            get => _stopTime;
            private set => this.RaiseAndSetIfChanged(ref _stopTime, value);
        }

        public ObservableCollection<Inline> ExecutedTestsColoredResult
        {
            get => _executedTests;
            set => this.RaiseAndSetIfChanged(ref _executedTests, value);
        }

        /// <summary>
        /// If the record is from runnign test scope finished or not
        /// </summary>
        public bool IsRunning { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Private so every record comes from Create or CreateFromLog with both collections already
        /// allocated.
        /// </summary>
        private TestExecutionRecord()
        {
            _executedTests = new ObservableCollection<Inline>();
            TestExecuted = new Dictionary<int, TransmitterCalibrationTest>();
        }

        /// <summary>
        /// Create test record for device under test(DUT) when test procedure starts
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static TestExecutionRecord Create(WDevice device)
        {
            // StopTime stays at its default value until Close is called.
            return new TestExecutionRecord() { IsRunning = true, Model = WDevice.GetCommercialName(device.DeviceModel), Serial = device.Serial.Value, FW = device.ProductVer.ToString(), HwRev = device.MainProcessor.DeviceData.ID.HWRev.ToString(), StartTime = DateTime.Now };
        }

        /// <summary>
        /// Crreate test recrod for device under test (DUT) from input parameters
        /// </summary>
        /// <param name="model">DUT model name</param>
        /// <param name="serial">DUT serial number</param>
        /// <param name="fw">DUT firmware version</param>
        /// <param name="hwRev">DUT HW revision</param>
        /// <returns>New instance of test execution</returns>
        public static TestExecutionRecord CreateFromLog(DateTime start, DateTime stop, string model, string serial, string fw, string hwRev)
        {
            // Records read from the log get only the coloured result runs. TestExecuted stays
            // empty, so AreAllPassed returns true for them.
            return new TestExecutionRecord() { IsRunning = false, Model= model, Serial = serial, FW = fw, HwRev = hwRev, StartTime = start, StopTime = stop };
        }

        #endregion

        #region Public mehods

        /// <summary>
        /// Check execution results for DUT
        /// </summary>
        /// <returns>False when any of exeecuted test faulty, otherwise true when pass</returns>
        public bool AreAllPassed()
        {
            // Only Fail counts, so an empty record or one with NotExecuted results still passes.
            foreach (var kvp in TestExecuted)
            {
                if (kvp.Value.Result == TestExecution.Fail)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stop test execution - set stop time
        /// </summary>
        public void Close()
        {
            StopTime = DateTime.Now;
            IsRunning = false;
        }

        public void AddTestResult(TransmitterCalibrationTest testData, TestExecution result)
        {
            // A test ID that is already recorded is ignored along with its new result, so the
            // first result per ID is kept.
            if (!TestExecuted.ContainsKey(testData.ID))
            {
                TestExecuted.Add(testData.ID, testData);
                // The result is stored on the test object itself, and AddRecord later reads it
                // from there.
                testData.Result = result;
                AddTestResult(testData.TestCode, result);
            }
        }

        public void AddTestResult(string code, TestExecution result)
        {
            // The comma separator goes before every run except the first.
            if (ExecutedTestsColoredResult.Count > 0)
            {
                ExecutedTestsColoredResult.Add(new Run { Text = ", " });
            }

            var run = new Run { Text = code };
            switch (result)
            {
                case TestExecution.Pass:
                    run.Foreground = Brushes.LightGreen;
                    break;
                case TestExecution.Fail:
                    run.Foreground = Brushes.Red;
                    break;
                // Other results keep the default text colour.
                default:
                    break;
            }

            ExecutedTestsColoredResult.Add(run);
        }
        #endregion
    }
}
