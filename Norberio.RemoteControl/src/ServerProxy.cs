/*
 * A single shared proxy that discovers remote servers, connects to them over WCF duplex channels
 * and calls them, and also receives their callbacks. Server channels are stored in _servers keyed
 * by remote IP. Remotely controlled devices are stored in _remoteControlledDevices keyed by device
 * unique id. Device operations need ConnectToServer to have stored a channel first, and most need
 * ConnectToRemoteDevice to have registered the device. Incoming data then feeds the device and
 * restarts its inactivity timer. Send faults and explicit disconnects remove the device entry, and
 * DeviceDisconnected notifies subscribers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using SeldeVo;
using static Norberio.Physical.ConnectionData;
using Norberio.Transport;

namespace Norberio.RemoteControl
{
    public class ServerProxy : ServiceBase, IRemoteClientCallback
    {
        /// <summary>
        /// Built once by the static initializer through the private constructor. Every caller
        /// shares this instance and its two dictionaries.
        /// </summary>
        static readonly ServerProxy _client = new ServerProxy();
        public static ServerProxy Instance
        {
            get
            {
                return _client;
            }
        }

        public event EventHandler<RemoteDeviceDisconnectedEventArgs> DeviceDisconnected;

        /// <summary>
        /// Server channels keyed by the remote IP they were opened to. An entry is added only after
        /// the server's Connect call returned true.
        /// </summary>
        private ConcurrentDictionary<string, IRemoteServer> _servers;
        /// <summary>
        /// Devices currently under remote control, keyed by unique id. Entries are added only by
        /// ConnectToRemoteDevice, which accepts only IRemotableDevice instances.
        /// </summary>
        private ConcurrentDictionary<string, RemoteDevice> _remoteControlledDevices;

        public string LocalIp { get; set; }

        #region CTor
        ServerProxy() : base()
        {
            _servers = new ConcurrentDictionary<string, IRemoteServer>();
            _remoteControlledDevices = new ConcurrentDictionary<string, RemoteDevice>();
        }

        /// <summary>
        /// Holds only the factory from the most recent successful ConnectToServer call. Each later
        /// success overwrites it.
        /// </summary>
        DuplexChannelFactory<IRemoteServer> _factory;
        #endregion CTor

        #region Connection
        /// <summary>
        /// Runs a UDP discovery of IRemoteServer for 2 seconds. It keeps endpoints on Port
        /// whose address does not contain the local IP. On any error it returns whatever was found
        /// so far.
        /// </summary>
        public List<EndpointAddress> DiscoveryServices(IPAddress localIp)
        {
            List<EndpointAddress> endpointAddresses = new List<EndpointAddress>();

            try
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Debug, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                "Searching for master SelvaVio.");

                // we request to discover the current connected devices from
                // another manager installed in the network (not this one).
                using (DiscoveryClient d = new DiscoveryClient(new UdpDiscoveryEndpoint()))
                {
                    // Find blocks for the 2-second duration and then returns every endpoint that
                    // answered within that window.
                    FindCriteria f = new FindCriteria(typeof(IRemoteServer)) { Duration = new TimeSpan(0, 0, 2) };
                    foreach (var e in d.Find(f).Endpoints)
                    {
                        string ipAndPort = e.Address.ToString();

                        if (ipAndPort.Contains(Port.ToString()) && !ipAndPort.Contains(localIp.ToString()))
                        {
                            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Debug, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                            "Founded remote SelvaVio master. Endpoint: {Endpoint:l}.",
                                            e.Address);

                            endpointAddresses.Add(e.Address);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                ex,
                                "Error occurred searching for master Managers.");
            }

            return endpointAddresses;
        }

        public bool ConnectToServer(string localIp, string remoteIp)
        {
            try
            {
                // An existing channel is reused and reported as connected unless it is Faulted. A
                // Faulted channel is asked to disconnect and is removed, so a fresh channel is
                // built below.
                if (_servers.ContainsKey(remoteIp))
                {
                    var comm = _servers[remoteIp] as ICommunicationObject;
                    if (comm != null)
                    {
                        if (comm.State == CommunicationState.Faulted)
                        {
                            DisconnectFromService(remoteIp);
                            _servers.TryRemove(remoteIp, out var temp);
                        }
                        else
                            return true;
                    }
                }
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                "Connecting to master manager: {RemoteIp:l}.",
                                remoteIp);

                // The remote IP is argument 0 and Port is argument 1 of the CONNECTION_URI format.
                Uri uri = new Uri(string.Format(CONNECTION_URI, remoteIp, Port));
                // Passing new InstanceContext(this) makes this instance the target of the server's
                // duplex callbacks. GetBinding is given a 30-second span.
                DuplexChannelFactory<IRemoteServer> factory = new DuplexChannelFactory<IRemoteServer>(new InstanceContext(this), GetBinding(TimeSpan.FromSeconds(30)),
                                                                                                        new EndpointAddress(uri));
                IRemoteServer server = factory.CreateChannel();
                if (server != null)
                {
                    try
                    {
                        // The channel is kept only when Connect returns true. A false result or an
                        // exception leaves nothing stored, and the method falls through to return
                        // false.
                        if (server.Connect(localIp))
                        {
                            _factory = factory;
                            _factory.Faulted += OnFactory_Faulted;

                            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                            "Connected to master manager: {RemoteIp:l}.",
                                            remoteIp);
                            // The result of TryAdd is the method's result. It is false if an entry
                            // for remoteIp was added in the meantime.
                            return _servers.TryAdd(remoteIp, server);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                        ex,
                                        "Error connecting to master manager: {RemoteIp:l}.",
                                        remoteIp);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                ex,
                                "Error connecting to master manager: {RemoteIp:l}.",
                                remoteIp);
            }

            return false;
        }

        /// <summary>
        /// Only logs. It neither removes channels nor notifies devices.
        /// </summary>
        private void OnFactory_Faulted(object sender, EventArgs e)
        {
            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                            "Remote server faulted.");
        }

        /// <summary>
        /// Only asks the stored server to disconnect, passing the same ip key. The _servers entry
        /// is left in place, so ReconnectToService and ConnectToServer remove it themselves
        /// afterwards. Errors are logged and swallowed.
        /// </summary>
        public void DisconnectFromService(string ip, bool remove = true)
        {
            try
            {
                if (!_servers.ContainsKey(ip))
                    return;

                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                "Disconnecting from remote devices service on IP: {ip:l}.",
                                ip);

                _servers[ip].Disconnect(ip);
            }
            catch (Exception ex)
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                ex,
                                "Error disconnecting from remote devices service on IP: {ip:l}.",
                                ip);
            }
        }

        /// <summary>
        /// The order matters. The old entry must be disconnected and removed before ConnectToServer
        /// runs. Otherwise ConnectToServer would find the key, see a non-faulted channel and return
        /// without building a new one.
        /// </summary>
        private void ReconnectToService(string localIp, string remoteIp)
        {
            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                            "Reconnect to remote SelvaVio {ip:l}.",
                            remoteIp);

            DisconnectFromService(remoteIp);
            _servers.TryRemove(remoteIp, out var temp);
            ConnectToServer(localIp, remoteIp);
        }

        /// <summary>
        /// Disconnects every stored server and then empties the map. Device entries in
        /// _remoteControlledDevices are not touched.
        /// </summary>
        public void Close()
        {
            foreach (string key in _servers.Keys)
                this.DisconnectFromService(key, true);

            _servers.Clear();
        }

        public void DisconnectAllRemoteDevices()
        {
            // ToList takes a snapshot because each disconnect removes its entry from the map. The
            // removals run on the thread pool and may finish after this method returns.
            foreach (RemoteDevice remoteComm in _remoteControlledDevices.Values.ToList())
                this.DisconnectFromRemoteDevice(remoteComm.LocalSlaveManagerIp, remoteComm.RemoteMasterManagerIp, remoteComm.Device.UniqueId);
        }
        #endregion Connection

        #region Callback
        /// <summary>
        /// Data for an unknown id, or for a device that is not IRemotableDevice, is dropped. The
        /// timer is restarted only after the device handled the data without throwing. This restart
        /// is also what first starts a newly registered device's timer.
        /// </summary>
        public void DataReceived(string deviceUniqueId, byte[] data)
        {
            if (_remoteControlledDevices.TryGetValue(deviceUniqueId, out var dev))
            {
                if (dev.Device is IRemotableDevice remoteDevice)
                {
                    try
                    {
                        remoteDevice.RemoteDataRecevied(data);
                        dev.RestartCommunicationTimer();
                    }
                    catch (Exception ex)
                    {
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                        ex,
                                        "Error handling data received from remote devices {UniqueId:l}.",
                                        deviceUniqueId);
                    }
                }
            }

        }

        /// <summary>
        /// Forwards the flag unchanged. A true value makes OnDeviceDisconnected also disconnect
        /// from the master and remove the entry.
        /// </summary>
        public void LocalDeviceDisconnected(string deviceUniqueId, bool connectionLost)
        {
            this.OnDeviceDisconnected(deviceUniqueId, connectionLost);
        }

        /// <summary>
        /// The four allowed modes map one-to-one onto slave modes, for example MonitoringControl
        /// becomes Control. Any other enum value updates MasterControlMode but leaves
        /// SlaveControlMode unchanged.
        /// </summary>
        public void LocalDeviceChangedControlMode(string deviceUniqueId, MasterControlAllowedMode mode)
        {
            if (_remoteControlledDevices.ContainsKey(deviceUniqueId))
            {
                // Only ConnectToRemoteDevice adds entries, and it requires IRemotableDevice, so
                // this cast holds for registered devices.
                IRemotableDevice remoteDevice = (IRemotableDevice)_remoteControlledDevices[deviceUniqueId].Device;
                if (remoteDevice != null)
                {
                    remoteDevice.MasterControlMode = mode;
                    switch (mode)
                    {
                        case MasterControlAllowedMode.None:
                            remoteDevice.SlaveControlMode = SlaveControlMode.None;
                            break;

                        case MasterControlAllowedMode.Monitoring:
                            remoteDevice.SlaveControlMode = SlaveControlMode.Monitoring;
                            break;

                        case MasterControlAllowedMode.MonitoringControl:
                            remoteDevice.SlaveControlMode = SlaveControlMode.Control;
                            break;

                        case MasterControlAllowedMode.MonitoringCustomControl:
                            remoteDevice.SlaveControlMode = SlaveControlMode.CustomControl;
                            break;
                    }
                }
            }
        }
        #endregion Callback

        #region SeldeVo Interface
        public RemotableDevicesCollection GetRemotableDevices(string localIP, string remoteIp)
        {
            try
            {
                // An unknown remoteIp returns null without any remote call. An exception triggers
                // a reconnect and also returns null, so a null result covers both cases.
                if (_servers.ContainsKey(remoteIp))
                {
                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Debug, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                    "Get controlled devices from master SelvaVio {RemoteIp:l}.",
                                    remoteIp);

                    return _servers[remoteIp].GetRemotableDevices();
                }
            }
            catch (Exception)
            {
                ReconnectToService(localIP, remoteIp);
            }

            return null;
        }

        /// <summary>
        /// Runs on the thread pool. Null and non-remotable devices give false at once. An existing
        /// entry for the id has its timer stopped and is removed first, so a reconnect starts from
        /// a clean state.
        /// </summary>
        public Task<bool> ConnectToRemoteDevice(string localIp, string remoteIp, string deviceUniqueId, WDevice device, string psw = "")
        {
            return Task.Run(() =>
            {
                if (device == null)
                    return false;

                if (!(device is IRemotableDevice))
                    return false;

                // Counts attempts. The loop runs with retry at 1 and then 2 and stops when it
                // reaches 2, so there are at most two attempts.
                int retry = 0;
                if (_remoteControlledDevices.ContainsKey(deviceUniqueId))
                {
                    _remoteControlledDevices[deviceUniqueId].StopCommunicationTimer();
                    _remoteControlledDevices.TryRemove(deviceUniqueId, out RemoteDevice temp);
                }

                do
                {
                    retry++;
                    try
                    {

                        // This method never connects to the server itself. Without a stored
                        // channel for remoteIp, both attempts do nothing and the result is false.
                        if (_servers.ContainsKey(remoteIp))
                        {
                            // The local machine name and user name are sent along with the id and
                            // password.
                            if (_servers[remoteIp].ConnectToDevice(localIp, System.Environment.MachineName, Environment.UserName, deviceUniqueId, psw))
                            {
                                // The new record's timer is not started here. It starts with the
                                // first DataReceived call, so a device that never sends data does
                                // not time out. If TryAdd fails, the attempt ends silently and the
                                // loop tries again.
                                if (_remoteControlledDevices.TryAdd(deviceUniqueId, new RemoteDevice(device, localIp, remoteIp, OnCommunicationTimeout)))
                                {
                                    // The remoteIp given as the sender's client IP is used only in
                                    // its error log. Send faults are routed to
                                    // OnRemoteDeviceCommunicationFaulted, which removes this
                                    // entry.
                                    RemoteSender sender = new RemoteSender(_servers[remoteIp], deviceUniqueId, remoteIp);
                                    sender.CommunicationFaulted += OnRemoteDeviceCommunicationFaulted;
                                    (device as IRemotableDevice).RemoteConnectionOpened(new Sender(sender));

                                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                                    "Connected to device {DeviceId:l} controlled by master SelvaVio {RemoteIp:l}.",
                                                    deviceUniqueId, remoteIp);
                                    return true;
                                }
                            }
                            else
                            {
                                // A false result from the server is logged, and a second attempt
                                // follows if this was the first.
                                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                                "Failed to connect to device {DeviceId:l} controlled by master SelvaVio {RemoteIp:l}.",
                                                deviceUniqueId, remoteIp);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                        ex,
                                        "Error connecting to device {DeviceId:l} controlled by master SelvaVio {RemoteIp:l}.",
                                        deviceUniqueId, remoteIp);

                        // After an exception the server channel is rebuilt before the second
                        // attempt, which then uses the new channel from _servers.
                        ReconnectToService(localIp, remoteIp);
                    }
                } while (retry < 2);


                return false;
            });
        }

        /// <summary>
        /// Called from the timer's Elapsed handler on a timer thread after the timer stopped
        /// itself. Because connectionLost is false, OnDeviceDisconnected only raises
        /// DeviceDisconnected and leaves the entry in the map.
        /// </summary>
        private void OnCommunicationTimeout(string deviceUniqueId)
        {
            if (_remoteControlledDevices.TryGetValue(deviceUniqueId, out RemoteDevice dev))
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                "No more data received since {Time}ms from remote device {DeviceId:l} hosted by master SelvaVio {RemoteIp:l}.",
                                dev.Timer.Interval, dev.Device.UniqueId, dev.RemoteMasterManagerIp);

                OnDeviceDisconnected(dev.Device.UniqueId, false);
            }
        }

        /// <summary>
        /// Runs on the thread that called Send, from inside its catch block. The device is told its
        /// connection closed, then the timer is stopped and the entry removed. The server channel
        /// in _servers is left as it is.
        /// </summary>
        private void OnRemoteDeviceCommunicationFaulted(object sender, EventArgs e)
        {
            RemoteSender remote = sender as RemoteSender;
            if (remote != null)
            {
                try
                {
                    if (_remoteControlledDevices.ContainsKey(remote.DeviceUniqueId))
                    {
                        if (_remoteControlledDevices[remote.DeviceUniqueId].Device is IRemotableDevice remoteDevice)
                            remoteDevice.RemoteConnectionClosed();

                        _remoteControlledDevices[remote.DeviceUniqueId].StopCommunicationTimer();
                        _remoteControlledDevices.TryRemove(remote.DeviceUniqueId, out RemoteDevice comm);

                        Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                        "EDisconnect from remote device {DeviceId:l} due to communication fault.",
                                        remote.DeviceUniqueId);
                    }
                }
                catch (Exception ex)
                {
                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                    ex,
                                    "Error handling fault on communication to device {DeviceId:l}.",
                                    remote.DeviceUniqueId);
                }
            }
        }

        /// <summary>
        /// The finally block runs on every path, including the successful return, so the local
        /// cleanup happens whether or not the server call succeeded. The result is true only when
        /// the server confirmed DisconnectFromDevice.
        /// </summary>
        public Task<bool> DisconnectFromRemoteDevice(string localIp, string remoteIp, string deviceUniqueId)
        {
            Trace.WriteLine("1. Disconnecting from remote device " + deviceUniqueId + " controlled by master manager " + remoteIp + ".");
            return Task.Run(() =>
            {
                try
                {
                    if (_remoteControlledDevices.ContainsKey(deviceUniqueId))
                    {
                        if (_servers.ContainsKey(remoteIp))
                        {
                            Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                            "Disconnecting from remote device {DeviceId:l} controlled by master manager {RemoteIp:l}.",
                                            deviceUniqueId, remoteIp);

                            if (_servers[remoteIp].DisconnectFromDevice(localIp, deviceUniqueId))
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                    ex,
                                    "Error occurred disconnecting from remote device {DeviceId:l} controlled by master manager {RemoteIp:l}.",
                                    deviceUniqueId, remoteIp);
                }
                finally
                {
                    // The device is notified before its timer is stopped. The entry is then
                    // removed even if the id was never registered, in which case the removal is a
                    // no-op.
                    if (_remoteControlledDevices.TryGetValue(deviceUniqueId, out RemoteDevice dev))
                    {
                        ((IRemotableDevice)dev.Device).RemoteConnectionClosed();
                        dev.StopCommunicationTimer();
                    }
                    try
                    {
                        _remoteControlledDevices.TryRemove(deviceUniqueId, out RemoteDevice temp);
                    }
                    catch { }

                    Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                    "Disconnected from remote device {DeviceId:l} controlled by master manager {RemoteIp:l}.",
                                    deviceUniqueId, remoteIp);
                }

                return false;
            });
        }

        /// <summary>
        /// Ensures a server channel exists, fetches the device list and returns the first entry
        /// whose MAC, IP text and port all match. Null means either no connection, no list or no
        /// match.
        /// </summary>
        public ConnectedDevice GetRemotableDevice(string localIP, string remoteHostIP, string deviceIP, int devicePort, string mac, WDevice.Device model)
        {
            if (ConnectToServer(localIP, remoteHostIP))
            {
                RemotableDevicesCollection devices = this.GetRemotableDevices(localIP, remoteHostIP);
                if (devices == null)
                    return null;

                foreach (ConnectedDevice d in devices.Values)
                {
                    if (d.MacAddress == mac)
                        if (d.DeviceIP.ToString() == deviceIP)
                            if (d.Port == devicePort)
                            {
                                // A differing model is still accepted when both model names share
                                // their first three characters. For example, names ABC1 and ABC2
                                // match, while ABC1 and ABD1 are skipped.
                                if (d.Model != model)
                                    if (d.Model.ToString().Substring(0, 3) != model.ToString().Substring(0, 3))
                                        continue;

                                return d;
                            }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetRemotableDevices, but it connects to the server first. A failed connection
        /// returns null.
        /// </summary>
        public RemotableDevicesCollection GetRemotableDevices2(string localIP, string remoteHostIP)
        {
            if (ConnectToServer(localIP, remoteHostIP))
                return GetRemotableDevices(localIP, remoteHostIP);

            return null;
        }

        /// <summary>
        /// Returns false without a remote call unless the device is registered and a channel for
        /// remoteIp exists. Exceptions are logged and also give false.
        /// </summary>
        public bool ApplyControlPassword(string localIp, string remoteIp, string deviceUniqueId, string password)
        {
            try
            {
                if (_remoteControlledDevices.ContainsKey(deviceUniqueId))
                {
                    if (_servers.ContainsKey(remoteIp))
                    {
                        return _servers[remoteIp].ApplyControlPassword(localIp, deviceUniqueId, password);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                ex,
                                "Error occurred applying control password on device {DeviceId:l}.",
                                deviceUniqueId);
            }

            return false;
        }

        /// <summary>
        /// Unlike its neighbours this method throws. A missing device entry or server entry raises
        /// an exception, which is logged and rethrown together with any server error.
        /// </summary>
        public SlaveControlMode GetAllowedSlaveControlMode(string localIp, string remoteIp, string deviceUniqueId)
        {
            try
            {
                if (_remoteControlledDevices.ContainsKey(deviceUniqueId))
                {
                    if (_servers.ContainsKey(remoteIp))
                    {
                        return _servers[remoteIp].GetAllowedSlaveControlMode(localIp, deviceUniqueId);
                    }
                    throw new Exception($"Client Ip {remoteIp} not registered on manager master.");
                }
                throw new Exception($"Device {deviceUniqueId} not controlled by manager master.");
            }
            catch (Exception ex)
            {
                Log.Core.LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, Log.Core.LogDomains.ID.App, Log.Core.LogEvents.Remote.SLAVE_MGR,
                                ex,
                                "Error occurred get allowed slave control mode on device {DeviceId:l}.",
                                deviceUniqueId);

                throw ex;
            }
        }
        #endregion SeldeVo Interface

        #region Event Handling
        /// <summary>
        /// With connectionLost true, the timer is stopped and a background disconnect is started
        /// that also removes the entry. With false, the entry stays and only subscribers are told.
        /// In both cases the event is raised without waiting for that background task.
        /// </summary>
        private void OnDeviceDisconnected(string deviceUniqueId, bool connectionLost)
        {
            // Report it to the master manager if it is not callback from Master.
            if (connectionLost)
                if (_remoteControlledDevices.TryGetValue(deviceUniqueId, out RemoteDevice dev))
                {
                    // Stopping the timer here keeps a timeout from firing while the background
                    // disconnect is still pending.
                    dev.StopCommunicationTimer();
                    DisconnectFromRemoteDevice(dev.LocalSlaveManagerIp, dev.RemoteMasterManagerIp, deviceUniqueId);
                }

            DeviceDisconnected?.Invoke(this, new RemoteDeviceDisconnectedEventArgs(deviceUniqueId, connectionLost));
        }
        #endregion Event Handling
    }
}
