/*
 * Holds signal and noise level readings for an unweighted signal-to-noise test and reduces each
 * list to a mean. SNLevel stores the absolute difference of the two means and is written to the
 * log only when the test passed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.MRK980.Service
{
    public class NotWeightedSNTest : TransmitterCalibrationTest
    {
        #region Properties

        public List<double> SignalLevel { get; private set; }
        public List<double> NoiseLevel { get; private set; }
        public double SNLevel;

        public NotWeightedSNTestState State;
        public double DcCutBackup;
        public double CheckSetupLevel;

        #endregion

        #region Constructors
        public NotWeightedSNTest(string name, int id, string code) : base(name, id, code)
        {
            SignalLevel = new List<double>();
            NoiseLevel = new List<double>();
            // Reset clears both lists but leaves SNLevel at its last value.
            Reset();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reset all test entity 
        /// </summary>
        public void Reset()
        {
            State = NotWeightedSNTestState.Idle;
            SignalLevel.Clear();
            NoiseLevel.Clear();
        }
        
        public void CalculateSN()
        {
            // Math.Abs makes the operand order irrelevant; for example, a noise mean of −60 and a
            // signal mean of −2 give 58.
            SNLevel = Math.Abs(CalculateMean(NoiseLevel, 3) - CalculateMean(SignalLevel, 3));
        }
        
        #endregion

        #region ITestProcedureResult methods

        public override void AddDetailsResultsToLog(XElement root)
        {
            // A test that failed or did not run adds no AudioSN attribute, so a log entry for it
            // carries only the attributes AddRecord writes.
            if (Result == TestExecution.Pass)
            {
                root.Add(new XAttribute("AudioSN", string.Format("{0:F2}", SNLevel)));
            }
        }
        #endregion
    }
}
