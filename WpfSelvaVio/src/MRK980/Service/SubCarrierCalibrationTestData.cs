using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Sub carrier calibration over six frequencies of the DUT calibration range: the sweep
    /// position, the deviation readings, the potentiometer search and the calibration tables,
    /// plus the per-frequency texts and colours shown in the window.
    /// </summary>
    public class SubCarrierCalibrationTestData : TransmitterCalibrationTest
    {
        /// <summary>
        /// Points of the sweep, one per calibration table entry.
        /// </summary>
        public const int FREQ_POINTS = 6;
        // limit not in the code: a point passes when its deviation lies within 1 dB of the nominal one
        protected const double MAX_DEV_RATIO_TOLERANCE_DB = 1.0;

        public bool ChangeToUnOpt;
        public SubCarrierCalibrationTestState State;
        public bool ExecuteForVerification;
        public int Timeout;
        public float BackupSubCarrierBw;
        public double SubCarrierMaxNominalDeviation;

        public int FrequencyIndex;
        public double TuningFreqStepMHz;
        public double TunedFrequencyMHz;
        public int TunedFrequency;

        public double MaxDev;
        public double PrevMaxDev;
        public int StabilityDevCounter;
        public bool VerifyIfCalibrationNeeded;
        public sbyte PotChange;
        public int LastPotValue;
        public byte NewHwRev;

        public byte[] OrigCalTable = new byte[FREQ_POINTS];
        public byte[] NewCalTable = new byte[FREQ_POINTS];
        public double[] MeasuredMaxDevRatio = new double[FREQ_POINTS];

        private string _subCarrierFreq1, _subCarrierFreq2, _subCarrierFreq3, _subCarrierFreq4, _subCarrierFreq5, _subCarrierFreq6;
        private string _subCarrierDev1, _subCarrierDev2, _subCarrierDev3, _subCarrierDev4, _subCarrierDev5, _subCarrierDev6;
        private Brush _subCarrierColor1, _subCarrierColor2, _subCarrierColor3, _subCarrierColor4, _subCarrierColor5, _subCarrierColor6;

        public string SubCarrierFreq1 { get => _subCarrierFreq1; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq1, value); }
        public string SubCarrierFreq2 { get => _subCarrierFreq2; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq2, value); }
        public string SubCarrierFreq3 { get => _subCarrierFreq3; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq3, value); }
        public string SubCarrierFreq4 { get => _subCarrierFreq4; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq4, value); }
        public string SubCarrierFreq5 { get => _subCarrierFreq5; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq5, value); }
        public string SubCarrierFreq6 { get => _subCarrierFreq6; set => this.RaiseAndSetIfChanged(ref _subCarrierFreq6, value); }

        public string SubCarrierDev1 { get => _subCarrierDev1; set => this.RaiseAndSetIfChanged(ref _subCarrierDev1, value); }
        public string SubCarrierDev2 { get => _subCarrierDev2; set => this.RaiseAndSetIfChanged(ref _subCarrierDev2, value); }
        public string SubCarrierDev3 { get => _subCarrierDev3; set => this.RaiseAndSetIfChanged(ref _subCarrierDev3, value); }
        public string SubCarrierDev4 { get => _subCarrierDev4; set => this.RaiseAndSetIfChanged(ref _subCarrierDev4, value); }
        public string SubCarrierDev5 { get => _subCarrierDev5; set => this.RaiseAndSetIfChanged(ref _subCarrierDev5, value); }
        public string SubCarrierDev6 { get => _subCarrierDev6; set => this.RaiseAndSetIfChanged(ref _subCarrierDev6, value); }

        public Brush SubCarrierColor1 { get => _subCarrierColor1; set => this.RaiseAndSetIfChanged(ref _subCarrierColor1, value); }
        public Brush SubCarrierColor2 { get => _subCarrierColor2; set => this.RaiseAndSetIfChanged(ref _subCarrierColor2, value); }
        public Brush SubCarrierColor3 { get => _subCarrierColor3; set => this.RaiseAndSetIfChanged(ref _subCarrierColor3, value); }
        public Brush SubCarrierColor4 { get => _subCarrierColor4; set => this.RaiseAndSetIfChanged(ref _subCarrierColor4, value); }
        public Brush SubCarrierColor5 { get => _subCarrierColor5; set => this.RaiseAndSetIfChanged(ref _subCarrierColor5, value); }
        public Brush SubCarrierColor6 { get => _subCarrierColor6; set => this.RaiseAndSetIfChanged(ref _subCarrierColor6, value); }

        public SubCarrierCalibrationTestData(string name, int id, string code) : base(name, id, code)
        {
            ClearResultInfo();
        }

        /// <summary>
        /// Frequency of the current sweep point: FrequencyIndex steps of TuningFreqStepMHz above
        /// minMHz, kept at maxMHz at most. Past the last point it lies above maxMHz, which ends
        /// the sweep. Example: 470 MHz, step 12, index 2 gives 494 MHz.
        /// </summary>
        public double GetNextFreqToTune(double minMHz, double maxMHz)
        {
            if (FrequencyIndex >= FREQ_POINTS)
                return double.MaxValue;
            return Math.Min(minMHz + FrequencyIndex * TuningFreqStepMHz, maxMHz);
        }

        /// <summary>
        /// Stores the stable deviation of a point as its ratio in dB to the nominal maximum and
        /// colours the point by it. Example: 2.7 kHz against 2.6 kHz gives 0.33 dB.
        /// </summary>
        public void EvaluateMeasuredMax(int index, double maxDev, int freqHz)
        {
            if (index < 0 || index >= FREQ_POINTS)
                return;
            MeasuredMaxDevRatio[index] = Math.Round(20 * Math.Log10(maxDev / SubCarrierMaxNominalDeviation), 2);
            Brush color = Math.Abs(MeasuredMaxDevRatio[index]) <= MAX_DEV_RATIO_TOLERANCE_DB ? Brushes.LightGreen : Brushes.Red;
            switch (index)
            {
                case 0: SubCarrierColor1 = color; break;
                case 1: SubCarrierColor2 = color; break;
                case 2: SubCarrierColor3 = color; break;
                case 3: SubCarrierColor4 = color; break;
                case 4: SubCarrierColor5 = color; break;
                case 5: SubCarrierColor6 = color; break;
            }
        }

        /// <summary>
        /// Empties the per-frequency texts and ratios and puts the colours back to the window's
        /// foreground.
        /// </summary>
        public void ClearResultInfo()
        {
            SubCarrierFreq1 = SubCarrierFreq2 = SubCarrierFreq3 = SubCarrierFreq4 = SubCarrierFreq5 = SubCarrierFreq6 = string.Empty;
            SubCarrierDev1 = SubCarrierDev2 = SubCarrierDev3 = SubCarrierDev4 = SubCarrierDev5 = SubCarrierDev6 = string.Empty;
            Brush foreground = Application.Current?.Resources["ForegroundControlBrush"] as Brush;
            SubCarrierColor1 = SubCarrierColor2 = SubCarrierColor3 = SubCarrierColor4 = SubCarrierColor5 = SubCarrierColor6 = foreground;
            for (int i = 0; i < FREQ_POINTS; i++)
                MeasuredMaxDevRatio[i] = double.NaN;
        }
    }

    /// <summary>
    /// Sub carrier modulation verification: the minimum and maximum deviation of the audio phase,
    /// then the same six-frequency sweep as the calibration, measuring only.
    /// </summary>
    public class SubCarrierModulationTestData : SubCarrierCalibrationTestData
    {
        public new SubCarrierModulationTestState State;
        public double MinKHz;
        public double MaxKHz;
        public double MinDevRatio;
        public double MaxDevRatio;

        public SubCarrierModulationTestData(string name, int id, string code) : base(name, id, code)
        {
        }

        /// <summary>
        /// Passes when the minimum and maximum deviation ratios and all six measured points lie
        /// within the tolerance; a ratio not measured (NaN) fails.
        /// </summary>
        public bool IsTestPassed()
        {
            return Math.Abs(MinDevRatio) <= MAX_DEV_RATIO_TOLERANCE_DB && Math.Abs(MaxDevRatio) <= MAX_DEV_RATIO_TOLERANCE_DB
                && MeasuredMaxDevRatio.All(r => Math.Abs(r) <= MAX_DEV_RATIO_TOLERANCE_DB);
        }
    }
}
