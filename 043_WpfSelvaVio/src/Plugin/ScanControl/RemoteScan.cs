using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Abt.Controls.SciChart.Model.DataSeries;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// The remote scan of one device, over its library's remote-scan members: one range a scan
    /// channel (IRemoteScanChannel) of its main processor (IRemoteScanDevice), within the device's
    /// scan ranges and the scan window's limits. A range is clicked to be scanned and selected to
    /// take the range settings. The channels' scan readings fill each range's data series, which the
    /// scan window draws. Frequencies are in Hz, the series' X values in MHz. The panel of the scan
    /// window (ScanControl) shows it.
    /// </summary>
    public class RemoteScan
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
        /// Without steps of its own a device offers multiples of its tuning step.
        /// </summary>
        private static readonly int[] STEP_FACTORS = { 1, 2, 4, 8 };
        // layout not in the code: the tuning step when the device gives none, the status poll and
        // auto status periods, and the scan timeout (0: the scan runs until it is stopped).
        private const int DEFAULT_PLL_STEP_HZ = 25000;
        private const int STATUS_POLL_MS = 100;
        private const int AUTOSTATUS_PERIOD_MS = 100;
        private const int SCAN_TIMEOUT = 0;

        public class Range : INotifyPropertyChanged
        {
            private bool _clicked;
            private bool _selected;

            public IRemoteScanChannel Channel { get; internal set; }
            public string Title { get; internal set; }
            public int MinHz { get; internal set; }
            public int MaxHz { get; internal set; }
            public int SelMinHz { get; internal set; }
            public int SelMaxHz { get; internal set; }
            public int StepHz { get; internal set; }
            public List<int> Steps { get; internal set; }
            internal double LastFreqHz = -1;
            internal XyDataSeries<double, double>[] Series;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Chosen to be scanned.
            /// </summary>
            public bool Clicked
            {
                get => _clicked;
                set { _clicked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Clicked))); }
            }

            /// <summary>
            /// Chosen to take the range settings.
            /// </summary>
            public bool Selected
            {
                get => _selected;
                set { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
            }

            public string Text => string.Format("{0:0.000}-{1:0.000} MHz, {2:0.###} kHz", SelMinHz / 1e6, SelMaxHz / 1e6, StepHz / 1e3);

            internal void OnTextChanged()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        private readonly WDevice _device;
        private readonly IRemoteScanDevice _scanDevice;
        private readonly Action<Action> _invoke;
        private readonly Action _readStatus;
        private readonly List<Range> _ranges = new List<Range>();
        private Timer _pollTimer;
        private bool _stopAfterEveryScan;

        public bool IsRunning { get; private set; }
        public bool IsScanRunning { get; private set; }
        public IReadOnlyList<Range> Ranges => _ranges;

        /// <summary>
        /// The scan filter the scan commands ask for; None, the channels' default, unless the
        /// device's receivers need another.
        /// </summary>
        public ScanFilterBw FilterBw { get; set; } = ScanFilterBw.None;

        /// <summary>
        /// invoke runs the series updates where the chart reads them (the window's thread);
        /// readStatus, when given, reads the device's status while a scan runs, for a device whose
        /// scan readings come with the statuses read from it.
        /// </summary>
        public RemoteScan(WDevice device, int minFreqHz, int maxFreqHz, Action<Action> invoke, Action readStatus)
        {
            _device = device;
            _scanDevice = (IRemoteScanDevice)device.MainProcessor;
            _invoke = invoke;
            _readStatus = readStatus;

            RemoteScanRanges bands = _scanDevice.RemoteScanRanges;
            int pllStep = (device.MainProcessor as IChMemMgr)?.ChMemValidationData?.PllSteHz ?? 0;
            List<int> steps = _scanDevice.ScanSteps ?? STEP_FACTORS.Select(f => f * (pllStep > 0 ? pllStep : DEFAULT_PLL_STEP_HZ)).ToList();
            IEnumerable<IRemoteScanChannel> channels = (device.MainProcessor.Channels ?? new List<Channel>()).OfType<IRemoteScanChannel>();
            foreach (IRemoteScanChannel channel in channels.Take(_scanDevice.ScanChannelsNum))
            {
                var range = new Range
                {
                    Channel = channel,
                    Title = string.Format("{0} RX{1}", device.Serial?.Value, _ranges.Count + 1),
                    // The device's scan ranges, where it gives them, limit the window's.
                    MinHz = bands.Count > 0 ? Math.Max(minFreqHz, bands.MinFreqHz) : minFreqHz,
                    MaxHz = bands.Count > 0 ? Math.Min(maxFreqHz, bands.MaxFreqHz) : maxFreqHz,
                    Steps = steps,
                };
                range.SelMinHz = range.MinHz;
                range.SelMaxHz = range.MaxHz;
                range.StepHz = steps[0];
                range.Series = Enum.GetNames(typeof(TypeDataSeries)).Select(name => new XyDataSeries<double, double> { SeriesName = range.Title + " " + name, AcceptsUnsortedData = true }).ToArray();
                _ranges.Add(range);
            }
        }

        /// <summary>
        /// Follows the channels' scan readings.
        /// </summary>
        public void StartActivity()
        {
            if (IsRunning)
                return;
            foreach (Range range in _ranges)
            {
                range.Channel.ScanData += OnChannel_ScanData;
                if (range.Channel is IRemoteScanChannelExt ext)
                    ext.MultipleFreqScanData += OnChannel_MultipleFreqScanData;
            }
            IsRunning = true;
        }

        public void StopActivity()
        {
            Stop();
            foreach (Range range in _ranges)
            {
                range.Channel.ScanData -= OnChannel_ScanData;
                if (range.Channel is IRemoteScanChannelExt ext)
                    ext.MultipleFreqScanData -= OnChannel_MultipleFreqScanData;
            }
            IsRunning = false;
        }

        /// <summary>
        /// Starts the remote scan of every clicked range.
        /// </summary>
        public void Start()
        {
            StartActivity();
            foreach (Range range in ClickedRanges())
            {
                range.LastFreqHz = -1;
                range.Channel.SendCmd_StartRemoteScan(range.SelMinHz, range.SelMaxHz, range.StepHz, SCAN_TIMEOUT, FilterBw);
            }
            IsScanRunning = true;
            if (_scanDevice.IsAutoStatusRequired && _device.MainProcessor is ILiveControl live)
                live.SendCmd_WriteAutoStatus(true, AUTOSTATUS_PERIOD_MS);
            if (_readStatus != null)
                _pollTimer = new Timer(s => { if (IsScanRunning) _readStatus(); }, null, STATUS_POLL_MS, STATUS_POLL_MS);
        }

        public void Stop()
        {
            if (!IsScanRunning)
                return;
            IsScanRunning = false;
            _pollTimer?.Dispose();
            _pollTimer = null;
            foreach (Range range in ClickedRanges())
                range.Channel.SendCmd_StopRemoteScan();
            if (_scanDevice.IsAutoStatusRequired && _device.MainProcessor is ILiveControl live)
                live.SendCmd_WriteAutoStatus(false, 0);
        }

        public void StopAfterEveryScan(bool stop)
        {
            _stopAfterEveryScan = stop;
        }

        /// <summary>
        /// A reading adds its point to the range's series; a frequency below the previous one
        /// begins a new sweep, which keeps the finished one as the last sweep.
        /// </summary>
        private void OnChannel_ScanData(object sender, EventArgs e)
        {
            Range range = _ranges.FirstOrDefault(r => r.Channel == sender);
            if (range == null)
                return;
            EvalScanData reading = range.Channel.EvalScanData;
            double freqHz = reading.FreqHz;
            double rssA = reading.RssiA;
            double rssB = reading.RssiB;
            _invoke(() => AddReading(range, freqHz, rssA, rssB));
        }

        /// <summary>
        /// A channel that sends its readings in batches: each one is a reading.
        /// </summary>
        private void OnChannel_MultipleFreqScanData(object sender, MultipleFreqScanDataEventArgs e)
        {
            Range range = _ranges.FirstOrDefault(r => r.Channel == sender);
            if (range == null || e.ScanData == null)
                return;
            List<EvalScanData> readings = e.ScanData.ToList();
            _invoke(() =>
            {
                foreach (EvalScanData reading in readings)
                    AddReading(range, reading.FreqHz, reading.RssiA, reading.RssiB);
            });
        }

        private void AddReading(Range range, double freqHz, double rssA, double rssB)
        {
            if (!IsScanRunning || !range.Clicked || freqHz == range.LastFreqHz)
                return;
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

        private List<Range> ClickedRanges() => _ranges.Where(r => r.Clicked).ToList();

        public void SelectAll(bool select)
        {
            foreach (Range range in _ranges)
                range.Clicked = select;
        }

        public int GetNum() => _ranges.Count;

        /// <summary>
        /// The ranges to be scanned; the Sel* and data members count these only, as the scan window
        /// does, while the step members count all ranges.
        /// </summary>
        public int GetNumSelected() => ClickedRanges().Count;

        /// <summary>
        /// Sets the span of range index, kept inside its limits; with checkedonly only a clicked
        /// range takes it.
        /// </summary>
        public bool SetRangeScan(double start, double stop, int index, bool checkedonly)
        {
            if (index < 0 || index >= _ranges.Count || start >= stop || (checkedonly && !_ranges[index].Clicked))
                return false;
            Range range = _ranges[index];
            range.SelMinHz = (int)Math.Max(start, range.MinHz);
            range.SelMaxHz = (int)Math.Min(stop, range.MaxHz);
            range.OnTextChanged();
            return true;
        }

        public int GetMinFreq(int index) => _ranges[index].MinHz;

        public int GetMaxFreq(int index) => _ranges[index].MaxHz;

        public int GetSelMinFreq(int index) => ClickedRanges()[index].SelMinHz;

        public int GetSelMaxFreq(int index) => ClickedRanges()[index].SelMaxHz;

        public int GetSelStepFreq(int index) => _ranges[index].StepHz;

        public bool SetSelStepFreq(int index, int stepHz)
        {
            if (index < 0 || index >= _ranges.Count || stepHz <= 0)
                return false;
            _ranges[index].StepHz = stepHz;
            _ranges[index].OnTextChanged();
            return true;
        }

        public List<List<int>> GetSteps() => _ranges.Select(r => r.Steps).ToList();

        public XyDataSeries<double, double> GetData(int index, TypeDataSeries type) => ClickedRanges()[index].Series[(int)type];

        public void ClearData(int index)
        {
            foreach (XyDataSeries<double, double> series in _ranges[index].Series)
                series.Clear();
        }

        /// <summary>
        /// The lowest and highest level the clicked range has shown.
        /// </summary>
        public double GetDataMin(int index)
        {
            List<double> levels = ClickedRanges()[index].Series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Min() : 0.0;
        }

        public double GetDataMax(int index)
        {
            List<double> levels = ClickedRanges()[index].Series.SelectMany(s => s.YValues).ToList();
            return levels.Count > 0 ? levels.Max() : 0.0;
        }

        public string GetDataTitle(int index) => ClickedRanges()[index].Title;

        /// <summary>
        /// Tunes the channel of the range whose series is named serieName.
        /// </summary>
        public bool SetFrequency(string serieName, double freqMhz)
        {
            Range range = _ranges.FirstOrDefault(r => r.Series.Any(s => s.SeriesName == serieName));
            if (range == null)
                return false;
            range.Channel.SendCmd_WriteTuneFreq(freqMhz);
            return true;
        }

        public bool SetSelected(int index, bool selected)
        {
            if (index < 0 || index >= _ranges.Count)
                return false;
            _ranges[index].Selected = selected;
            return true;
        }

        public bool IsSelected(int index) => _ranges[index].Selected;

        public bool IsClicked(int index) => _ranges[index].Clicked;
    }
}
