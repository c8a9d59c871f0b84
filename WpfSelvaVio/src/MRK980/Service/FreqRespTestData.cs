using System.Collections.Generic;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Audio frequency response test: the sweep points (level in dB keyed by frequency in Hz) and
    /// the audio check value reported apart from them.
    /// </summary>
    public class FreqRespTestData : TransmitterCalibrationTest
    {
        public Dictionary<double, double> Values { get; private set; } = new Dictionary<double, double>();
        public double TestAudioValue;

        public FreqRespTestData(string name, int id, string code) : base(name, id, code)
        {
            Reset();
        }

        /// <summary>
        /// Forgets the points and the audio check value of the previous sweep.
        /// </summary>
        public void Reset()
        {
            Values.Clear();
            TestAudioValue = double.NaN;
        }
    }
}
