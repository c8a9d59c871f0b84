/*
 * Tracks which remote clients monitor which devices, keyed by device id and then by client IP,
 * with each entry holding the client's WCF callback channel. Registration must run inside a WCF
 * operation because the callback is read from the current operation context. Registering the same
 * IP again replaces the earlier entry. Lookups for an unknown device or client give an empty
 * collection, zero or null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Log.Core;
using Serilog;
using LogDomain = Log.Core.LogDomains.ID;
using RemoteControl_Events = Log.Core.LogEvents.Remote;

namespace Norberio.RemoteControl
{
    internal class MonitoredDevicesCollection
    {
        /// <summary>
        /// Maps each device id to its clients. An entry is created on first registration and stays
        /// even after its last client is removed.
        /// </summary>
        ConcurrentDictionary<string, MonitoringClientsCollection> _items;

        internal MonitoredDevicesCollection()
        {
            _items = new ConcurrentDictionary<string, MonitoringClientsCollection>();
        }

        public bool AddMonitoringClient(string deviceUniqueId, string clientIp, string machineName, string userName)
        {
            // If another thread adds the device between the check and TryAdd, TryAdd fails and the
            // call returns false without registering the client.
            try
            {
                // if this is the first monitoring client
                if (!_items.ContainsKey(deviceUniqueId) && !_items.TryAdd(deviceUniqueId, new MonitoringClientsCollection()))
                    return false;

                // A repeat registration from the same IP drops the old entry so the new callback
                // replaces it.
                if (IsDeviceMonitored(deviceUniqueId, clientIp))
                {
                    RemoveMonitoringClient(deviceUniqueId, clientIp);
                }

                // Outside a WCF operation OperationContext.Current is null, so this throws, and
                // the catch below logs the error and returns false.
                IRemoteClientCallback clientCallback = OperationContext.Current.GetCallbackChannel<IRemoteClientCallback>();
                if (clientCallback != null)
                {
                    _items[deviceUniqueId].Add(clientIp, new MonitoringClient { IP = clientIp, MachineName = machineName, UserName = userName, Callback = clientCallback });
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, ex, "Error on AddMonitoringClient to device {deviceUniqueId:l} from client {machineName:l}.{userName:l}.{clientIp:l}.", new object[]{deviceUniqueId, machineName, userName, clientIp});
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the client was registered for that device. Otherwise it logs a
        /// warning and returns false. The device key stays either way.
        /// </summary>
        public bool RemoveMonitoringClient(string deviceUniqueId, string clientIp)
        {
            if (_items.ContainsKey(deviceUniqueId))
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Removing slave manager {clientIp:l} from monitoring device {deviceUniqueId:l}.", new object[]{clientIp, deviceUniqueId});
                if (IsDeviceMonitored(deviceUniqueId, clientIp))
                {
                    _items[deviceUniqueId].Remove(clientIp);
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Slave manager {clientIp:l} removed from monitoring device {deviceUniqueId:l}.", new object[]{clientIp, deviceUniqueId});

                    return true;
                }
            }

            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Removing slave manager {clientIp:l} from monitoring device {deviceUniqueId:l} failed.", new object[]{clientIp, deviceUniqueId});
            return false;
        }

        private bool IsDeviceMonitored(string deviceUniqueId, string clientIp)
        {
            return _items.ContainsKey(deviceUniqueId) && _items[deviceUniqueId].ContainsKey(clientIp);
        }

        /// <summary>
        /// For a known device this returns the stored collection itself, so changes to it change
        /// the registry. Otherwise it returns a new empty collection that is not stored.
        /// </summary>
        public MonitoringClientsCollection GetClientsMonitoringDevice(string deviceUniqueId)
        {
            if (string.IsNullOrEmpty(deviceUniqueId))
                return new MonitoringClientsCollection();

            if (_items.ContainsKey(deviceUniqueId))
                return _items[deviceUniqueId];

            return new MonitoringClientsCollection();
        }

        public MonitoringClient GetClientMonitoringDevice(string clientIp, string deviceUniqueId)
        {
            return _items.ContainsKey(deviceUniqueId) && _items[deviceUniqueId].ContainsKey(clientIp) ? _items[deviceUniqueId][clientIp] : null;
        }

        /// <summary>
        /// Counts device keys, including devices whose clients have all been removed.
        /// </summary>
        public int GetRemoteControlledDevices => _items.Count;

        public int GetRemoteClientsConnectedToDevice(string deviceUniqueId)
        {
            return _items.ContainsKey(deviceUniqueId) ? _items[deviceUniqueId].Count : 0;
        }

        /// <summary>
        /// Scans every device and collects those whose clients include this IP.
        /// </summary>
        public List<string> GetDeviceMonitoredByClient(string clientIp)
        {
            List<string> devices = new List<string>();
            foreach (string monitoredDeviceId in _items.Keys)
            {
                if (_items[monitoredDeviceId].ContainsKey(clientIp))
                    devices.Add(monitoredDeviceId);
            }

            return devices;
        }
    }
}
