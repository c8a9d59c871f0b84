using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SeldeVo;
using Wpf_SelvaVio.Plugin.ScanControl;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of a model folder's PluginScanDevice: the models the frequency scan window may scan
    /// with it, and the members the window calls late-bound on it. They scan over the library's
    /// remote-scan members (IRemoteScanDevice of the main processor, IRemoteScanChannel of its
    /// channels) through the panel the window shows for the device, ScanControl.ScanControl; a null
    /// or foreign panel gets a fallback (false, 0, -1, null or empty).
    /// </summary>
    public abstract class PluginScanBase
    {
        private readonly List<WDevice.Device> _models;

        protected PluginScanBase(List<WDevice.Device> models)
        {
            _models = models;
        }

        public List<WDevice.Device> GetDeviceModels()
        {
            return _models;
        }

        /// <summary>
        /// The remote scan of a device of the models whose main processor scans remotely; null for
        /// any other. invoke runs its series updates where the chart reads them.
        /// </summary>
        public RemoteScan CreateRemoteScan(WDevice Device, int minFreqHz, int maxFreqHz, Action<Action> invoke)
        {
            if (Device == null || !_models.Contains(Device.DeviceModel) || !(Device.MainProcessor is IRemoteScanDevice))
                return null;
            return new RemoteScan(Device, minFreqHz, maxFreqHz, invoke, GetStatusReader(Device)) { FilterBw = ScanFilter };
        }

        /// <summary>
        /// The scan filter the models' receivers take; None, the receivers' default.
        /// </summary>
        protected virtual ScanFilterBw ScanFilter => ScanFilterBw.None;

        /// <summary>
        /// How the device's status is read while it scans, for a model whose scan readings come
        /// with the statuses read from it; null where the device sends them itself.
        /// </summary>
        protected virtual Action GetStatusReader(WDevice Device)
        {
            return null;
        }

        public UserControl GetScanControl(WDevice Device, int minFreqHz, int maxFreqHz, Window WndParent)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            RemoteScan scan = CreateRemoteScan(Device, minFreqHz, maxFreqHz, action => dispatcher.BeginInvoke(action));
            return scan == null ? null : new ScanControl.ScanControl(scan);
        }

        private static RemoteScan Scan(UserControl Ctrl)
        {
            return (Ctrl as ScanControl.ScanControl)?.Scan;
        }

        public void Enable(UserControl Ctrl, bool Enable)
        {
            if (Scan(Ctrl) != null)
                Ctrl.IsEnabled = Enable;
        }

        public bool IsScanEnabled(UserControl Ctrl) => Scan(Ctrl) != null && Ctrl.IsEnabled;

        public bool StartScanAction(UserControl Ctrl)
        {
            Scan(Ctrl)?.Start();
            return Scan(Ctrl) != null;
        }

        public bool StopScanAction(UserControl Ctrl)
        {
            Scan(Ctrl)?.Stop();
            return Scan(Ctrl) != null;
        }

        public bool StopAfterScanAction(UserControl Ctrl, bool Stop)
        {
            Scan(Ctrl)?.StopAfterEveryScan(Stop);
            return Scan(Ctrl) != null;
        }

        public bool IsRunning(UserControl Ctrl) => Scan(Ctrl)?.IsRunning ?? false;

        public bool IsScanRunning(UserControl Ctrl) => Scan(Ctrl)?.IsScanRunning ?? false;

        public bool StartConnection(UserControl Ctrl)
        {
            Scan(Ctrl)?.StartActivity();
            return Scan(Ctrl) != null;
        }

        public bool StopConnection(UserControl Ctrl)
        {
            Scan(Ctrl)?.StopActivity();
            return Scan(Ctrl) != null;
        }

        public bool SelectAll(UserControl Ctrl, bool Select)
        {
            Scan(Ctrl)?.SelectAll(Select);
            return Scan(Ctrl) != null;
        }

        public int GetNumSelected(UserControl Ctrl) => Scan(Ctrl)?.GetNumSelected() ?? 0;

        public int GetNum(UserControl Ctrl) => Scan(Ctrl)?.GetNum() ?? 0;

        public bool SetRangeScan(UserControl Ctrl, double Start, double Stop, int index, bool checkedonly)
        {
            return Scan(Ctrl)?.SetRangeScan(Start, Stop, index, checkedonly) ?? false;
        }

        public int GetMinFreq(UserControl Ctrl, int index) => Scan(Ctrl)?.GetMinFreq(index) ?? -1;

        public int GetMaxFreq(UserControl Ctrl, int index) => Scan(Ctrl)?.GetMaxFreq(index) ?? -1;

        public int GetSelMinFreq(UserControl Ctrl, int index) => Scan(Ctrl)?.GetSelMinFreq(index) ?? -1;

        public int GetSelMaxFreq(UserControl Ctrl, int index) => Scan(Ctrl)?.GetSelMaxFreq(index) ?? -1;

        public int GetSelStepFreq(UserControl Ctrl, int index) => Scan(Ctrl)?.GetSelStepFreq(index) ?? -1;

        public bool SetSelStepFreq(UserControl Ctrl, int index, int stepHz) => Scan(Ctrl)?.SetSelStepFreq(index, stepHz) ?? false;

        public List<List<int>> GetSteps(UserControl Ctrl) => Scan(Ctrl)?.GetSteps();

        public object RefreshData(UserControl Ctrl, int index)
        {
            return null;
        }

        public object GetData(UserControl Ctrl, int index, int Type) => Scan(Ctrl)?.GetData(index, (RemoteScan.TypeDataSeries)Type);

        public void ClearData(UserControl Ctrl, int index)
        {
            Scan(Ctrl)?.ClearData(index);
        }

        public object GetDataMin(UserControl Ctrl, int index) => Scan(Ctrl)?.GetDataMin(index);

        public object GetDataMax(UserControl Ctrl, int index) => Scan(Ctrl)?.GetDataMax(index);

        public string GetDataTitle(UserControl Ctrl, int index) => Scan(Ctrl)?.GetDataTitle(index) ?? "";

        public bool SetFrequency(UserControl Ctrl, string SerieName, double FreqMhz) => Scan(Ctrl)?.SetFrequency(SerieName, FreqMhz) ?? false;

        public bool SetSelected(UserControl Ctrl, int index, bool selected) => Scan(Ctrl)?.SetSelected(index, selected) ?? false;

        public bool IsSelected(UserControl Ctrl, int index) => Scan(Ctrl)?.IsSelected(index) ?? false;

        public bool IsClicked(UserControl Ctrl, int index) => Scan(Ctrl)?.IsClicked(index) ?? false;
    }
}
