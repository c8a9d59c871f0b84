/*
 * Supplies a chart axis with major ticks at exactly the frequencies it is given, and no minor
 * ticks.
 */
using System;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Wpf_SelvaVio.Devices.MPR60Iem.Settings
{
    public class FrequencyTickProvider : NumericTickProvider
    {
        private double[] _frequencies = Array.Empty<double>();

        public void SetFrequencies(double[] frequencies)
        {
            // A null argument is stored as an empty array, so GetMajorTicks never returns null.
            _frequencies = frequencies ?? Array.Empty<double>();
        }

        public override double[] GetMajorTicks(IAxisParams axis)
        {
            return _frequencies;
        }

        public override double[] GetMinorTicks(IAxisParams axis)
        {
            return Array.Empty<double>();
        }
    }
}
