using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MRK9x0;
using Wpf_SelvaVio.Plugin.ScanControl;
using DataChangedEventArgs = Norberio.Protocol.Msg.DataChangedEventArgs;

namespace Wpf_SelvaVio.MRK9x0.ScanControl
{
    /// <summary>
    /// The scan panel of one MRK950/MRK960 module: one range (ScanRange) per receiver, each with a
    /// box to choose it for the scan. A running scan is the receivers' remote scan; their status
    /// replies carry the scanned frequency and the RSSI of both antennas, which fill the data series
    /// the scan window draws. Frequencies are in Hz, the series' X values in MHz.
    /// </summary>
    public partial class ScanControl
    {
        /// <summary>
        /// The series of one range, as the scan window asks for them (those of
        /// RemoteScan.TypeDataSeries, which the ranges keep).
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

        private const int STATUS_POLL_MS = 100;

        private class Range : ScanRange
        {
            public readonly Rx Rx;
            public CheckBox Box;

            public Range(Rx rx, WDevice device, int index, int minFreqHz, int maxFreqHz, bool limited, int limitMinHz, int limitMaxHz, List<int> steps)
                : base(device, index, minFreqHz, maxFreqHz, limited, limitMinHz, limitMaxHz, steps)
            {
                Rx = rx;
            }

            public override void Tune(double freqMhz) => Rx.SendCmd_WriteTuneFreq(freqMhz);
        }

        private readonly ScanRangeList<Range> _ranges = new ScanRangeList<Range>(r => r.Box.IsChecked == true);
        private readonly DispatcherTimer _pollTimer;
        private bool _stopAfterEveryScan;

        public bool IsRunning { get; private set; }
        public bool IsScanRunning { get; private set; }

        public ScanControl(WDevice Device, int minFreqHz, int maxFreqHz, Window WndParent)
        {
            // Without a module (a panel built before one is found) the panel has no range.
            var proc = (Device as SeldeVo.MRK9x0.MRK9x0)?.MainProcessor as FSProc;
            var panel = new StackPanel();
            foreach (Rx rx in proc?.Receivers ?? new List<Rx>())
            {
                int index = _ranges.Count;
                // The module's tuning range, where it is known, limits the window's; the steps are
                // multiples of its tuning step.
                var range = new Range(rx, Device, index, minFreqHz, maxFreqHz, proc.Config.MaxFreqMHz > 0, proc.Config.MinFreqMHz * 1000000, proc.Config.MaxFreqMHz * 1000000,
                    ScanRange.StepMultiples(proc.Config.PllStepHz));
                range.Box = new CheckBox { Content = range.Title, Margin = new Thickness(2) };
                range.Box.Click += (s, e) => OnSelectionChange(range.Box.IsChecked == true, index);
                panel.Children.Add(range.Box);
                _ranges.Add(range);
            }
            Content = panel;
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(STATUS_POLL_MS) };
            _pollTimer.Tick += (s, e) => { foreach (Range range in ScanningRanges()) range.Rx.SendCmd_ReadStatus(); };
        }

        private IEnumerable<Range> ScanningRanges() => IsScanRunning ? SelectedRanges() : Enumerable.Empty<Range>();

        private List<Range> SelectedRanges() => _ranges.Chosen();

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
        /// A scan reply adds its point to the range's series (ScanRange.AddReading).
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
            if (!range.AddReading(freqHz, range.Rx.Status.Common.RssiAdBuV, range.Rx.Status.Common.RssiBdBuV, _stopAfterEveryScan))
                Stop();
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

        public bool SetRangeScan(double start, double stop, int index, bool checkedonly)
        {
            return _ranges.SetRangeScan(start, stop, index, checkedonly);
        }

        public int GetMinFreq(int index) => _ranges[index].MinHz;

        public int GetMaxFreq(int index) => _ranges[index].MaxHz;

        // The Sel* and data members count the chosen ranges only, as the scan window does.
        public int GetSelMinFreq(int index) => SelectedRanges()[index].SelMinHz;

        public int GetSelMaxFreq(int index) => SelectedRanges()[index].SelMaxHz;

        public int GetSelStepFreq(int index) => _ranges[index].StepHz;

        public bool SetSelStepFreq(int index, int stepHz)
        {
            return _ranges.SetSelStepFreq(index, stepHz);
        }

        public List<List<int>> GetSteps()
        {
            return _ranges.GetSteps();
        }

        public object GetData(int index, TypeDataSeries type)
        {
            return SelectedRanges()[index].GetData((RemoteScan.TypeDataSeries)type);
        }

        public void ClearData(int index)
        {
            _ranges[index].ClearData();
        }

        /// <summary>
        /// The lowest and highest level the chosen range has shown (dBuV).
        /// </summary>
        public object GetDataMin(int index)
        {
            return SelectedRanges()[index].GetDataMin();
        }

        public object GetDataMax(int index)
        {
            return SelectedRanges()[index].GetDataMax();
        }

        public string GetDataTitle(int index)
        {
            return SelectedRanges()[index].Title;
        }

        public bool SetFrequency(string serieName, double freqMhz)
        {
            return _ranges.SetFrequency(serieName, freqMhz);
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
