/*
 * Runs the firmware upgrade window. A device search fills the list with one UpgradeDeviceItem per
 * upgradable device, a package is picked from the library for each row, and Start hands the
 * selected rows to ActivityMgr. ActivityMgr reports progress, per-device results, the end of the
 * run and bootloader warnings through events; the handlers queue their work onto the window's
 * dispatcher before touching the rows. CanStart keeps the Start button in step and is rechecked on
 * every row property change and in SetRunning. The window unsubscribes from ActivityMgr when it
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Wpf.Controls.UpgradeHelper;
using Wpf_SelvaVio.Classes;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Upgrade_Tool
{
    /// <summary>
    /// The firmware upgrade tool: lists the devices of the chosen models that can be upgraded,
    /// takes a package of the firmware library for each one (FwLibWnd in Select mode) and runs
    /// the upgrade of the selected devices through ActivityMgr.
    /// </summary>
    public partial class UpgradeMainWnd : Window
    {
        /// <summary>
        /// These are the rows of lvwDevices: rebuilt on each device search and looked up by device
        /// when ActivityMgr reports.
        /// </summary>
        private readonly ObservableCollection<UpgradeDeviceItem> _ListDevices = new ObservableCollection<UpgradeDeviceItem>();
        /// <summary>
        /// One manager serves the window's whole life; its IsRunning gates CanStart, SetRunning and
        /// closing.
        /// </summary>
        private readonly ActivityMgr _activityMgr = new ActivityMgr();

        public Settings Settings { get; set; }

        public UpgradeMainWnd()
        {
            InitializeComponent();
            lvwDevices.ItemsSource = _ListDevices;
            _activityMgr.Info += OnActivityInfo;
            _activityMgr.DeviceDone += OnActivityDeviceDone;
            _activityMgr.Done += OnActivityDone;
            _activityMgr.WarningMessage += OnActivityWarning;
        }

        private void btnFindDevices_Click(object sender, RoutedEventArgs e)
        {
            Tools.DeviceSearchWnd dl = new Tools.DeviceSearchWnd()
            {
                AllowedDevices = PluginMgr.UpgradabledDevice.ToList(),
                Owner = this,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // A cancelled dialog or an empty selection leaves the current list as it is.
            if (dl.ShowDialog() != true || dl.SelectedDevices == null)
                return;

            // A new search replaces the list rather than adding to it.
            _ListDevices.Clear();
            foreach (WDevice device in new PluginDeviceDataExchange().GetUpgradableDevices(dl.SelectedDevices))
            {
                // ConnectionData is null when the device has no connection, so ChConnection falls
                // back to an empty link name.
                Norberio.Physical.ConnectionData connData = WDevice.GetIConnection(device)?.ConnectionData;
                UpgradeDeviceItem item = new UpgradeDeviceItem()
                {
                    Device = device,
                    Data = new ActivityFileSelection(),
                    Progress = new RunningStatus(),
                    DeviceName = WDevice.GetDeviceModelName(device.DeviceModel),
                    Serial = device.Serial?.Value ?? "",
                    Version = device.ProductVer?.ToString() ?? "",
                    ConnectionData = connData,
                    ChConnection = connData?.LinkName ?? "",
                    CheckEnabled = device.FwCanBeUpdated,
                    ItemVisibility = Visibility.Visible
                };
                // Set after Device and Data: it shows the device's warning when it can't be updated.
                item.BootloaderVersion = device.BootloaderVer?.ToString() ?? "";
                // Any property change raised by a row re-evaluates whether Start can be pressed.
                item.PropertyChanged += (s, ev) => m_btnStart.IsEnabled = CanStart();
                _ListDevices.Add(item);
            }
            // This check is also needed when no row was added, so an emptied list disables Start.
            m_btnStart.IsEnabled = CanStart();
        }

        private void btnFwLib_Click(object sender, RoutedEventArgs e)
        {
            new FwLibWnd(ViewMode.Admin) { Owner = this }.ShowDialog();
        }

        private void btnSelectPackage_Click(object sender, RoutedEventArgs e)
        {
            UpgradeDeviceItem item = (sender as Button)?.Tag as UpgradeDeviceItem;
            if (item == null)
                return;

            // Select mode is limited to this device's model; a chosen package also ticks the row,
            // so CanStart can turn true at once.
            FwLibWnd wnd = new FwLibWnd(ViewMode.Select) { Owner = this, SelectedDevice = item.Device.DeviceModel };
            if (wnd.ShowDialog() == true && wnd.SelectedItem != null)
            {
                item.Data.LibraryItem = wnd.SelectedItem;
                item.Selected = true;
            }
        }

        private bool CanStart()
        {
            // A run in progress always blocks Start; otherwise one selected, updatable row with a
            // package is enough.
            return !_activityMgr.IsRunning && _ListDevices.Any(x => x.Selected && x.CheckEnabled && x.Data.LibraryItem != null);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            List<ActivityMgr.Data> data = new List<ActivityMgr.Data>();
            // This uses the same filter as CanStart, so exactly the rows that enabled Start are
            // sent.
            foreach (UpgradeDeviceItem item in _ListDevices.Where(x => x.Selected && x.CheckEnabled && x.Data.LibraryItem != null))
            {
                // Clears the outcome and progress left by a previous run before the new one
                // starts.
                item.Progress.Done(null);
                item.Progress.Info = "";
                item.Progress.Percentage = 0;
                data.Add(new ActivityMgr.Data()
                {
                    ActivityRequired = ActivityMgr.Activity.FwUpgrade,
                    Device = item.Device,
                    FwLibIem = item.Data.LibraryItem
                });
            }
            // A failing Start is logged and shown; SetRunning then follows IsRunning, so the
            // window unlocks again if nothing started.
            try
            {
                _activityMgr.Start(data);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "btnStart_Click");
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            SetRunning(_activityMgr.IsRunning);
        }

        private void SetRunning(bool running)
        {
            btnFindDevices.IsEnabled = !running;
            btnFwLib.IsEnabled = !running;
            lvwDevices.IsEnabled = !running;
            // CanStart checks IsRunning itself, so Start stays off during a run.
            m_btnStart.IsEnabled = !running && CanStart();
        }

        private UpgradeDeviceItem FindItem(WDevice device)
        {
            // Matches by reference against the device objects the rows were built from; a device
            // not in the list gives null and its report is dropped.
            return _ListDevices.FirstOrDefault(x => x.Device == device);
        }

        private void OnActivityInfo(object sender, ActivityMgr.InfoEventArgs e)
        {
            // Row updates are queued to the window's dispatcher because the rows are bound to the
            // list view.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpgradeDeviceItem item = FindItem(e.Device);
                if (item != null)
                {
                    item.Progress.Info = e.Message;
                    item.Progress.Percentage = e.Percentage;
                }
            }));
        }

        private void OnActivityDeviceDone(object sender, ActivityMgr.DoneEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UpgradeDeviceItem item = FindItem(e.Device);
                if (item == null)
                    return;
                // Success forces 100%. A failure keeps the last percentage and sets an error from
                // the default message plus the optional extra one: "Timeout" and "retry" give
                // "Timeout retry".
                if (e.Success)
                {
                    item.Progress.Percentage = 100;
                    item.Progress.Done(true);
                }
                else
                {
                    item.Progress.Error = e.DefaultMsg + (string.IsNullOrEmpty(e.AccesoryMsg) ? "" : " " + e.AccesoryMsg);
                }
            }));
        }

        private void OnActivityDone(object sender, EventArgs e)
        {
            // The end of the whole run unlocks the window and re-evaluates Start.
            Dispatcher.BeginInvoke(new Action(() => SetRunning(false)));
        }

        /// <summary>
        /// ActivityMgr names the serial of an MCR54 whose bootloader must be updated first.
        /// </summary>
        private void OnActivityWarning(object sender, string serial)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                new MCR54BootloaderUpgradeWarningWindow { Owner = this, Serial = serial }.ShowDialog()));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing during a run asks first: No cancels the close and keeps the subscriptions,
            // while Yes cancels the upgrade before unsubscribing.
            if (_activityMgr.IsRunning)
            {
                if (MessageBox.Show("An upgrade is running. Stop it and close?", Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
                _activityMgr.Cancel();
            }
            // Unsubscribing stops later reports from the manager from reaching a closed window.
            _activityMgr.Info -= OnActivityInfo;
            _activityMgr.DeviceDone -= OnActivityDeviceDone;
            _activityMgr.Done -= OnActivityDone;
            _activityMgr.WarningMessage -= OnActivityWarning;
        }
    }
}
