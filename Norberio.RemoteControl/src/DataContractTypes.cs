/*
 * Keeps a registry of local devices offered to remote stations, and defines the records those
 * stations receive. ConnectedDeviceCollection stores each accepted device under its unique id as a
 * LocalConnectedDevice. The network fields come from the device's own connection data, or from its
 * rack's when the device has none. GetRemotableDevices then copies every entry into a plain
 * ConnectedDevice. MonitoringClient holds one remote client's identity and callback, and remembers
 * its last password check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using SeldeVo;
using static Norberio.Physical.ConnectionData;

namespace Norberio.RemoteControl
{
    /// <summary>
    /// The setters are internal, so outside this assembly these records can be read but not filled.
    /// </summary>
    [DataContract]
    public class ConnectedDevice
    {
        [DataMember]
        public MasterControlAllowedMode ControlMode { get; internal set; }
        [DataMember]
        public WDevice.Device Model { get; internal set; }
        [DataMember]
        public string MacAddress { get; internal set; }
        [DataMember]
        public IPAddress DeviceIP { get; internal set; }
        [DataMember]
        public int Port { get; internal set; }
        [DataMember]
        public IPAddress HostIP { get; internal set; }
        [DataMember]
        public Serial Serial { get; internal set; }

    }

    /// <summary>
    /// Local-only entry that also holds the live device; it is not a data contract member, so it is
    /// never sent.
    /// </summary>
    public class LocalConnectedDevice : ConnectedDevice
    {
        public WDevice Device { get; set; }
    }

    /// <summary>
    /// Keyed by device unique id; GetRemotableDevices fills it that way.
    /// </summary>
    public class RemotableDevicesCollection : ConcurrentDictionary<string, ConnectedDevice>
    {
    }

    /// <summary>
    /// Keyed by WDevice.UniqueId, the same key that AddDevice, RemoveDevice and GetDevice use.
    /// </summary>
    public class LocalDevicesCollection : ConcurrentDictionary<string, LocalConnectedDevice>
    {
    }

    internal class ConnectedDeviceCollection
    {
        private LocalDevicesCollection _items;

        public ConnectedDeviceCollection()
        {
            _items = new LocalDevicesCollection();
        }

        #region Local Connectio/Disconnection
        /// <summary>
        /// Registers a local device for remote access. Devices that are already remote proxies,
        /// duplicates, and devices without connection data are refused and return false.
        /// </summary>
        public bool AddDevice(WDevice device, MasterControlAllowedMode mode)
        {
            if (device.IsRemoteDeviceProxy)
                return false;

            if (!_items.ContainsKey(device.UniqueId))
            {
                IDeviceConnection conn = device as IDeviceConnection;
                string key = device.UniqueId;

                // A device that is not a connection itself but is an IRackDevice borrows its
                // rack's connection. Any other device keeps a null conn and is refused below.
                if (conn == null)
                    if (device is IRackDevice rackMember)
                    {
                        conn = rackMember.Rack;
                    }

                if (conn != null && conn.ConnectionData != null)
                {
                    EthData eth = conn.ConnectionData.Eth;

                    // The ContainsKey check above and this TryAdd are separate steps. If another
                    // thread adds the same id in between, TryAdd fails and the method returns
                    // false.
                    if (_items.TryAdd(key, new LocalConnectedDevice
                    {
                        ControlMode = mode,
                        Model = device.DeviceModel,
                        Serial = device.Serial,

                        DeviceIP = eth.RemoteIP,
                        MacAddress = eth.MAC,
                        Port = eth.IpPort,
                        HostIP = eth.LocalIP,

                        Device = device
                    }))
                        return true;
                }
            }
            return false;
        }

        public bool RemoveDevice(WDevice device)
        {
            // Returns false both for an unknown id and when another thread removes the entry
            // first.
            if (_items.ContainsKey(device.UniqueId))
            {
                if (_items.TryRemove(device.UniqueId, out LocalConnectedDevice removedDevice))
                    return true;
            }
            return false;
        }

        #endregion Local Connection/Disconnection

        public WDevice GetDevice(string deviceUniqueId)
        {
            // An unknown id gives null instead of an exception.
            if (_items.ContainsKey(deviceUniqueId))
                return _items[deviceUniqueId].Device;
            return null;
        }

        public bool ContainsDevice(string deviceUniqueId)
        {
            return _items.ContainsKey(deviceUniqueId);
        }

        /// <summary>
        /// Builds plain ConnectedDevice copies so that the live WDevice reference is not serialized
        /// to the remote side.
        /// </summary>
        public RemotableDevicesCollection GetRemotableDevices()
        {
            RemotableDevicesCollection remCol = new RemotableDevicesCollection();
            // ToList takes a snapshot, so devices added or removed during the copy do not affect
            // this loop.
            foreach (LocalConnectedDevice dev in _items.Values.ToList())
                remCol.TryAdd(dev.Device.UniqueId, new ConnectedDevice()
                {
                    ControlMode = dev.ControlMode,
                    Model = dev.Model,
                    Serial = dev.Serial,
                    DeviceIP = dev.DeviceIP,
                    MacAddress = dev.MacAddress,
                    Port = dev.Port,
                    HostIP = dev.HostIP
                });

            return remCol;

        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy. Changes made through it alter this
        /// registry.
        /// </summary>
        internal LocalDevicesCollection LocalConnectedDevices
        {
            get
            {
                return _items;
            }
        }
    }

    public class MonitoringClient
    {
        public string IP { get; internal set; }
        public string MachineName { get; internal set; }
        public string UserName { get; internal set; }
        /// <summary>
        /// Internal, so only this assembly sets or reads the callback used to reach this client.
        /// </summary>
        internal IRemoteClientCallback Callback { get; set; }

        /// <summary>
        /// Starts false, and only ValidatePassword changes it.
        /// </summary>
        public bool IsPasswordValidated { get; private set; }

        /// <summary>
        /// Exact, case-sensitive comparison; no password set (null or empty) validates nothing. The
        /// result is remembered in IsPasswordValidated until the next call.
        /// </summary>
        public bool ValidatePassword(string password, string required)
        {
            // Example: required "abc" with password "abc" gives true. Password "ABC" gives false.
            // Required "" gives false whatever the password.
            this.IsPasswordValidated = !string.IsNullOrEmpty(required) && password == required;
            return this.IsPasswordValidated;
        }
    }

    public class MonitoringClientEventArgs : EventArgs
    {
        public string DeviceUniqueId { get; internal set; }

        public string IP { get; internal set; }
        public string MachineName { get; internal set; }
        public string UserName { get; internal set; }
    }

    /// <summary>
    /// Unlike the device collections, this is a plain Dictionary, so callers on several threads
    /// must coordinate access themselves.
    /// </summary>
    public class MonitoringClientsCollection : Dictionary<string, MonitoringClient>
    {
    }
}
