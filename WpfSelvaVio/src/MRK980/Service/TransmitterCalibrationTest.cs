using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;
using ReactiveUI;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Outcome of one test in an execution record. NotExecuted tests are left out of the history log.
    /// </summary>
    public enum TestExecution
    {
        NotExecuted,
        Pass,
        Fail
    }

    /// <summary>
    /// A test result that writes its measured details into its history log element.
    /// </summary>
    public interface ITestProcedureResult
    {
        TestExecution Result { get; }
        void AddDetailsResultsToLog(XElement root);
    }

    /// <summary>
    /// Base of the transmitter calibration bench tests: name, id and code, the selection and
    /// enabling bound to the window, the result text and colour, and the level helpers the audio
    /// tests share.
    /// </summary>
    public class TransmitterCalibrationTest : ViewModelBase, ITestProcedureResult
    {
        private bool _isSelected;
        private bool _isEnabled;
        private string _resultState;
        // held as object, so that the test classes load where WPF is absent (the tests under Mono)
        private object _resultColor;

        public string Name { get; private set; }
        public int ID { get; private set; }
        public string TestCode { get; private set; }

        public TestExecution Result { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }

        public string ResultState
        {
            get => _resultState;
            set => this.RaiseAndSetIfChanged(ref _resultState, value);
        }

        public Brush ResultColor
        {
            get => (Brush)_resultColor;
            set => this.RaiseAndSetIfChanged(ref _resultColor, value);
        }

        public TransmitterCalibrationTest(string name, int id, string code)
        {
            Name = name;
            ID = id;
            TestCode = code;
            ResetResult();
        }

        /// <summary>
        /// Clears the shown result and marks the test as not executed.
        /// </summary>
        public void ResetResult()
        {
            ResultState = string.Empty;
            Result = TestExecution.NotExecuted;
        }

        /// <summary>
        /// A test without measured details adds nothing to its log element.
        /// </summary>
        public virtual void AddDetailsResultsToLog(XElement root)
        {
        }

        /// <summary>
        /// True once the last <paramref name="samples"/> levels lie within
        /// <paramref name="tolerance"/> of each other (max - min). Example: -10.1, -10.3, -9.9 with
        /// 3 and 0.5 is stable.
        /// </summary>
        public bool IsLevelStable(List<double> levels, int samples, double tolerance)
        {
            if (levels.Count < samples)
                return false;
            var last = levels.Skip(levels.Count - samples);
            return last.Max() - last.Min() <= tolerance;
        }

        /// <summary>
        /// Mean of the last <paramref name="samples"/> levels (of all of them when fewer were
        /// taken). Throws on an empty list.
        /// </summary>
        protected double CalculateMean(List<double> levels, int samples)
        {
            return levels.Skip(Math.Max(0, levels.Count - samples)).Average();
        }
    }
}
