using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Linq;
using ReactiveUI;
using Norberio.Discovery;
using Norberio.Physical;
using SeldeVo;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Keeps the devices of the program: those discovery found (DiscoveredDevices) and those the
    /// show monitors (ActiveDevices). Discovery runs 001's DeviceSearcher on the Ethernet broadcast
    /// of LocalIp, inquiring each unit found by its product, then on the serial ports and the UPK300s
    /// (Silabs USB), and lists each device it browses in Grid through its plug-in; composite units
    /// then join their parents.
    /// </summary>
    public class DevicesManager : ReactiveObject
    {
        private const int ETH_SEARCH_TIMEOUT_MS = 3000;

        private static readonly Lazy<DevicesManager> _instance = new Lazy<DevicesManager>(() => new DevicesManager());

        private readonly DeviceSearcher _searcher = new DeviceSearcher();
        private DiscoveryActivity _activity;

        public static DevicesManager Instance => _instance.Value;

        public ManagedDevices ActiveDevices { get; } = new ManagedDevices();

        public ManagedDevices DiscoveredDevices { get; } = new ManagedDevices();

        /// <summary>
        /// The address of the network interface discovery searches on.
        /// </summary>
        public string LocalIp { get; set; } = IPAddress.Loopback.ToString();

        /// <summary>
        /// The grid that lists the devices; set by the main window.
        /// </summary>
        public DevicesGrid Grid { get; set; }

        public DiscoveryActivity Activity
        {
            get => _activity;
            private set => this.RaiseAndSetIfChanged(ref _activity, value);
        }

        public bool IsRunning => Activity != DiscoveryActivity.Idle;

        public int DevicesConnectedCount => ActiveDevices.Items.Count(d => WDevice.GetIConnection(d.Device)?.IsPortOpened == true);

        private DevicesManager()
        {
            DeviceDiscovery.InquireNetDevices(_searcher);
            _searcher.DeviceBrowsed += (s, e) => AddDiscovered(e.Device);
            _searcher.RackFounded += (s, e) => e.Rack.Devices.ForEach(AddDiscovered);
            DeviceDiscovery.SearchSerialAndUsbAfterNet(_searcher, () => Activity == DiscoveryActivity.SearchingDevices, CheckCompositeDevices);
        }

        /// <summary>
        /// After the searches, the composite units found or monitored join their parents (see
        /// DeviceDiscovery.RegisterCompositeDevicesAsync); then discovery is idle.
        /// </summary>
        private async Task CheckCompositeDevices()
        {
            Activity = DiscoveryActivity.CheckingCompositeDevices;
            try
            {
                await DeviceDiscovery.RegisterCompositeDevicesAsync(DiscoveredDevices.Items.Concat(ActiveDevices.Items).Select(d => d.Device));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "CheckCompositeDevices");
            }
            Activity = DiscoveryActivity.Idle;
        }

        public void StartDiscovery()
        {
            if (IsRunning)
                return;

            Activity = DiscoveryActivity.SearchingDevices;
            try
            {
                _searcher.LocalIP = IPAddress.Parse(LocalIp);
                _searcher.SearchEthBroadcast(ETH_SEARCH_TIMEOUT_MS);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "StartDiscovery");
                Activity = DiscoveryActivity.Idle;
            }
        }

        public void StopDiscovery()
        {
            _searcher.Cancel();
            Activity = DiscoveryActivity.Idle;
        }

        /// <summary>
        /// Lists a device discovery browsed; a unit whose model and serial a show's device has
        /// joins that device's row instead.
        /// </summary>
        private void AddDiscovered(WDevice device)
        {
            if (device == null || DiscoveredDevices.Lookup(device.UniqueId).HasValue)
                return;
            var active = ActiveDevices.Lookup(device.UniqueId);
            if (active.HasValue)
            {
                Grid?.Dispatcher.Invoke(() => JoinShowDevice(active.Value, device));
                return;
            }

            var managedDevice = new ManagedDevice(device) { Status = ManagedDeviceStatus.Discovered };
            DiscoveredDevices.AddOrUpdate(managedDevice);
            try
            {
                Grid?.Dispatcher.Invoke(() => Attach(managedDevice, Grid.AddDevice(device)));
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "AddDiscovered");
            }
        }

        /// <summary>
        /// Lists a device of a show file (model and its saved settings) in the grid and makes it
        /// active. Returns the list control its plug-in made, or null.
        /// </summary>
        public UserControl AddSavedDevice(WDevice.Device model, XElement deviceSettings, bool isChild)
        {
            UserControl control = Grid?.AddDevice(null, model, deviceSettings);
            dynamic client = PluginMgr.GetDevice(model);
            if (control == null || client == null)
                return control;

            WDevice device = client.GetDevice(control);
            if (device == null)
                return control;
            // A row built without a unit is of its plug-in's model; it takes the show's (MCR4206,
            // MTP30HF ...), so the unit of that model and serial joins it.
            device.DeviceModel = model;

            var managedDevice = new ManagedDevice(device) { IsChildDevice = isChild, Status = ManagedDeviceStatus.DiscoveredPending };
            Attach(managedDevice, control);
            var discovered = DiscoveredDevices.Lookup(device.UniqueId);
            DiscoveredDevices.RemoveKey(device.UniqueId);
            ActiveDevices.AddOrUpdate(managedDevice);
            // A unit found before the show was opened joins once the whole show is read (the
            // places of its tiles).
            if (discovered.HasValue)
                Grid.Dispatcher.BeginInvoke(new Action(() => JoinShowDevice(managedDevice, discovered.Value.Device)));
            return control;
        }

        /// <summary>
        /// The unit discovery found with the model and serial of a show's device joins that
        /// device's row, which takes the unit's link; the unit's own row, if listed, goes.
        /// </summary>
        private void JoinShowDevice(ManagedDevice showDevice, WDevice unit)
        {
            try
            {
                if (showDevice.ControlInterface is ConnListCtrl row && row.Offline)
                {
                    Grid.RemoveDeviceAfterDrop(unit);
                    row.Join(unit);
                    Grid.RefreshConnections(row.OwnDevice);
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "JoinShowDevice");
            }
        }

        private static void Attach(ManagedDevice managedDevice, UserControl control)
        {
            if (control == null)
                return;
            managedDevice.ControlInterface = control;
            if (control is ConnListCtrl connListCtrl)
                connListCtrl.ManagedDevice = managedDevice;
        }

        /// <summary>
        /// Connects (or disconnects) every device of the grid through its plug-in.
        /// </summary>
        public Task ConnectAll(bool connect, bool fromUser)
        {
            if (Grid == null)
                return Task.CompletedTask;
            return Grid.Dispatcher.InvokeAsync(() => Grid.ConnectAll(connect, fromUser)).Task;
        }

        /// <summary>
        /// Disconnects the active devices and drops them from the active list.
        /// </summary>
        public void RemoveAllFromActive()
        {
            foreach (ManagedDevice device in ActiveDevices.Items.ToList())
            {
                try
                {
                    WDevice.GetIConnection(device.Device)?.Disconnect();
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "RemoveAllFromActive");
                }
            }
            ActiveDevices.Clear();
        }

        /// <summary>
        /// Drops the child devices of the previous show from the active list.
        /// </summary>
        public void ClearSlaveMonitoredDevice()
        {
            ActiveDevices.RemoveKeys(ActiveDevices.Items.Where(d => d.IsChildDevice).Select(d => d.UniqueId).ToList());
        }

        /// <summary>
        /// A removed scene no longer shows any device.
        /// </summary>
        public void SceneRemoved(Scene scene)
        {
            foreach (ManagedDevice device in ActiveDevices.Items)
                device.Scenes.Remove(scene);
        }

        /// <summary>
        /// Registers every active composite parent device (with its id) with the composite device
        /// manager, on Ethernet by socket, else by USB instance, so its children can join it.
        /// </summary>
        public void AssureAllActiveCompositeParentDevicesAreRegistered()
        {
            foreach (ManagedDevice device in ActiveDevices.Items)
            {
                if (device.Device is ICompositeParentDevice parent && !string.IsNullOrEmpty(parent.CompositeParentDeviceID))
                {
                    if (device.ConnectionData?.LogicalPort == ConnectionData.LogicPort.Ethernet)
                        CompositeDeviceManager.RegisterEthParentAsync(parent, parent.CompositeParentDeviceID);
                    else
                        CompositeDeviceManager.RegisterUsbParentAsync(parent, parent.CompositeParentDeviceID);
                }
            }
        }
    }
}
