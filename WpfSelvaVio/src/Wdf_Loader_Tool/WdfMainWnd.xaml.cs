/*
 * Lets the user pick devices through a search dialog and a frequency file, then hands one
 * channel-memory write job per ticked, enabled row to ActivityMgr and shows each device's progress
 * in its row. The start button stays enabled only while no run is going, a file path is set and at
 * least one selected row has CheckEnabled; VerifyEnableStartAction recomputes this after a device
 * search, a browse, a row tick and each change of run state. ActivityMgr's Info, DeviceDone and
 * Done events update the matching row and re-enable the controls. Closing during a run asks first,
 * then cancels the run and drops the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SeldeVo;
using Wpf_SelvaVio.Classes;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Wdf_Loader_Tool
{
    /// <summary>
    /// The frequency loader: writes a frequency file (.wdf / .xwdf) into the channel memory of
    /// the selected devices through ActivityMgr (ChMemWr), one row per device.
    /// </summary>
    public partial class WdfMainWnd : Window
    {
        /// <summary>
        /// Rows bound to lvwDevices; each device search replaces them all.
        /// </summary>
        private readonly ObservableCollection<LoadIntermDeviceItem> _ListDevices = new ObservableCollection<LoadIntermDeviceItem>();
        private readonly ActivityMgr _activityMgr = new ActivityMgr();
        private string _FilePath;

        public Settings Settings { get; set; }

        public WdfMainWnd()
        {
            InitializeComponent();
            lvwDevices.ItemsSource = _ListDevices;
            // Subscribed once per window here and removed again in Window_Closing.
            _activityMgr.Info += OnActivityInfo;
            _activityMgr.DeviceDone += OnActivityDeviceDone;
            _activityMgr.Done += OnActivityDone;
        }

        private void btnFindDevices_Click(object sender, RoutedEventArgs e)
        {
            Tools.DeviceSearchWnd dl = new Tools.DeviceSearchWnd()
            {
                AllowedDevices = PluginMgr.GetTunableDevices(),
                Owner = this,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // A cancelled dialog or an empty choice leaves the current rows as they are.
            if (dl.ShowDialog() != true || dl.SelectedDevices == null)
                return;

            _ListDevices.Clear();
            foreach (WDevice device in new PluginDeviceDataExchange().GetConnectedDevices(dl.SelectedDevices))
            {
                Norberio.Physical.ConnectionData connData = WDevice.GetIConnection(device)?.ConnectionData;
                LoadIntermDeviceItem item = new LoadIntermDeviceItem()
                {
                    Device = device,
                    DeviceName = WDevice.GetDeviceModelName(device.DeviceModel),
                    Serial = device.Serial?.Value ?? "",
                    Version = device.ProductVer?.ToString() ?? "",
                    ConnectionData = connData,
                    TextConnection = connData?.LinkName ?? "",
                    ActActivity = ActivityMgr.Activity.ChMemWr,
                    ItemVisibility = Visibility.Visible
                };
                // Only a device with a channel memory takes a frequency file.
                item.CheckEnabled = device.ListChMemProc.Count > 0;
                // Only a change of Selected re-evaluates the start button; other row property
                // changes are ignored.
                item.PropertyChanged += (s, ev) => { if (ev.PropertyName == "Selected") VerifyEnableStartAction(); };
                _ListDevices.Add(item);
            }
            VerifyEnableStartAction();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.Filter = "Frequency file (*.wdf;*.xwdf)|*.wdf;*.xwdf";
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _FilePath = open.FileName;
                lblPath.Content = _FilePath;
                VerifyEnableStartAction();
            }
        }

        private void VerifyEnableStartAction()
        {
            // Example: a file is chosen and one row is ticked, but that device has no channel
            // memory, so CheckEnabled is false and Start stays disabled.
            m_btnStart.IsEnabled = !_activityMgr.IsRunning && !string.IsNullOrEmpty(_FilePath)
                && _ListDevices.Any(x => x.Selected && x.CheckEnabled);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            List<ActivityMgr.Data> data = new List<ActivityMgr.Data>();
            // Uses the same filter as VerifyEnableStartAction. Each job's row has its progress,
            // text and result reset before the run begins.
            foreach (LoadIntermDeviceItem item in _ListDevices.Where(x => x.Selected && x.CheckEnabled))
            {
                item.RunSuccess = null;
                item.RunInfo = "Status:";
                item.RunPercentage = 0;
                data.Add(new ActivityMgr.Data()
                {
                    ActivityRequired = ActivityMgr.Activity.ChMemWr,
                    Device = item.Device,
                    DisconnectOnDone = false,
                    ChMemData = new ActivityMgr.ChMemData() { FileName = _FilePath }
                });
            }
            // An exception from Start is only logged. SetRunning then reads IsRunning, so the
            // controls stay usable when no run actually started.
            try
            {
                _activityMgr.Start(data);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "btnStart_Click");
            }
            SetRunning(_activityMgr.IsRunning);
        }

        /// <summary>
        /// Locks device search, browse and the list during a run, so the rows and the file cannot
        /// change while jobs refer to them.
        /// </summary>
        private void SetRunning(bool running)
        {
            btnFindDevices.IsEnabled = !running;
            btnBrowse.IsEnabled = !running;
            lvwDevices.IsEnabled = !running;
            VerifyEnableStartAction();
        }

        private void OnActivityInfo(object sender, ActivityMgr.InfoEventArgs e)
        {
            // BeginInvoke runs the row update on the window's dispatcher thread, whatever thread
            // raised the event. The row is found by its Device reference; an event with no
            // matching row is dropped.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadIntermDeviceItem item = _ListDevices.FirstOrDefault(x => x.Device == e.Device);
                if (item != null)
                {
                    item.RunInfo = e.Message;
                    item.RunPercentage = e.Percentage;
                }
            }));
        }

        private void OnActivityDeviceDone(object sender, ActivityMgr.DoneEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadIntermDeviceItem item = _ListDevices.FirstOrDefault(x => x.Device == e.Device);
                if (item != null)
                {
                    // On failure the text is DefaultMsg and AccesoryMsg joined by a space.
                    item.RunInfo = e.Success ? "Frequencies loaded" : e.DefaultMsg + " " + e.AccesoryMsg;
                    item.RunSuccess = e.Success;
                }
            }));
        }

        private void OnActivityDone(object sender, EventArgs e)
        {
            // Done calls SetRunning(false) directly instead of reading IsRunning.
            Dispatcher.BeginInvoke(new Action(() => SetRunning(false)));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_activityMgr.IsRunning)
            {
                // Answering No cancels the close and keeps the run and its handlers in place.
                if (MessageBox.Show("Loading is running. Stop it and close?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                _activityMgr.Cancel();
            }
            // Unsubscribing keeps later ActivityMgr events from reaching the closed window.
            _activityMgr.Info -= OnActivityInfo;
            _activityMgr.DeviceDone -= OnActivityDeviceDone;
            _activityMgr.Done -= OnActivityDone;
        }
    }
}
