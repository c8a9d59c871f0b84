using System;
using System.Collections.Generic;
using System.Linq;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// The ranges of a device's scan, as the scan window counts them: by index among all ranges
    /// for the limits and steps, among the chosen ones (those to be scanned) for the spans and the
    /// data. isChosen tells a chosen range: RemoteScan's clicked ones, the MRK9x0 panel's checked.
    /// </summary>
    public class ScanRangeList<TRange> : List<TRange> where TRange : ScanRange
    {
        private readonly Func<TRange, bool> _isChosen;

        public ScanRangeList(Func<TRange, bool> isChosen)
        {
            _isChosen = isChosen;
        }

        public List<TRange> Chosen() => this.Where(_isChosen).ToList();

        /// <summary>
        /// Sets the span of range index, kept inside its limits; with checkedonly only a chosen
        /// range takes it.
        /// </summary>
        public bool SetRangeScan(double start, double stop, int index, bool checkedonly)
        {
            if (index < 0 || index >= Count || Math.Max(start, this[index].MinHz) >= Math.Min(stop, this[index].MaxHz) || (checkedonly && !_isChosen(this[index])))
                return false;
            this[index].SetSpan(start, stop);
            return true;
        }

        public bool SetSelStepFreq(int index, int stepHz)
        {
            if (index < 0 || index >= Count || stepHz <= 0)
                return false;
            this[index].SetStep(stepHz);
            return true;
        }

        public List<List<int>> GetSteps() => this.Select(r => r.Steps).ToList();

        /// <summary>
        /// Tunes the receiver of the range whose series is named serieName.
        /// </summary>
        public bool SetFrequency(string serieName, double freqMhz)
        {
            TRange range = this.FirstOrDefault(r => r.HasSeries(serieName));
            if (range == null)
                return false;
            range.Tune(freqMhz);
            return true;
        }
    }
}
