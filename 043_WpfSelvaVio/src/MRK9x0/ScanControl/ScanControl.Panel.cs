using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Abt.Controls.SciChart.Model.DataSeries;
using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MRK9x0;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MRK9x0.ScanControl
{
    /// <summary>
    /// The scan panel of one MRK950/MRK960 module: one range per receiver, each with a box to
    /// choose it for the scan. A running scan is the receivers' remote scan; their status replies
    /// carry the scanned frequency and the RSSI of both antennas, which fill the data series the
    /// scan window draws. Frequencies are in Hz, the series' X values in MHz.
    /// </summary>
    public partial class ScanControl
    {
        /// <summary>
        /// The series of one range, as the scan window asks for them.
        /// </summary>
        public enum TypeDataSeries
        {
            RssA = 0,
            RssB = 1,
            MaxRssA = 2,
            MaxRssB = 3,
            RssAB = 4,
            LastRssA = 5,
            LastRssB = 6,
        }

        /// <summary>
        /// The steps offered for every range, multiples of the receivers' tuning step.
        /// </summary>
        private static readonly int[] STEP_FACTORS = { 1, 2, 4, 8 };
        private const int DEFAULT_PLL_STEP_HZ = 25000;
        private const int STATUS_POLL_MS = 100;

        private class Range
        {
            public Rx Rx;
            public string Title;
            public int MinHz, MaxHz;
            public int SelMinHz, SelMaxHz, StepHz;
            public List<int> Steps;
            public CheckBox Box;
            public double LastFreqHz = -1;
            public XyDataSeries<double, double>[] Series;
        }

        private readonly List<Range> _ranges = new List<Range>();
        private readonly DispatcherTimer _pollTimer;
        private bool _stopAfterEveryScan;

        public bool IsRunning { get; private set; }
        public bool IsScanRunning { get; private set; }

        public ScanControl(WDevice Device, int minFreqHz, int maxFreqHz, Window WndParent)
        {
            // Without a module (a panel built before one is found) the panel has no range.
            var proc = (Device as SeldeVo.MRK9x0.MRK9x0)?.MainProcessor as FSProc;
            int pllStep = proc != null && proc.Config.PllStepHz > 0 ? proc.Config.PllStepHz : DEFAULT_PLL_STEP_HZ;
            var panel = new StackPanel();
            foreach (Rx rx in proc?.Receivers ?? new List<Rx>())
            {
                int index = _ranges.Count;
                var range = new Range
                {
                    Rx = rx,
                    Title = String.Format("{0} RX{1}", Device.Serial?.Value, index + 1),
                    // The module's tuning range, where it is known, limits the window's.
                    MinHz = proc.Config.MaxFreqMHz > 0 ? Math.Max(minFreqHz, proc.Config.MinFreqMHz * 1000000) : minFreqHz,
                    MaxHz = proc.Config.MaxFreqMHz > 0 ? Math.Min(maxFreqHz, proc.Config.MaxFreqMHz * 1000000) : maxFreqHz,
                    Steps = STEP_FACTORS.Select(f => f * pllStep).ToList(),
                };
                range.SelMinHz = range.MinHz;
                range.SelMaxHz = range.MaxHz;
                range.StepHz = range.Steps[0];
                range.Series = Enum.GetNames(typeof(TypeDataSeries)).Select(name => new XyDataSeries<double, double> { SeriesName = range.Title + " " + name, AcceptsUnsortedData = true }).ToArray();
                range.Box = new CheckBox { Content = range.Title, Margin = new Thickness(2) };
                range.Box.Click += (s, e) => SelectionChange?.Invoke(this, new SelectionChangeEventArgs(range.Box.IsChecked == true, index));
                panel.Children.Add(range.Box);
                _ranges.Add(range);
            }
            Content = panel;
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(STATUS_POLL_MS) };
            _pollTimer.Tick += (s, e) => { foreach (Range range in ScanningRanges()) range.Rx.SendCmd_ReadStatus(); };
        }

        private IEnumerable<Range> ScanningRanges() => IsScanRunning ? SelectedRanges() : Enumerable.Empty<Range>();

        private List<Range> SelectedRanges() => _ranges.Where(r => r.Box.IsChecked == true).ToList();

        public void Enable(bool enable)
        {
            IsEnabled = enable;
        }

        public bool IsScanEnabled()
        {
            return IsEnabled;
        }

        /// <summary>
        /// Follows the receivers' replies.
        /// </summary>
        public void StartActivity(bool fromUser)
        {
            if (IsRunning)
                return;
            foreach (Range range in _ranges)
                range.Rx.DataChanged += OnRx_DataChanged;
            IsRunning = true;
        }

        public void StopActivity(bool fromUser)
        {
            Stop();
            foreach (Range range in _ranges)
                range.Rx.DataChanged -= OnRx_DataChanged;
            IsRunning = false;
        }

        /// <summary>
        /// Starts the remote scan of every chosen range.
        /// </summary>
        public void Start()
        {
            StartActivity(false);
            foreach (Range range in SelectedRanges())
            {
                range.LastFreqHz = -1;
                // layout not in the code: timeout 0 (the scan runs until it is stopped)
                range.Rx.SendCmd_StartRemoteScan(range.SelMinHz, range.SelMaxHz, range.StepHz, 0);
            }
            IsScanRunning = true;
            _pollTimer.Start();
        }

        public void Stop()
        {
            if (!IsScanRunning)
                return;
            _pollTimer.Stop();
            foreach (Range range in SelectedRanges())
                range.Rx.SendCmd_StopRemoteScan();
            IsScanRunning = false;
        }

        public void StopAfterEveryScan(bool stop)
        {
            _stopAfterEveryScan = stop;
        }

        /// <summary>
        /// A scan reply adds its point to the range's series; a frequency below the previous one
        /// begins a new sweep, which keeps the finished one as the last sweep.
        /// </summary>
        private void OnRx_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnRx_DataChanged(sender, e)));
                return;
            }
            Range range = _ranges.FirstOrDefault(r => r.Rx == sender);
            if (range == null || !IsScanRunning || (NETv2Msg.Cmd)e.Command != NETv2Msg.Cmd.STATUS || !range.Rx.Status.Common.ScanData)
                return;
            double freqHz = range.Rx.Status.Scan.Freq;
            if (freqHz < range.LastFreqHz)
            {
                CopySeries(range.Series[(int)TypeDataSeries.RssA], range.Series[(int)TypeDataSeries.LastRssA]);
                CopySeries(range.Series[(int)TypeDataSeries.RssB], range.Series[(int)TypeDataSeries.LastRssB]);
                range.Series[(int)TypeDataSeries.RssA].Clear();
                range.Series[(int)TypeDataSeries.RssB].Clear();
                range.Series[(int)TypeDataSeries.RssAB].Clear();
                if (_stopAfterEveryScan)
                {
                    Stop();
                    return;
                }
            }
            range.LastFreqHz = freqHz;
            double freqMHz = freqHz / 1000000.0;
            double rssA = range.Rx.Status.Common.RssiAdBuV;
            double rssB = range.Rx.Status.Common.RssiBdBuV;
            range.Series[(int)TypeDataSeries.RssA].Append(freqMHz, rssA);
            range.Series[(int)TypeDataSeries.RssB].Append(freqMHz, rssB);
            range.Series[(int)TypeDataSeries.RssAB].Append(freqMHz, Math.Max(rssA, rssB));
            UpdateMax(range.Series[(int)TypeDataSeries.MaxRssA], freqMHz, rssA);
            UpdateMax(range.Series[(int)TypeDataSeries.MaxRssB], freqMHz, rssB);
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

        public void SelectAll(bool select)
        {
            foreach (Range range in _ranges)
                range.Box.IsChecked = select;
        }

        public int GetNum()
        {
            return _ranges.Count;
        }

        public int GetNumSelected()
        {
            return SelectedRanges().Count;
        }

        /// <summary>
        /// Sets the span of range index, kept inside its limits; with checkedonly only a chosen
        /// range takes it.
        /// </summary>
        public bool SetRangeScan(double start, double stop, int index, bool checkedonly)
        {
            if (index < 0 || index >= _ranges.Count || start >= stop || (checkedonly && _ranges[index].Box.IsChecked != true))
                return false;
            Range range = _ranges[index];
            range.SelMinHz = (int)Math.Max(start, range.MinHz);
            range.SelMaxHz = (int)Math.Min(stop, range.MaxHz);
            return true;
        }

        public int GetMinFreq(int index) => _ranges[index].MinHz;

        public int GetMaxFreq(int index) => _ranges[index].MaxHz;

        // The Sel* and data members count the chosen ranges only, as the scan window does.
        public int GetSelMinFreq(int index) => SelectedRanges()[index].SelMinHz;

        public int GetSelMaxFreq(int index) => SelectedRanges()[index].SelMaxHz;

        public int GetSelStepFreq(int index) => _ranges[index].StepHz;

        public bool SetSelStepFreq(int index, int stepHz)
        {
            if (index < 0 || index >= _ranges.Count || stepHz <= 0)
                return false;
            _ranges[index].StepHz = stepHz;
            return true;
        }

        public List<List<int>> GetSteps()
        {
            return _ranges.Select(r => r.Steps).ToList();
        }

        public object GetData(int index, TypeDataSeries type)
        {
            return SelectedRanges()[index].Series[(int)type];
        }

        public void ClearData(int index)
        {
            foreach (XyDataSeries<double, double> series in _ranges[index].Series)
                series.Clear();
        }

        /// <summary>
        /// The lowest and highest level the chosen range has shown (dBuV).
        /// </summary>
        public object GetDataMin(int index)
        {
            List<double> levels = SelectedRanges()[index].Series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Min() : 0.0;
        }

        public object GetDataMax(int index)
        {
            List<double> levels = SelectedRanges()[index].Series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Max() : 0.0;
        }

        public string GetDataTitle(int index)
        {
            return SelectedRanges()[index].Title;
        }

        /// <summary>
        /// Tunes the receiver of the range whose series is named serieName.
        /// </summary>
        public bool SetFrequency(string serieName, double freqMhz)
        {
            Range range = _ranges.FirstOrDefault(r => r.Series.Any(s => s.SeriesName == serieName));
            if (range == null)
                return false;
            range.Rx.SendCmd_WriteTuneFreq(freqMhz);
            return true;
        }

        public bool SetSelected(int index, bool selected)
        {
            if (index < 0 || index >= _ranges.Count)
                return false;
            _ranges[index].Box.IsChecked = selected;
            return true;
        }

        public bool IsSelected(int index) => _ranges[index].Box.IsChecked == true;

        public bool IsClicked(int index) => IsSelected(index);
    }
}
