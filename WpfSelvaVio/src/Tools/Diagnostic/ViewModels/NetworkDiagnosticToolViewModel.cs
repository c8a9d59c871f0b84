/*
 * Keeps one diagnostic row per active device that has a Device, optionally limited to the models
 * picked through FilterDevicesInteraction. Each rebuild disposes the old rows. The commands select
 * or deselect every row, copy a positive common timeout to all rows, and start or stop the
 * acquisition. Starting switches every row's acquisition on. A one-second timer on the main thread
 * then refreshes the rows' measures and the elapsed share of the chosen window, and stops
 * everything at 100%. Dispose stops a running acquisition before disposing the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SeldeVo;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.Tools.Diagnostic.ViewModels
{
    /// <summary>
    /// The network diagnostic tool: the active devices (optionally filtered by model), and a
    /// response-time acquisition over the chosen analysis window on the selected ones.
    /// </summary>
    public class NetworkDiagnosticToolViewModel : ViewModelBase
    {
        /// <summary>
        /// Indexed by SelectedWindowTimeIndex; WindowTimeItems labels the entries in the same
        /// order.
        /// </summary>
        private static readonly TimeSpan[] WINDOW_TIMES =
        {
            TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30), TimeSpan.FromHours(1)
        };

        private readonly ManagedDevices _activeDevices;
        private List<WDevice.Device> _filteredModels;
        private IDisposable _acquisitionTimer;
        private DateTime _acquisitionStart;

        public ObservableCollection<DeviceUnderDiagnosticViewModel> Devices { get; } = new ObservableCollection<DeviceUnderDiagnosticViewModel>();

        /// <summary>
        /// Under 60 s the label is in seconds, otherwise in minutes: 30 s gives "30 s", 1 min gives
        /// "1 min", and 1 h gives "60 min".
        /// </summary>
        public List<string> WindowTimeItems { get; } = WINDOW_TIMES.Select(t => t.TotalSeconds < 60 ? t.TotalSeconds + " s" : t.TotalMinutes + " min").ToList();

        [Reactive] public int SelectedWindowTimeIndex { get; set; }

        [Reactive] public bool IsAcquisitionRunning { get; private set; }

        [Reactive] public double AnalysisWindowPercentage { get; private set; }

        [Reactive] public double? CommonResponseTimeout { get; set; }

        /// <summary>
        /// Input: the models of the active devices; output: the models to show, or null for no change.
        /// </summary>
        public Interaction<List<WDevice.Device>, List<WDevice.Device>> FilterDevicesInteraction { get; } = new Interaction<List<WDevice.Device>, List<WDevice.Device>>();

        public ReactiveCommand<Unit, Unit> FilterDevicesCommand { get; }
        public ReactiveCommand<Unit, Unit> SelectAllCommand { get; }
        public ReactiveCommand<Unit, Unit> DeselectAllCommand { get; }
        public ReactiveCommand<Unit, Unit> StartAcquisitionCommand { get; }
        public ReactiveCommand<Unit, Unit> StopAcquisitionCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyResponseTimeoutToAllCommand { get; }

        public NetworkDiagnosticToolViewModel(ManagedDevices activeDevices)
        {
            _activeDevices = activeDevices;
            CreateDevicesList();

            FilterDevicesCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                // The dialog is offered each model of the active devices once, skipping entries
                // without a Device.
                List<WDevice.Device> models = _activeDevices.Items.Where(d => d.Device != null).Select(d => d.Device.DeviceModel).Distinct().ToList();
                List<WDevice.Device> selected = await FilterDevicesInteraction.Handle(models);
                // A null answer keeps the current filter and list untouched.
                if (selected != null)
                {
                    _filteredModels = selected;
                    CreateDevicesList();
                }
            });
            SelectAllCommand = ReactiveCommand.Create(() => SelectAll(true));
            DeselectAllCommand = ReactiveCommand.Create(() => SelectAll(false));
            StartAcquisitionCommand = ReactiveCommand.Create(StartAcquisition);
            StopAcquisitionCommand = ReactiveCommand.Create(StopAcquisition);
            ApplyResponseTimeoutToAllCommand = ReactiveCommand.Create(() =>
            {
                // A null, zero or negative value changes nothing. A value such as 12.7 is cut to
                // 12 by the cast.
                if (CommonResponseTimeout.HasValue && CommonResponseTimeout.Value > 0)
                    foreach (DeviceUnderDiagnosticViewModel device in Devices)
                        device.ResponseTimeout = (int)CommonResponseTimeout.Value;
            });
        }

        private void CreateDevicesList()
        {
            // Each old row is disposed before the list is cleared. With no filter set, every
            // active device that has a Device gets a row.
            foreach (DeviceUnderDiagnosticViewModel device in Devices)
                device.Dispose();
            Devices.Clear();
            foreach (ManagedDevice managedDevice in _activeDevices.Items)
            {
                if (managedDevice.Device != null && (_filteredModels == null || _filteredModels.Contains(managedDevice.Device.DeviceModel)))
                    Devices.Add(new DeviceUnderDiagnosticViewModel(managedDevice));
            }
        }

        private void SelectAll(bool selected)
        {
            foreach (DeviceUnderDiagnosticViewModel device in Devices)
                device.ItemSelected = selected;
        }

        /// <summary>
        /// Every second the figures are updated; when the analysis window has elapsed the
        /// acquisition stops by itself.
        /// </summary>
        private void StartAcquisition()
        {
            // The rows start before the start time is taken, and the progress goes back to 0.
            foreach (DeviceUnderDiagnosticViewModel device in Devices)
                device.StartDataAcquisition(true);
            _acquisitionStart = DateTime.Now;
            AnalysisWindowPercentage = 0;
            IsAcquisitionRunning = true;

            // The index is clamped to the table, so -1 gives 10 s and 9 gives 1 h.
            TimeSpan window = WINDOW_TIMES[Math.Max(0, Math.Min(SelectedWindowTimeIndex, WINDOW_TIMES.Length - 1))];
            // Interval ticks on a background scheduler; ObserveOn moves each tick to the UI
            // thread, where the rows and bound properties change.
            _acquisitionTimer = Observable.Interval(TimeSpan.FromSeconds(1)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                foreach (DeviceUnderDiagnosticViewModel device in Devices)
                    device.UpdateMeasure();
                // Example: a 30 s window with 15 s elapsed gives 15000 * 100 / 30000 = 50. Past
                // the window the value is capped at 100, and the acquisition stops from inside the
                // tick.
                AnalysisWindowPercentage = Math.Min(100, (DateTime.Now - _acquisitionStart).TotalMilliseconds * 100 / window.TotalMilliseconds);
                if (AnalysisWindowPercentage >= 100)
                    StopAcquisition();
            });
        }

        private void StopAcquisition()
        {
            // Disposing the subscription ends the ticks; with the field then null, a second stop
            // skips this step.
            _acquisitionTimer?.Dispose();
            _acquisitionTimer = null;
            foreach (DeviceUnderDiagnosticViewModel device in Devices)
                device.StartDataAcquisition(false);
            IsAcquisitionRunning = false;
        }

        /// <summary>
        /// A running acquisition is stopped first, so no tick reaches rows that are already
        /// disposed.
        /// </summary>
        public override void Dispose()
        {
            if (IsAcquisitionRunning)
                StopAcquisition();
            foreach (DeviceUnderDiagnosticViewModel device in Devices)
                device.Dispose();
            base.Dispose();
        }
    }
}
