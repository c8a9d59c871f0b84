/*
 * Collects pure and notched level readings at nominal and maximum deviation for a distortion test
 * and turns them into two distortion percentages. Reset clears the four lists and marks both
 * results as NaN. CalculateDistortions fills the results once every list holds data.
 * AddDetailsResultsToLog writes only the results that are no longer NaN as attributes of a log
 * element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Wpf_SelvaVio.MRK980.Service
{
    public class DistortionTestData : TransmitterCalibrationTest
    {
        #region Properties

        public List<double> NominalDeviation { get; private set; }
        public List<double> MaximumDeviation { get; private set; }
        public List<double> MaximumNotchDeviation { get; private set; }
        public List<double> NominalNotchDeviation { get; private set; }

        public double MaximumDeviationDistortion { get; private set; }
        public double NominalDeviationDistortion { get; private set; }

        public DistortionTestState State;
        public double DcCutBackup;
        public double CheckSetupLevel;

        #endregion

        #region Constructors

        public DistortionTestData(string name, int id, string code) : base(name, id, code)
        {
            NominalDeviation = new List<double>();
            MaximumDeviation = new List<double>();

            MaximumNotchDeviation = new List<double>();
            NominalNotchDeviation = new List<double>();

            // Reset must run after the four lists exist, because it calls Clear on each of them.
            Reset();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reset all test entity 
        /// </summary>
        public void Reset()
        {
            State = DistortionTestState.Idle;
            NominalDeviation.Clear();
            MaximumDeviation.Clear();

            MaximumNotchDeviation.Clear();
            NominalNotchDeviation.Clear();

            // NaN marks a result as not calculated, and AddDetailsResultsToLog relies on it to
            // leave the attribute out.
            MaximumDeviationDistortion = double.NaN;
            NominalDeviationDistortion = double.NaN;
        }
        
        public void CalculateDistortions()
        {
            // All four lists must be non-empty; otherwise the call throws, and the previous
            // results (NaN after Reset) stay as they were.
            if (NominalDeviation.Count > 0 && MaximumDeviation.Count > 0 && MaximumNotchDeviation.Count > 0 && NominalNotchDeviation.Count > 0)
            {
                MaximumDeviationDistortion = CalculateDistortion(CalculateMean(MaximumDeviation, 3), CalculateMean(MaximumNotchDeviation, 3));
                NominalDeviationDistortion = CalculateDistortion(CalculateMean(NominalDeviation, 3), CalculateMean(NominalNotchDeviation, 3));
            }
            else
            {
                throw new InvalidOperationException("No available data to calculate distortions.");
            }
        }

        private double CalculateDistortion(double pure, double notch)
        {
            // Returns 100·10^((notch − pure)/20); for example, pure 0 and notch −40 give 100·10^−2
            // = 1.0, and equal levels give 100.
            return 100.0 * Math.Pow(10, (notch - pure) / 20.0);
        }

        #endregion

        #region ITestProcedureResult methods

        public override void AddDetailsResultsToLog(XElement root)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==, so this check does detect the
            // unset value; the number is formatted with two decimals in the current culture.
            if (! NominalDeviationDistortion.Equals(double.NaN))
            {
                root.Add(new XAttribute("ADistNom", string.Format("{0:F2}", NominalDeviationDistortion)));
            }

            if (!MaximumDeviationDistortion.Equals(double.NaN))
            {
                root.Add(new XAttribute("ADistMax", string.Format("{0:F2}", MaximumDeviationDistortion)));
            }
        }
        #endregion
    }
}
