/*
 * Hosts a WCF service through which remote managers find, watch and command the devices attached
 * to this process, and passes each device's received data back to them through their callback
 * channels. Local code reports devices through LocalDeviceConnected and LocalDeviceDisconnected,
 * which fill ConnectedDevices. Remote calls to ConnectToDevice and DisconnectFromDevice fill
 * MonitoredDevices with one client entry per caller address and device. Rights to command a device
 * come from the device's allowed mode, raised to a password-required mode while
 * IsRemoteControlPasswordRequired is set, and from the password state of the caller's client
 * entry. OpenService must succeed before any remote call can arrive, and CloseService tells every
 * watching client that its devices are gone before the host is shut.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Discovery;
using System.Linq;
using System.Net;
using static Norberio.Physical.CommMgr;
using Log.Core;
using Serilog;
using SeldeVo;
using Norberio.Protocol;
using LogDomain = Log.Core.LogDomains.ID;
using RemoteControl_Events = Log.Core.LogEvents.Remote;

namespace Norberio.RemoteControl
{
    /// <summary>
    /// A single instance serves every call, so all clients share the two collections below; WCF
    /// also requires this mode when the host is built from an existing object, as OpenService does
    /// with this.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RemoteServer : ServiceBase, IRemoteServer
    {
        /// <summary>
        /// Built once when the type is first used; the private constructor leaves Instance as the
        /// only way to reach it.
        /// </summary>
        private static readonly RemoteServer _server = new RemoteServer();
        public static RemoteServer Instance => _server;

        private ServiceHost _host;
        /// <summary>
        /// Devices made available for remote use, looked up by UniqueId; only LocalDeviceConnected
        /// adds to it here.
        /// </summary>
        private readonly ConnectedDeviceCollection ConnectedDevices;
        /// <summary>
        /// For each device UniqueId, the remote clients watching it, each keyed by the caller's IP
        /// address.
        /// </summary>
        private readonly MonitoredDevicesCollection MonitoredDevices;
        public event EventHandler<MonitoringClientEventArgs> ClientConnected;
        public event EventHandler<MonitoringClientEventArgs> ClientDisconnected;
        /// <summary>
        /// Address the service listens on; while it is null or empty, OpenService does nothing.
        /// </summary>
        public string LocalIp { get; set; }

        public string RemoteControlPassword { get; set; }

        /// <summary>
        /// When true, GetMasterControlMode turns the two control modes into their password-required
        /// forms, so clients must pass ApplyControlPassword before they may send commands.
        /// </summary>
        public bool IsRemoteControlPasswordRequired { get; set; }

        private RemoteServer()
        {
            ConnectedDevices = new ConnectedDeviceCollection();
            MonitoredDevices = new MonitoredDevicesCollection();
        }

        /// <summary>
        /// Any error while building or opening the host is logged and not rethrown, so a caller
        /// cannot tell from this method whether the service is up.
        /// </summary>
        public void OpenService()
        {
            try
            {
                if (string.IsNullOrEmpty(LocalIp))
                    return;

                // CloseService always leaves _host null, so the block below runs on every call
                // that has a LocalIp, replacing any open host.
                CloseService();
                if (_host == null)
                {
                    _host = new ServiceHost(this);
                    var baseAddress = new Uri(string.Format(CONNECTION_URI, LocalIp, Port));
                    var smb = new ServiceDiscoveryBehavior();

                    // The address is built from CONNECTION_URI with LocalIp and Port filled in.
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.OPEN, "Opening remote devices service on {Address:l}.", new object[]{baseAddress});
                    // GetBinding receives a span of 12 hours.
                    _host.AddServiceEndpoint(typeof(IRemoteServer), GetBinding(new TimeSpan(12, 0, 0)), baseAddress);
                    // The discovery behaviour plus the UDP discovery endpoint let clients find
                    // this service by WS-Discovery probes, and the announcement endpoint makes the
                    // host announce itself when it opens and closes.
                    _host.Description.Behaviors.Add(smb);
                    _host.AddServiceEndpoint(new UdpDiscoveryEndpoint());
                    smb.AnnouncementEndpoints.Add(new UdpAnnouncementEndpoint());
                    // Handler is attached before Open so a fault during opening is logged too.
                    _host.Faulted += OnHost_Faulted;
                    _host.Open();
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.OPEN, "Remote devices service on {Address:l} opened.", new object[]{baseAddress});
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.OPEN, ex, "Error opening remote devices service server.");
            }
        }

        /// <summary>
        /// Only logs; a faulted host stays in place until the next OpenService or CloseService
        /// replaces it.
        /// </summary>
        private void OnHost_Faulted(object sender, EventArgs e)
        {
            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SERVICE, "Remote devices service faulted.");
        }

        /// <summary>
        /// Does nothing when no host exists.
        /// </summary>
        public void CloseService()
        {
            if (_host != null)
            {
                try
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.CLOSE, "Closing remote devices service.");
                    // Clients are notified while the host is still open, since their callbacks
                    // travel over its channels.
                    DisconnectAllAttachedDevices();
                    // Tries a graceful close for up to 2 seconds, then aborts to drop whatever is
                    // left.
                    _host.Close(new TimeSpan(0, 0, 2));
                    _host.Abort();                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.CLOSE, ex, "Error closing remote devices service.");
                }
                finally
                {
                    // Runs even when closing failed, so the next OpenService always builds a fresh
                    // host; the closed message is logged in both cases.
                    _host = null;
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.CLOSE, "Remote devices service closed.");
                }
            }
        }

        /// <summary>
        /// Devices stay in ConnectedDevices; only their watching clients are removed and told.
        /// </summary>
        private void DisconnectAllAttachedDevices()
        {
            foreach (var ledObj in ConnectedDevices.LocalConnectedDevices.Values)
            {
                // send a message to slave manager that device is disconnected
                // server manager will remove the connection from monitored devices
                NotifyClientsLocalDeviceDisconnected(ledObj.Device, false);
            }
        }

        /// <summary>
        /// Each check returns quietly, without logging, when the device does not qualify.
        /// </summary>
        public void LocalDeviceConnected(WDevice device, MasterControlAllowedMode mode)
        {
            if (device == null) return;
            // must be a remotable device
            if (!(device is IRemotableDevice)) return;
            // must be a remotable device allowed
            if (mode == MasterControlAllowedMode.None) return;
            // only devices with a connection or belonging to a rack
            if (!(device is IDeviceConnection) && !(device is IRackDevice)) return;
            try
            {
                // When the device is already listed, AddDevice returns false and the branch below
                // updates its mode in place and tells watching clients of the change.
                if (ConnectedDevices.AddDevice(device, mode))
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Device {Device:l}: available for remote connection.", new object[]{device});
                else if (ConnectedDevices.ContainsDevice(device.UniqueId))
                {
                    ConnectedDevices.LocalConnectedDevices[device.UniqueId].ControlMode = mode;
                    NotifyClientsLocalDeviceChangedRemoteControlMode(device, mode);
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, ex, "Device {Device:l}: error on local device connection handling.", new object[]{device});
            }
        }

        /// <summary>
        /// A null device throws inside the try and is only logged.
        /// </summary>
        public void LocalDeviceDisconnected(WDevice device, bool connectionLost = false)
        {
            try
            {
                // Clients are told first because NotifyClientsLocalDeviceDisconnected only acts
                // while the device is still in ConnectedDevices; removing it first would skip
                // every notification.
                if (ConnectedDevices.ContainsDevice(device.UniqueId))
                    NotifyClientsLocalDeviceDisconnected(device, connectionLost);

                if (ConnectedDevices.RemoveDevice(device))
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Device {Device:l}: no more available for remote connection.", new object[]{device});
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, ex, "Device {Device:l}: error on local device disconnection handling.", new object[]{device});
            }
        }

        // send a message to slave manager that device is disconnected
        // server manager will remove the connection from monitored devices
        private void NotifyClientsLocalDeviceDisconnected(WDevice device, bool connectionLost)
        {
            // One failing callback ends the loop through the outer catch, so clients later in the
            // list are not notified.
            try
            {
                if (device != null)
                {
                    var clients = MonitoredDevices.GetClientsMonitoringDevice(device.UniqueId);
                    if (clients != null)
                    {
                        LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Notifying to connected slave Managers disconnection of device {Device:l}.", new object[]{device});
                        // Iterates a copied list because DisconnectRemotedDevice removes each
                        // client from MonitoredDevices during the loop.
                        foreach (var monitoringClient in clients.Values.ToList())
                        {
                            if (ConnectedDevices.ContainsDevice(device.UniqueId))
                            {
                                // The client entry is removed and the device's RemoteControlled
                                // flag recomputed before the client is told.
                                DisconnectRemotedDevice(monitoringClient.IP, device);
                                monitoringClient.Callback.LocalDeviceDisconnected(device.UniqueId, connectionLost);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, ex, "Error on notifying to connected slave Managers disconnection of device {Device:l}.", new object[]{device});
            }
        }

        // slave Manager can operate in monitoring mode only or monitoring and control mode
        // these two routines notify slave manager when control permission is changed
        private void NotifyClientsLocalDeviceChangedRemoteControlMode(WDevice device, MasterControlAllowedMode mode)
        {
            // As with disconnection, an exception from one callback stops the loop for the clients
            // after it.
            try
            {
                if (device != null)
                {
                    var clients = MonitoredDevices.GetClientsMonitoringDevice(device.UniqueId);
                    if (clients != null)
                    {
                        LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, "Notifying to connected slave Managers that device {Device:l} has changed remote control mode.", new object[]{device});
                        foreach (var monitoringClient in clients.Values)
                        {
                            if (ConnectedDevices.ContainsDevice(device.UniqueId))
                            {
                                monitoringClient.Callback.LocalDeviceChangedControlMode(device.UniqueId, mode);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.REM_DEVICE, ex, "Error on notifying to connected slave Managers that device {Device:l} has changed remote control mode.", new object[]{device});
            }
        }

        /// <summary>
        /// Accepts any non-empty address and stores nothing; a caller gains access to devices only
        /// through ConnectToDevice.
        /// </summary>
        public bool Connect(string clientIP)
        {
            try
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: remote slave Manager ({ClientIp:l} connection required.", new object[]{clientIP});
                if (!string.IsNullOrEmpty(clientIP))
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: remote slave Manager ({ClientIp:l} connected to local service.", new object[]{clientIP});
                    return true;
                }

                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: remote slave Manager requires to connect with null IP.");
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, ex, "RPC: remote slave Manager ({ClientIp:l} connection to local service failed.", new object[]{clientIP});
            }

            return false;
        }

        /// <summary>
        /// Only logs; the caller's entries in MonitoredDevices are left as they are.
        /// </summary>
        public void Disconnect(string clientIP)
        {
            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: remote slave Manager ({ClientIp:l} disconnected to local service.", new object[]{clientIP});
        }

        // slave Manager will control ONLY devices of type allowed by Master Manager
        // a slave may use a different device type of Master manager depends by allowed mode
        public RemotableDevicesCollection GetRemotableDevices()
        {
            // On any error, null is returned to the caller instead of a collection.
            try
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager required for local connected devices.");
                return ConnectedDevices.GetRemotableDevices();
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, ex, "RPC: GetRemotableDevices failed.");
            }

            return null;
        }

        // a device connected must be monitored by the remote client
        // eg slave Manager connected
        // websudio connected
        // slave manager: all devices connected are monitored
        // websudio: monitored device are websudio selectable devices
        public bool ConnectToDevice(string clientIP, string machineName, string userName, string deviceUniqueId, string password = "")
        {
            // the caller is known by its real address, not by the IP it gives
            clientIP = GetClientIP();
            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}.{Machine:l}.{User:l}) required to connect to local device {DeviceId:l}.", new object[]{clientIP, machineName, userName, deviceUniqueId});
            try
            {
                // Only devices listed through LocalDeviceConnected can be reached; unknown ids end
                // with a warning and false.
                var device = ConnectedDevices.GetDevice(deviceUniqueId);
                if (device != null)
                {
                    // A false result, for example when the entry cannot be added, logs a warning
                    // and returns false.
                    if (MonitoredDevices.AddMonitoringClient(deviceUniqueId, clientIP, machineName, userName))
                    {
                        ((IRemotableDevice)device).RemoteControlled = MonitoredDevices.GetRemoteClientsConnectedToDevice(deviceUniqueId) > 0;
                        // RemoteControlled is set above once the first client is added, which
                        // makes DeviceReceivedData start forwarding this device's data.
                        LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}.{Machine:l}.{User:l}) connected to local device {DeviceId:l}.", new object[]{clientIP, machineName, userName, deviceUniqueId});

                        // Must run after the client entry is added, since the password is stored
                        // on that entry, which ApplyControlPassword looks up by the caller's
                        // address.
                        ApplyControlPassword(clientIP, deviceUniqueId, password);
                        // The event carries the entry just stored, not the caller's arguments.
                        OnClientConnected(deviceUniqueId, MonitoredDevices.GetClientMonitoringDevice(clientIP, deviceUniqueId));
                        return true;
                    }
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}.{Machine:l}.{User:l}) connection to local device {DeviceId:l} failed.", new object[]{clientIP, machineName, userName, deviceUniqueId});
                }
                else
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}.{Machine:l}.{User:l}) required to connected to device {DeviceId:l} to controlled by this Manager.", new object[]{clientIP, machineName, userName, deviceUniqueId});
                }
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, ex, "RPC: slave Manager ({clientIp:l}.{Machine:l}.{User:l}) error on connection to local device {DeviceId:l}.", new object[]{clientIP, machineName, userName, deviceUniqueId});
            }

            return false;
        }

        public bool DisconnectFromDevice(string clientIP, string deviceUniqueId)
        {
            // The address in the request is replaced by the caller's real one, so a client can
            // only remove its own entry.
            clientIP = GetClientIP();
            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}) required to disconnect from local device {DeviceId:l}.", new object[]{clientIP, deviceUniqueId});
            return DisconnectRemotedDevice(clientIP, ConnectedDevices.GetDevice(deviceUniqueId));
        }

        /// <summary>
        /// Returns false for a null device, for a caller that is not watching the device, or when
        /// removal fails.
        /// </summary>
        private bool DisconnectRemotedDevice(string clientIP, WDevice device)
        {
            if (device != null)
            {
                try
                {
                    var monitoringClient = MonitoredDevices.GetClientMonitoringDevice(clientIP, device.UniqueId);
                    if (monitoringClient != null)
                    {
                        if (MonitoredDevices.RemoveMonitoringClient(device.UniqueId, clientIP))
                        {
                            ((IRemotableDevice)device).RemoteControlled = MonitoredDevices.GetRemoteClientsConnectedToDevice(device.UniqueId) > 0;
                            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: slave Manager ({clientIp:l}) disconnected from local device {DeviceId:l}.", new object[]{clientIP, device.UniqueId});
                            OnClientDisconnected(device.UniqueId, monitoringClient);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, ex, "RPC: slave Manager ({clientIp:l}) error on disconnection from local device {DeviceId:l}.", new object[]{clientIP, device.UniqueId});
                }
            }

            return false;
        }

        /// <summary>
        /// Empty or null data is dropped without logging.
        /// </summary>
        public void SendCommand(string deviceUniqueId, byte[] data, TxPriorityLevel priority)
        {
            if (data == null || data.Length == 0)
                return;

            var device = (IRemotableDevice)ConnectedDevices.GetDevice(deviceUniqueId);
            // only a caller given control (or custom control) of the device may send it commands;
            // GetAllowedSlaveControlMode looks the caller up itself
            if (device != null && GetAllowedSlaveControlMode(null, deviceUniqueId) >= SlaveControlMode.Control)
            {
                try
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Verbose, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, "RPC: remote send command to local device {DeviceId:l}.", new object[] { deviceUniqueId });
                    // Errors from the device are logged and not returned to the remote caller.
                    device.SendCommand(data, priority);
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.SLAVE_MGR, ex, "RPC: error on remote send command to local device {DeviceId:l}.", new object[] { deviceUniqueId });
                }
            }
        }

        /// <summary>
        /// Gives None for an unknown device, for a device mode outside the cases below, and, in the
        /// password modes, for a caller with no client entry.
        /// </summary>
        public SlaveControlMode GetAllowedSlaveControlMode(string clientIP, string deviceUniqueId)
        {
            clientIP = GetClientIP();
            SlaveControlMode slaveMode = SlaveControlMode.None;
            var device = (IRemotableDevice)ConnectedDevices.GetDevice(deviceUniqueId);
            if (device != null)
            {
                // Example: a device allowing MonitoringControl while a password is required maps
                // to MonitoringControlPswReq, so a watching client gets Control only after a
                // validated password and Monitoring before it.
                switch (GetMasterControlMode(device))
                {
                    case MasterControlAllowedMode.Monitoring:
                        slaveMode = SlaveControlMode.Monitoring;
                        break;
                    case MasterControlAllowedMode.MonitoringControl:
                        slaveMode = SlaveControlMode.Control;
                        break;
                    case MasterControlAllowedMode.MonitoringCustomControl:
                        slaveMode = SlaveControlMode.CustomControl;
                        break;
                    case MasterControlAllowedMode.MonitoringControlPswReq:
                    {
                        var monitoringClient = MonitoredDevices.GetClientMonitoringDevice(clientIP, deviceUniqueId);
                        // Control if control password is validated, monitoring only otherwise
                        if (monitoringClient != null)
                            slaveMode = monitoringClient.IsPasswordValidated ? SlaveControlMode.Control : SlaveControlMode.Monitoring;

                        break;
                    }
                    case MasterControlAllowedMode.MonitoringCustomControlPswReq:
                    {
                        var monitoringClient = MonitoredDevices.GetClientMonitoringDevice(clientIP, deviceUniqueId);
                        // Control if control password is validated, monitoring only otherwise
                        if (monitoringClient != null)
                            slaveMode = monitoringClient.IsPasswordValidated ? SlaveControlMode.CustomControl : SlaveControlMode.Monitoring;

                        break;
                    }
                }
            }

            return slaveMode;
        }

        /// <summary>
        /// The device's mode; while a password is required, its control modes ask for the password
        /// (a unit given control before the password was required keeps no control without it).
        /// </summary>
        private MasterControlAllowedMode GetMasterControlMode(IRemotableDevice device)
        {
            if (IsRemoteControlPasswordRequired && device.MasterControlMode == MasterControlAllowedMode.MonitoringControl)
                return MasterControlAllowedMode.MonitoringControlPswReq;
            if (IsRemoteControlPasswordRequired && device.MasterControlMode == MasterControlAllowedMode.MonitoringCustomControl)
                return MasterControlAllowedMode.MonitoringCustomControlPswReq;
            return device.MasterControlMode;
        }

        // check if password is valid based on master server settings
        public bool ApplyControlPassword(string clientIP, string deviceUniqueId, string password)
        {
            // Runs on every call, so the clientIP argument is never used.
            clientIP = GetClientIP();
            try
            {
                var device = ConnectedDevices.GetDevice(deviceUniqueId);
                if (device != null)
                {
                    // Returns true only when the device is in a password-required mode, the caller
                    // has a client entry, and ValidatePassword accepts the password against
                    // RemoteControlPassword; every other path gives false.
                    if (GetMasterControlMode((IRemotableDevice)device) == MasterControlAllowedMode.MonitoringControlPswReq
                        || GetMasterControlMode((IRemotableDevice)device) == MasterControlAllowedMode.MonitoringCustomControlPswReq)
                    {
                        var monitoringClient = MonitoredDevices.GetClientMonitoringDevice(clientIP, deviceUniqueId);
                        if (monitoringClient != null)
                        {
                            if (monitoringClient.ValidatePassword(password, RemoteControlPassword))
                                return true;
                        }
                    }
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, ex, "RPC: error on apply control password to local device {DeviceId:l}.", new object[]{deviceUniqueId});
            }

            return false;
        }


        // send device data to monitoring slave manager(s)
        public void DeviceReceivedData(WDevice device, Msg msg)
        {
            // Only devices with at least one watching client, shown by RemoteControlled, are
            // forwarded.
            if (device == null)
                return;

            var remDevice = device as IRemotableDevice;
            if (remDevice == null)
                return;

            if (!remDevice.RemoteControlled)
                return;

            // Iterates a copied list because faulted, closed or failing clients are removed from
            // MonitoredDevices inside the loop.
            foreach (var monitoringClient in MonitoredDevices.GetClientsMonitoringDevice(device.UniqueId).Values.ToList())
            {
                // Each client has its own try, so an error sending to one does not stop the
                // others.
                try
                {
                    var callbackchannel = monitoringClient.Callback as ICommunicationObject;
                    // A callback that is not a communication object receives nothing.
                    if (callbackchannel != null)
                    {
                        if (callbackchannel.State == CommunicationState.Faulted)
                        {
                            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, "Remote channel to device {Device:l}] remote controlled by slave manager {MachineName:l}.{UserName:l}.{clientIp:l} is faulted.", new object[]{device, monitoringClient.MachineName, monitoringClient.UserName, monitoringClient.IP});

                            // A faulted entry is removed and added again under the same address,
                            // machine and user to get a new channel.
                            MonitoredDevices.RemoveMonitoringClient(device.UniqueId, monitoringClient.IP);
                            // try connect again
                            if (!MonitoredDevices.AddMonitoringClient(device.UniqueId, monitoringClient.IP,
                                monitoringClient.MachineName, monitoringClient.UserName))
                            {
                                LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, "Failed to recreate channel to device {Device:l}] remote controlled by slave manager {MachineName:l}.{UserName:l}.{clientIp:l}.", new object[]{device, monitoringClient.MachineName, monitoringClient.UserName, monitoringClient.IP});
                                // A failed re-add returns from the method, so clients later in the
                                // list get no data for this message.
                                return;
                            }

                            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Information, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, "Channel to device {Device:l}] remote controlled by slave manager {MachineName:l}.{UserName:l}.{clientIp:l} created.", new object[]{device, monitoringClient.MachineName, monitoringClient.UserName, monitoringClient.IP});
                        }
                        else if (callbackchannel.State == CommunicationState.Closed)
                        {
                            LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Warning, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, "Removed closed channel of device {Device:l}] remote controlled by slave manager {MachineName:l}.{UserName:l}.{clientIp:l} created.", new object[] { device, monitoringClient.MachineName, monitoringClient.UserName, monitoringClient.IP });
                            MonitoredDevices.RemoveMonitoringClient(device.UniqueId, monitoringClient.IP);
                        }
                        else if (callbackchannel.State != CommunicationState.Opened)
                            continue;

                        monitoringClient.Callback.DataReceived(device.UniqueId, msg.Data);
                    }
                }
                catch (CommunicationException ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, ex, "Error occurred sending data of device {Device:l}] remote controlled by client {clientIp:l}.", new object[]{device, monitoringClient.IP});
                    MonitoredDevices.RemoveMonitoringClient(device.UniqueId, monitoringClient.IP);
                }
                catch (TimeoutException ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, ex, "Communication timeout sending data of device {Device:l}] remote controlled by client {clientIp:l}.", new object[]{device, monitoringClient.IP});
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomain.Remote, RemoteControl_Events.MASTER_MGR, ex, "Error occurred sending data of device {Device:l}] remote controlled by client {clientIp:l}.", new object[]{device, monitoringClient.IP});
                }
            }
        }

        /// <summary>
        /// Reads the caller's address from the current operation context, so it works only inside a
        /// service call.
        /// </summary>
        private string GetClientIP()
        {
            var clientProperty = OperationContext.Current.IncomingMessageProperties;
            var endpointProperty = RemoteEndpointMessageProperty.Name;
            string clientIP = ((RemoteEndpointMessageProperty)clientProperty[endpointProperty]).Address;

            // An address containing a colon is resolved through DNS and the first resolved address
            // containing a dot is returned; when none has one, the address is returned as
            // received.
            if (clientIP.IndexOf(":") > -1)
            {
                var h = Dns.GetHostAddresses(clientIP);
                for (int x = 0; x < h.Length; x++)
                {
                    if (h[x].ToString().IndexOf(".") > -1)
                        return h[x].ToString();
                }

                return clientIP;
            }

            return clientIP;
        }

        // GUI get monitoring clients
        public MonitoringClientsCollection GetClientsMonitoringDevice(string deviceUniqueId)
        {
            return MonitoredDevices.GetClientsMonitoringDevice(deviceUniqueId);
        }

        /// <summary>
        /// A null client raises no event.
        /// </summary>
        private void OnClientConnected(string deviceUniqueId, MonitoringClient client)
        {
            if (client == null)
                return;

            ClientConnected?.Invoke(this, new MonitoringClientEventArgs { DeviceUniqueId = deviceUniqueId, IP = client.IP, MachineName = client.MachineName, UserName = client.UserName });
        }

        private void OnClientDisconnected(string deviceUniqueId, MonitoringClient client)
        {
            if (client == null)
                return;

            ClientDisconnected?.Invoke(this, new MonitoringClientEventArgs { DeviceUniqueId = deviceUniqueId, IP = client.IP, MachineName = client.MachineName, UserName = client.UserName });
        }

        /// <summary>
        /// Reported by MonitoredDevices; this class keeps no count of its own.
        /// </summary>
        public int GetRemoteControlledDevices => MonitoredDevices.GetRemoteControlledDevices;
    }
}
