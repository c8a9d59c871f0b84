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
    /// of LocalIp, inquires each unit found by its product and lists each device it browses in Grid
    /// through its plug-in; composite units then join their parents.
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
            _searcher.DiscoveryCompleted += async (s, e) => await CheckCompositeDevices();
        }

        /// <summary>
        /// After a search, the composite units found or monitored join their parents (see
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

        private void AddDiscovered(WDevice device)
        {
            if (device == null || DiscoveredDevices.Lookup(device.UniqueId).HasValue || ActiveDevices.Lookup(device.UniqueId).HasValue)
                return;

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

            var managedDevice = new ManagedDevice(device) { IsChildDevice = isChild, Status = ManagedDeviceStatus.DiscoveredPending };
            Attach(managedDevice, control);
            DiscoveredDevices.RemoveKey(device.UniqueId);
            ActiveDevices.AddOrUpdate(managedDevice);
            return control;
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
