using System;
using System.Collections.Generic;
using System.Linq;
using Abt.Controls.SciChart.Model.DataSeries;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// One range of a device's scan: the limits it scans within, the span and step chosen, the
    /// steps offered, and the data series its readings fill (one a RemoteScan.TypeDataSeries). The
    /// remote scan (RemoteScan) and the MRK9x0 panel (MRK9x0.ScanControl.ScanControl) keep their
    /// ranges in it, each tuning its receiver its own way. Frequencies are in Hz, the series' X
    /// values in MHz.
    /// </summary>
    public abstract class ScanRange
    {
        /// <summary>
        /// Without steps of its own a device offers multiples of its tuning step.
        /// </summary>
        private static readonly int[] STEP_FACTORS = { 1, 2, 4, 8 };
        // layout not in the code: the tuning step when the device gives none.
        private const int DEFAULT_PLL_STEP_HZ = 25000;

        private readonly XyDataSeries<double, double>[] _series;

        public string Title { get; }
        public int MinHz { get; }
        public int MaxHz { get; }
        public int SelMinHz { get; private set; }
        public int SelMaxHz { get; private set; }
        public int StepHz { get; private set; }
        public List<int> Steps { get; }
        public double LastFreqHz { get; internal set; } = -1;

        /// <summary>
        /// Range index of device, within the scan window's limits; the device's limits, where it
        /// gives them (limited), narrow them.
        /// </summary>
        public ScanRange(WDevice device, int index, int minFreqHz, int maxFreqHz, bool limited, int limitMinHz, int limitMaxHz, List<int> steps)
        {
            Title = string.Format("{0} RX{1}", device.Serial?.Value, index + 1);
            MinHz = limited ? Math.Max(minFreqHz, limitMinHz) : minFreqHz;
            MaxHz = limited ? Math.Min(maxFreqHz, limitMaxHz) : maxFreqHz;
            Steps = steps;
            SelMinHz = MinHz;
            SelMaxHz = MaxHz;
            StepHz = steps[0];
            _series = Enum.GetNames(typeof(RemoteScan.TypeDataSeries)).Select(name => new XyDataSeries<double, double> { SeriesName = Title + " " + name, AcceptsUnsortedData = true }).ToArray();
        }

        /// <summary>
        /// The steps offered for a tuning step of pllStepHz (none: the default one).
        /// </summary>
        public static List<int> StepMultiples(int pllStepHz)
        {
            return STEP_FACTORS.Select(f => f * (pllStepHz > 0 ? pllStepHz : DEFAULT_PLL_STEP_HZ)).ToList();
        }

        /// <summary>
        /// Sets the span, kept inside the limits.
        /// </summary>
        public void SetSpan(double start, double stop)
        {
            SelMinHz = (int)Math.Max(start, MinHz);
            SelMaxHz = (int)Math.Min(stop, MaxHz);
            OnSpanOrStepChanged();
        }

        public void SetStep(int stepHz)
        {
            StepHz = stepHz;
            OnSpanOrStepChanged();
        }

        protected virtual void OnSpanOrStepChanged()
        {
        }

        /// <summary>
        /// A reading adds its point to the series; a frequency below the previous one begins a new
        /// sweep, which keeps the finished one as the last sweep. With stopAtNewSweep a new sweep
        /// adds nothing and gives false: the scan is to stop.
        /// </summary>
        public bool AddReading(double freqHz, double rssA, double rssB, bool stopAtNewSweep)
        {
            if (freqHz < LastFreqHz)
            {
                CopySeries(_series[(int)RemoteScan.TypeDataSeries.RssA], _series[(int)RemoteScan.TypeDataSeries.LastRssA]);
                CopySeries(_series[(int)RemoteScan.TypeDataSeries.RssB], _series[(int)RemoteScan.TypeDataSeries.LastRssB]);
                _series[(int)RemoteScan.TypeDataSeries.RssA].Clear();
                _series[(int)RemoteScan.TypeDataSeries.RssB].Clear();
                _series[(int)RemoteScan.TypeDataSeries.RssAB].Clear();
                if (stopAtNewSweep)
                    return false;
            }
            LastFreqHz = freqHz;
            double freqMHz = freqHz / 1000000.0;
            _series[(int)RemoteScan.TypeDataSeries.RssA].Append(freqMHz, rssA);
            _series[(int)RemoteScan.TypeDataSeries.RssB].Append(freqMHz, rssB);
            _series[(int)RemoteScan.TypeDataSeries.RssAB].Append(freqMHz, Math.Max(rssA, rssB));
            UpdateMax(_series[(int)RemoteScan.TypeDataSeries.MaxRssA], freqMHz, rssA);
            UpdateMax(_series[(int)RemoteScan.TypeDataSeries.MaxRssB], freqMHz, rssB);
            return true;
        }

        private static void CopySeries(XyDataSeries<double, double> from, XyDataSeries<double, double> to)
        {
            to.Clear();
            to.Append(from.XValues.ToList(), from.YValues.ToList());
        }

        private static void UpdateMax(XyDataSeries<double, double> series, double freqMHz, double level)
        {
            int i = series.XValues.IndexOf(freqMHz);
            if (i < 0)
                series.Append(freqMHz, level);
            else if (level > series.YValues[i])
                series.YValues[i] = level;
        }

        public XyDataSeries<double, double> GetData(RemoteScan.TypeDataSeries type) => _series[(int)type];

        public void ClearData()
        {
            foreach (XyDataSeries<double, double> series in _series)
                series.Clear();
        }

        /// <summary>
        /// The lowest and highest level the range has shown.
        /// </summary>
        public double GetDataMin()
        {
            List<double> levels = _series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Min() : 0.0;
        }

        public double GetDataMax()
        {
            List<double> levels = _series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Max() : 0.0;
        }

        public bool HasSeries(string serieName) => _series.Any(s => s.SeriesName == serieName);

        /// <summary>
        /// Tunes the range's receiver to freqMhz.
        /// </summary>
        public abstract void Tune(double freqMhz);
    }
}
