/*
 * Runs the remote-control service end to end in one process: a class fixture hosts the
 * RemoteServer singleton over WCF on a loopback port, and ServerProxy calls it as a slave manager
 * would. Test devices implement IRemotableDevice and store whatever crosses the link, setting a
 * ManualResetEventSlim when it arrives, so a test can wait for a command on the master or data on
 * the slave. The tests cover listing devices, connecting and disconnecting, the control modes
 * granted with and without a password, how RemoteControlData applies those rules, and which caller
 * address the server records. RemoteServer and ServerProxy are shared by every test, so each test
 * that builds a RemotableTestDevice gives it its own serial, and tests that turn on the password
 * requirement turn it off in finally.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;
using SeldeVo;
using SeldeVo.MTK952;
using Xunit;

namespace SelvaVio.Tests
{
    /// <summary>
    /// Master side: RemoteServer hosted on 127.0.0.1, on a free port, with the part's own binding and
    /// address (the UDP discovery endpoints of OpenService are left out: they multicast, and Mono's
    /// discovery can't host them). Slave side: ServerProxy on the same port.
    /// </summary>
    public class RemoteControlTests : IClassFixture<RemoteControlTests.MasterHost>
    {
        /// <summary>
        /// Serves as the host name in service URIs and as the address every caller is given.
        /// </summary>
        private const string Local = "127.0.0.1";
        // Mono's IPAddress.Loopback is a read-only subclass that the data contract serializer refuses
        private static readonly IPAddress LocalIp = IPAddress.Parse(Local);

        /// <summary>
        /// xUnit builds this fixture once before the first test in the class and disposes it after
        /// the last, so all tests share one open host.
        /// </summary>
        public class MasterHost : ServiceBase, IDisposable
        {
            private readonly ServiceHost _host;

            public MasterHost()
            {
                // A listener on port 0 reserves a free port only long enough to read its number;
                // both singletons get the same port so the proxy dials this host, which binds the
                // port once Stop has released it.
                var free = new System.Net.Sockets.TcpListener(LocalIp, 0);
                free.Start();
                RemoteServer.Instance.Port = ServerProxy.Instance.Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                _host = new ServiceHost(RemoteServer.Instance);
                // GetBinding and CONNECTION_URI are taken from ServiceBase, so the endpoint
                // matches what ServerProxy connects to; CallerAddress is added to this endpoint
                // only.
                _host.AddServiceEndpoint(typeof(IRemoteServer), GetBinding(TimeSpan.FromMinutes(1)),
                                         new Uri(string.Format(CONNECTION_URI, Local, RemoteServer.Instance.Port)))
                     .EndpointBehaviors.Add(new CallerAddress());
                _host.Open();
            }

            /// <summary>
            /// Mono's net.tcp gives the service no caller address, as .NET's does; the host listens on
            /// 127.0.0.1 only, so that is every caller's address.
            /// </summary>
            private class CallerAddress : IEndpointBehavior, IDispatchMessageInspector
            {
                public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
                {
                    // Registers this object as a message inspector, so AfterReceiveRequest runs
                    // for each incoming request.
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                }

                public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
                {
                    // The property is added only when missing, so a runtime that supplies a caller
                    // address keeps its own; the port is given as 0.
                    if (!request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
                        request.Properties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(Local, 0));
                    // Returning null passes no correlation state to BeforeSendReply, which does
                    // nothing.
                    return null;
                }

                public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
                public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
                public void Validate(ServiceEndpoint endpoint) { }
                public void BeforeSendReply(ref Message reply, object correlationState) { }
            }

            public void Dispose()
            {
                // The proxy is closed before the host goes away, and Abort then tears the host
                // down without waiting for open sessions.
                ServerProxy.Instance.Close();
                _host.Abort();
            }
        }

        /// <summary>
        /// A minimal processor built with the byte array { 7 } and big-endian data; its Sender
        /// setter wraps the given sender in a NetV2CmdSender built from _ad[0] and _endianness.
        /// </summary>
        private class TestProc : Processor
        {
            public TestProc(WDevice device)
                : base(device, ConnectionData.ApplicationProtocol.NETv2, new byte[] { 7 }, null, WDevice.Endianness.Big, WDevice.Device.MRK980)
            {
            }

            public override Sender Sender
            {
                set { _sender = new NetV2CmdSender(value, _ad[0], _endianness); }
            }
        }

        /// <summary>
        /// Records what the remote-control layer hands it: SendCommand and RemoteDataRecevied store
        /// the bytes and set Got, while RemoteConnectionOpened and RemoteConnectionClosed keep or
        /// drop the Sender that ControlledBySlaveManager reports on.
        /// </summary>
        private class RemotableTestDevice : ConnectionDevice, IRemotableDevice
        {
            /// <summary>
            /// One event serves both directions, since a device is either master or slave in a
            /// test; it is never reset, so once set, every later wait returns true at once.
            /// </summary>
            public readonly ManualResetEventSlim Got = new ManualResetEventSlim();
            public byte[] Command;
            public byte[] Data;
            public Sender RemoteSender;

            public RemotableTestDevice(string serial)
            {
                // The processor is created and initialised before its DeviceData is used; master
                // and slave in a test get the same serial.
                _mainProc = new TestProc(this);
                InitMainProcessor();
                DeviceModel = Device.MRK980;
                _mainProc.DeviceData.Serial.Value = serial;
                ConnectionData = new ConnectionData();
                // These Ethernet values are what the server publishes for the device; the first
                // test reads back this address and port 5000.
                ConnectionData.Eth.RemoteIP = LocalIp;
                ConnectionData.Eth.LocalIP = LocalIp;
                ConnectionData.Eth.IpPort = 5000;
                ConnectionData.Eth.MAC = "00:00:00:00:00:07";
            }

            public MasterControlAllowedMode MasterControlMode { get; set; }
            public SlaveControlMode SlaveControlMode { get; set; }
            public bool RemoteControlled { get; set; }
            public bool ControlledBySlaveManager => RemoteSender != null;
            public void RemoteDataRecevied(byte[] data) { Data = data; Got.Set(); }
            public void RemoteConnectionOpened(Sender sender) { RemoteSender = sender; }
            public void RemoteConnectionClosed() { RemoteSender = null; }
            public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority) { Command = data; Got.Set(); }
            public IPAddress MasterManagerIp { get; set; }
            public string SlaveInputPassword { get; set; }
        }

        [Fact]
        public void SlaveListsMasterDevices_AndCommandsAndDataCrossTheLink()
        {
            // MonitoringControl asks for no password, so the slave gets control as it connects,
            // which the first Send relies on.
            var master = new RemotableTestDevice("RC00000001") { MasterControlMode = MasterControlAllowedMode.MonitoringControl };
            var slave = new RemotableTestDevice("RC00000001") { IsRemoteDeviceProxy = true };
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            try
            {
                // Both address arguments are the loopback host, the only address the host listens
                // on.
                var devices = ServerProxy.Instance.GetRemotableDevices2(Local, Local);
                Assert.NotNull(devices);
                // The result is keyed by UniqueId, so the master is looked up by its own id.
                var listed = devices[master.UniqueId];
                Assert.Equal(WDevice.Device.MRK980, listed.Model);
                Assert.Equal(5000, listed.Port);
                Assert.Equal(LocalIp, listed.DeviceIP);

                // Connecting hands the slave device to the proxy; its RemoteConnectionOpened
                // receives the Sender used below, and the master is flagged as remote-controlled.
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave).Result);
                Assert.True(master.RemoteControlled);
                Assert.Equal(SlaveControlMode.Control, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));

                // slave -> master: a command sent through the slave's Sender reaches the master device
                var cmd = new NETv2Msg(new NETv2Msg.Hdr(254, 7, 1, 0, 0), NETv2Msg.Cmd.CLOSE, null);
                slave.RemoteSender.Send(cmd);
                Assert.True(master.Got.Wait(5000));
                Assert.Equal(cmd.Data, master.Command);

                // master -> slave: data the master device receives is passed back through the callback
                var answer = new NETv2Msg(new NETv2Msg.Hdr(7, 254, 1, 0, 0x40), NETv2Msg.Cmd.CLOSE, null);
                // DeviceReceivedData takes data the master's device received; the server passes it
                // back over the link to the slave's RemoteDataRecevied.
                RemoteServer.Instance.DeviceReceivedData(master, answer);
                Assert.True(slave.Got.Wait(5000));
                Assert.Equal(answer.Data, slave.Data);

                // Disconnecting clears both sides: the master is no longer remote-controlled, and
                // the slave's RemoteConnectionClosed dropped its Sender.
                Assert.True(ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Result);
                Assert.False(master.RemoteControlled);
                Assert.Null(slave.RemoteSender);
            }
            finally
            {
                // Removes the master from the shared server so later tests start without it.
                RemoteServer.Instance.LocalDeviceDisconnected(master);
            }
        }

        [Fact]
        public void PasswordMode_GivesControlOnlyWithTheRightPassword()
        {
            // With MonitoringControlPswReq, a connect with a wrong password still succeeds but
            // grants only Monitoring.
            var master = new RemotableTestDevice("RC00000002") { MasterControlMode = MasterControlAllowedMode.MonitoringControlPswReq };
            var slave = new RemotableTestDevice("RC00000002") { IsRemoteDeviceProxy = true };
            RemoteServer.Instance.RemoteControlPassword = "secret";
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            try
            {
                Assert.True(ServerProxy.Instance.ConnectToServer(Local, Local));
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave, "wrong").Result);
                Assert.Equal(SlaveControlMode.Monitoring, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                var cmd = new NETv2Msg(new NETv2Msg.Hdr(254, 7, 1, 0, 0), NETv2Msg.Cmd.CLOSE, null);
                slave.RemoteSender.Send(cmd);
                // In Monitoring mode the command does not reach the master, so Got stays unset for
                // the whole second.
                Assert.False(master.Got.Wait(1000));

                // The right password upgrades the existing connection to Control without
                // reconnecting, and the same Sender now gets through.
                Assert.True(ServerProxy.Instance.ApplyControlPassword(Local, Local, master.UniqueId, "secret"));
                Assert.Equal(SlaveControlMode.Control, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                slave.RemoteSender.Send(cmd);
                Assert.True(master.Got.Wait(5000));
                Assert.Equal(cmd.Data, master.Command);

                ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Wait();
            }
            finally
            {
                RemoteServer.Instance.LocalDeviceDisconnected(master);
            }
        }

        /// <summary>
        /// The program's remote control settings require a password; an MTK952 on the device stand-in
        /// is given control as its remote settings page applies it. A slave manager without the
        /// password only monitors it; with the password it controls it, and its write reaches the
        /// stand-in, whose answer the master reads.
        /// </summary>
        [Fact]
        public void PasswordRequiredBySettings_ControlOnlyWithIt_AndTheWriteReachesTheStandIn()
        {
            // ApplyTo writes the password and its requirement into the shared server, and
            // GetControlMode gives the mode the master is set to below.
            var settings = new Wpf_SelvaVio.RemoteControlData { IsPasswordRequired = true, Password = "secret" };
            settings.ApplyTo(RemoteServer.Instance);
            using (var standIn = new DeviceStandIn.StandIn("MTK952_PLUS", 0, null))
            {
                // Discover finds the MTK952 that DeviceStandIn.StandIn runs and ConnectMtk952
                // connects it, giving a real MTK952 as master.
                var master = (MTK952)DeviceStandInTests.Discover(standIn);
                var slave = new MTK952 { IsRemoteDeviceProxy = true };
                DeviceStandInTests.ConnectMtk952(master);
                try
                {
                    master.MasterControlMode = settings.GetControlMode();
                    // An empty password, with the settings requiring one, yields Monitoring only.
                    Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave, "").Result);
                    Assert.Equal(SlaveControlMode.Monitoring, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));

                    Assert.True(ServerProxy.Instance.ApplyControlPassword(Local, Local, master.UniqueId, "secret"));
                    Assert.Equal(SlaveControlMode.Control, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));

                    // The write goes out from the slave proxy's transmitter; the test waits until
                    // the master's own transmitter shows the new name.
                    slave.GetTransmitter(FSProc.TX.TX1).SendCmd_WriteName("STAGE LEFT");
                    DeviceStandInTests.WaitFor(() => master.GetTransmitter(FSProc.TX.TX1).Name.Value == "STAGE LEFT");
                    ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Wait();
                }
                finally
                {
                    // The mode is cleared before disconnecting, and the password requirement is
                    // turned off because RemoteServer is shared with later tests.
                    master.MasterControlMode = MasterControlAllowedMode.None;
                    master.Disconnect();
                    RemoteServer.Instance.IsRemoteControlPasswordRequired = false;
                }
            }
        }

        [Fact]
        public void EmptyPassword_NeverGivesControl()
        {
            var master = new RemotableTestDevice("RC00000005") { MasterControlMode = MasterControlAllowedMode.MonitoringControlPswReq };
            var slave = new RemotableTestDevice("RC00000005") { IsRemoteDeviceProxy = true };
            // A default settings object is applied so the server's settings come from it rather
            // than from an earlier test.
            new Wpf_SelvaVio.RemoteControlData().ApplyTo(RemoteServer.Instance);
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            try
            {
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave, "").Result);
                // ApplyControlPassword refuses the empty string and the mode stays Monitoring.
                Assert.False(ServerProxy.Instance.ApplyControlPassword(Local, Local, master.UniqueId, ""));
                Assert.Equal(SlaveControlMode.Monitoring, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Wait();
            }
            finally
            {
                RemoteServer.Instance.LocalDeviceDisconnected(master);
                RemoteServer.Instance.IsRemoteControlPasswordRequired = false;
            }
        }

        [Fact]
        public void ControlGivenBeforeThePasswordWasRequired_NowAsksForIt()
        {
            var master = new RemotableTestDevice("RC00000006") { MasterControlMode = MasterControlAllowedMode.MonitoringControl };
            var slave = new RemotableTestDevice("RC00000006") { IsRemoteDeviceProxy = true };
            // The device is connected first and the requirement applied afterwards, so its
            // MonitoringControl mode predates the requirement; a new connection still gets only
            // Monitoring until the password is given.
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            new Wpf_SelvaVio.RemoteControlData { IsPasswordRequired = true, Password = "secret" }.ApplyTo(RemoteServer.Instance);
            try
            {
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave, "").Result);
                Assert.Equal(SlaveControlMode.Monitoring, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                Assert.True(ServerProxy.Instance.ApplyControlPassword(Local, Local, master.UniqueId, "secret"));
                Assert.Equal(SlaveControlMode.Control, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Wait();
            }
            finally
            {
                RemoteServer.Instance.LocalDeviceDisconnected(master);
                RemoteServer.Instance.IsRemoteControlPasswordRequired = false;
            }
        }

        /// <summary>
        /// Control not enabled in the options: the mode a unit's remote page gives is monitoring, and
        /// the right password gives no control.
        /// </summary>
        [Fact]
        public void ControlNotEnabledBySettings_TheRightPasswordOnlyMonitors()
        {
            // IsControlEnabled = false makes GetControlMode yield the mode the master is given
            // below.
            var settings = new Wpf_SelvaVio.RemoteControlData { IsControlEnabled = false, Password = "secret" };
            settings.ApplyTo(RemoteServer.Instance);
            var master = new RemotableTestDevice("RC00000007") { MasterControlMode = settings.GetControlMode() };
            var slave = new RemotableTestDevice("RC00000007") { IsRemoteDeviceProxy = true };
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            try
            {
                Assert.True(ServerProxy.Instance.ConnectToServer(Local, Local));
                // The right password is passed both at connect time and afterwards, yet
                // ApplyControlPassword is refused and the mode stays Monitoring.
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice(Local, Local, master.UniqueId, slave, "secret").Result);
                Assert.False(ServerProxy.Instance.ApplyControlPassword(Local, Local, master.UniqueId, "secret"));
                Assert.Equal(SlaveControlMode.Monitoring, ServerProxy.Instance.GetAllowedSlaveControlMode(Local, Local, master.UniqueId));
                ServerProxy.Instance.DisconnectFromRemoteDevice(Local, Local, master.UniqueId).Wait();
            }
            finally
            {
                RemoteServer.Instance.LocalDeviceDisconnected(master);
                RemoteServer.Instance.IsRemoteControlPasswordRequired = false;
            }
        }

        [Fact]
        public void SlaveIsKnownByTheAddressItCallsFrom_NotTheOneItGives()
        {
            var master = new RemotableTestDevice("RC00000009") { MasterControlMode = MasterControlAllowedMode.MonitoringControl };
            var slave = new RemotableTestDevice("RC00000009") { IsRemoteDeviceProxy = true };
            RemoteServer.Instance.LocalDeviceConnected(master, master.MasterControlMode);
            try
            {
                // The first argument claims another address, but the server keys the slave by the
                // address the call came from, which CallerAddress sets to the host's address;
                // disconnecting with the claimed address still finds the session.
                Assert.True(ServerProxy.Instance.ConnectToRemoteDevice("192.0.2.10", Local, master.UniqueId, slave).Result);
                Assert.Equal(new[] { Local }, RemoteServer.Instance.GetClientsMonitoringDevice(master.UniqueId).Keys);
                Assert.True(ServerProxy.Instance.DisconnectFromRemoteDevice("192.0.2.10", Local, master.UniqueId).Result);
                Assert.False(master.RemoteControlled);
            }
            finally
            {
                RemoteServer.Instance.LocalDeviceDisconnected(master);
            }
        }

        [Fact]
        public void DeviceWithoutAllowedMode_IsNotOffered()
        {
            // No MasterControlMode is set here; LocalDeviceConnected is given None explicitly.
            var master = new RemotableTestDevice("RC00000003");
            RemoteServer.Instance.LocalDeviceConnected(master, MasterControlAllowedMode.None);

            var devices = ServerProxy.Instance.GetRemotableDevices2(Local, Local);
            Assert.NotNull(devices);
            // Registered with None, the device is known to the server but is left out of the list.
            Assert.DoesNotContain(master.UniqueId, devices.Keys.ToList());
        }
    }
}
