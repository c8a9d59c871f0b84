using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Abt.Controls.SciChart.Model.DataSeries;
using SeldeVo;
using Wpf_SelvaVio.Intermodulation;

namespace Wpf_SelvaVio.Plugin.ScanControl
{
    /// <summary>
    /// The remote scan of one device, over its library's remote-scan members: one range a scan
    /// channel (IRemoteScanChannel) of its main processor (IRemoteScanDevice), within the device's
    /// scan ranges and the scan window's limits. A range is clicked to be scanned and selected to
    /// take the range settings. The channels' scan readings fill each range's data series, which the
    /// scan window draws. Frequencies are in Hz, the series' X values in MHz; the channels' levels,
    /// in dBm, go into the series in dBuV, as the scan window holds them (InterModulationData's
    /// dBm2dBuV offset, taken as its constant so that the class, which holds WPF types, is not loaded).
    /// The panel of the scan window (ScanControl) shows it.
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

        // layout not in the code: the status poll and auto status periods, and the scan timeout (0:
        // the scan runs until it is stopped).
        private const int STATUS_POLL_MS = 100;
        private const int AUTOSTATUS_PERIOD_MS = 100;
        private const int SCAN_TIMEOUT = 0;

        public class Range : ScanRange, INotifyPropertyChanged
        {
            private bool _clicked;
            private bool _selected;

            public IRemoteScanChannel Channel { get; }

            internal Range(IRemoteScanChannel channel, WDevice device, int index, int minFreqHz, int maxFreqHz, bool limited, int limitMinHz, int limitMaxHz, List<int> steps)
                : base(device, index, minFreqHz, maxFreqHz, limited, limitMinHz, limitMaxHz, steps)
            {
                Channel = channel;
            }

            public override void Tune(double freqMhz) => Channel.SendCmd_WriteTuneFreq(freqMhz);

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

            protected override void OnSpanOrStepChanged()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        private readonly WDevice _device;
        private readonly IRemoteScanDevice _scanDevice;
        private readonly Action<Action> _invoke;
        private readonly Action _readStatus;
        private readonly ScanRangeList<Range> _ranges = new ScanRangeList<Range>(r => r.Clicked);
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
            List<int> steps = _scanDevice.ScanSteps ?? ScanRange.StepMultiples(pllStep);
            IEnumerable<IRemoteScanChannel> channels = (device.MainProcessor.Channels ?? new List<Channel>()).OfType<IRemoteScanChannel>();
            // The device's scan ranges, where it gives them, limit the window's.
            foreach (IRemoteScanChannel channel in channels.Take(_scanDevice.ScanChannelsNum))
                _ranges.Add(new Range(channel, device, _ranges.Count, minFreqHz, maxFreqHz, bands.Count > 0, bands.MinFreqHz, bands.MaxFreqHz, steps));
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
            if (_scanDevice.IsAutoStatusRequired)
                WriteAutoStatus(true, AUTOSTATUS_PERIOD_MS);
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
            if (_scanDevice.IsAutoStatusRequired)
                WriteAutoStatus(false, 0);
        }

        /// <summary>
        /// Switches the auto status through the processor's own member: ILiveControl's, or that of the
        /// MPR30Eng and MPR52Eng processors, which declare no ILiveControl.
        /// </summary>
        private void WriteAutoStatus(bool enabled, int ms)
        {
            (_device.MainProcessor as ILiveControl)?.SendCmd_WriteAutoStatus(enabled, ms);
            (_device.MainProcessor as SeldeVo.MPR30Eng.TIProc)?.SendCmd_WriteAutoStatus(enabled, ms);
            (_device.MainProcessor as SeldeVo.MPR52Eng.TIProc)?.SendCmd_WriteAutoStatus(enabled, ms);
        }

        public void StopAfterEveryScan(bool stop)
        {
            _stopAfterEveryScan = stop;
        }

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
            if (!range.AddReading(freqHz, rssA + InterModulationData.DBM_TO_DBUV, rssB + InterModulationData.DBM_TO_DBUV, _stopAfterEveryScan))
                Stop();
        }

        private List<Range> ClickedRanges() => _ranges.Chosen();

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

        public bool SetRangeScan(double start, double stop, int index, bool checkedonly) => _ranges.SetRangeScan(start, stop, index, checkedonly);

        public int GetMinFreq(int index) => _ranges[index].MinHz;

        public int GetMaxFreq(int index) => _ranges[index].MaxHz;

        public int GetSelMinFreq(int index) => ClickedRanges()[index].SelMinHz;

        public int GetSelMaxFreq(int index) => ClickedRanges()[index].SelMaxHz;

        public int GetSelStepFreq(int index) => _ranges[index].StepHz;

        public bool SetSelStepFreq(int index, int stepHz) => _ranges.SetSelStepFreq(index, stepHz);

        public List<List<int>> GetSteps() => _ranges.GetSteps();

        public XyDataSeries<double, double> GetData(int index, TypeDataSeries type) => ClickedRanges()[index].GetData(type);

        public void ClearData(int index) => _ranges[index].ClearData();

        /// <summary>
        /// The lowest and highest level the clicked range has shown.
        /// </summary>
        public double GetDataMin(int index) => ClickedRanges()[index].GetDataMin();

        public double GetDataMax(int index) => ClickedRanges()[index].GetDataMax();

        public string GetDataTitle(int index) => ClickedRanges()[index].Title;

        public bool SetFrequency(string serieName, double freqMhz) => _ranges.SetFrequency(serieName, freqMhz);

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
