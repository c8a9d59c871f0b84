using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Kernel;
using Norberio.Physical;
using ReactiveUI;
using SeldeVo;

namespace Wpf_SelvaVio.Data
{
    /// <summary>
    /// A device the program knows of: found by discovery or loaded from a show, with the list
    /// control its plug-in made for it and the state the grid and the tools show.
    /// </summary>
    public partial class ManagedDevice : ReactiveObject
    {
        private ManagedDeviceStatus _status;
        private int _connectionsLost;
        private UserControl _controlInterface;

        /// <summary>
        /// Status follows the device's link: Connected when it opens, Discovered when it closes,
        /// ConnectionLost (counted in ConnectionsLost) when it times out.
        /// </summary>
        public ManagedDevice(WDevice device)
        {
            Device = device;
            IDeviceConnection connection = WDevice.GetIConnection(device);
            if (connection != null)
            {
                connection.ConnectionOpened += (s, e) => Status = ManagedDeviceStatus.Connected;
                connection.ConnectionClosed += (s, e) => Status = ManagedDeviceStatus.Discovered;
                connection.Timeout += (s, e) =>
                {
                    if (Status == ManagedDeviceStatus.Connected)
                    {
                        Status = ManagedDeviceStatus.ConnectionLost;
                        ConnectionsLost++;
                    }
                };
            }
        }

        public WDevice Device { get; }

        public string UniqueId => Device.UniqueId;

        public string Model => WDevice.GetCommercialName(Device.DeviceModel);

        public string Serial => Device.Serial?.Value;

        public ConnectionData ConnectionData => WDevice.GetIConnection(Device)?.ConnectionData;

        /// <summary>
        /// The link as the grid shows it: remote IP, serial port name or USB index.
        /// </summary>
        public string LinkName
        {
            get
            {
                ConnectionData cd = ConnectionData;
                if (cd == null)
                    return "";
                switch (cd.LogicalPort)
                {
                    case ConnectionData.LogicPort.Ethernet:
                        return cd.Eth.RemoteIP.ToString();
                    case ConnectionData.LogicPort.SiUSB:
                    case ConnectionData.LogicPort.UPK300:
                        return "USB :" + cd.Silabs.DeviceIndex;
                    default:
                        return cd.Serial?.Name ?? "";
                }
            }
        }

        public bool IsChildDevice { get; set; }

        public ManagedDeviceStatus Status
        {
            get => _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public int ConnectionsLost
        {
            get => _connectionsLost;
            set => this.RaiseAndSetIfChanged(ref _connectionsLost, value);
        }

        /// <summary>
        /// The scenes (tabs) that show a live control of this device.
        /// </summary>
        public HashSet<Scene> Scenes { get; } = new HashSet<Scene>();

        public UserControl ControlInterface
        {
            get => _controlInterface;
            set => this.RaiseAndSetIfChanged(ref _controlInterface, value);
        }
    }

    /// <summary>
    /// Managed devices keyed by the device's unique id.
    /// </summary>
    public class ManagedDevices
    {
        private readonly SourceCache<ManagedDevice, string> _cache = new SourceCache<ManagedDevice, string>(d => d.UniqueId);

        public IEnumerable<ManagedDevice> Items => _cache.Items;

        public IObservable<IChangeSet<ManagedDevice, string>> Connect() => _cache.Connect();

        public Optional<ManagedDevice> Lookup(string uniqueId) => _cache.Lookup(uniqueId);

        public void AddOrUpdate(ManagedDevice device) => _cache.AddOrUpdate(device);

        public void RemoveKey(string uniqueId) => _cache.RemoveKey(uniqueId);

        public void RemoveKeys(IEnumerable<string> uniqueIds) => _cache.RemoveKeys(uniqueIds);

        public void Clear() => _cache.Clear();
    }
}
