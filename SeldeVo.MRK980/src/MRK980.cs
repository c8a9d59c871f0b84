/*
 * Models an MRK980 device as a DeviceConnectionMgr for the local link plus a main Proc processor.
 * Connection events give the processor a Sender when a connection opens and clear it on close.
 * Received messages, whether local or relayed from a remote manager, go to the processor's
 * HandleRxMsg. When the device is driven through a slave manager, the remote channel supplies the
 * Sender and IsPortOpened reflects that link instead of the local port. The class also builds
 * status-logger channels from the processor's receivers and publishes nine parameters per receiver
 * to an Ember+ provider, whose detach is requested whenever a connection closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using EmberPlusProviderClassLib.EmberHelpers;
using Norberio.EmberPlusServer;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;

namespace SeldeVo.MRK980
{
    public class MRK980 : WDevice, IDeviceConnection, INetIfSupported, IRemotableDevice, IStatusLoggerDevice, IBridgeService, IServiceDevice, IZoningDevice, IEmberPlusDevice
    {
        private DeviceConnectionMgr _devConnMgr;
        /// <summary>
        /// Changing this value registers the device with, or unregisters it from, the RemoteServer
        /// singleton, as shown in MasterControlMode.
        /// </summary>
        private MasterControlAllowedMode _masterControlMode;
        private SlaveControlMode _slaveControlMode;
        private bool _isRemoteDiscoveryEnabled;
        private bool _isZoningActice;

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;

        public List<ServiceTest> AvailableTests { get; private set; } = new List<ServiceTest>
        {
            new ServiceTest(0, "Transmitter calibration", "", isSupported: true, "")
        };

        public MRK980()
        {
            // Subscribing here routes every connection-level event and received message through
            // this device to the main processor.
            _devConnMgr = new DeviceConnectionMgr(this);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // The processor is created after the connection handlers are attached. It is
            // initialised and then added to ListChMemProc so that it is tracked with the base
            // device's processors.
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            InitMainProcessor();
            ListChMemProc.Add(_mainProc);

            _family = Family.PlusTx;
            // Parsed from the version string and exposed through IBridgeService.
            MinimumFwVersion = Version.CreateFromString("v2.2-rc7");
        }

        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // The processor sends through this Sender, so commands can only reach the device after
            // the local connection opens.
            _mainProc.Sender = new Sender(_devConnMgr.Transport);
            ConnectionOpened?.Invoke(sender, e);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Clearing the Sender stops the processor from sending over a closed link. Listeners
            // are then told the connection closed, and the Ember+ side is asked to detach this
            // device.
            _mainProc.Sender = null;
            ConnectionClosed?.Invoke(sender, e);
            EmberPlusDetachRequired?.Invoke(this, EventArgs.Empty);
        }

        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            // Hands every frame from the local connection to the processor.
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        #region IDeviceConnection
        /// <summary>
        /// The event has no storage of its own. Handlers are attached directly to the connection
        /// manager's CommunicationTimeout.
        /// </summary>
        public event global::Norberio.Protocol.Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        /// <summary>
        /// A remote proxy has no local port of its own, so it reports the slave-manager link state
        /// instead.
        /// </summary>
        public override bool IsPortOpened => IsRemoteDeviceProxy ? IsConnectedThroughSlaveManager : _devConnMgr.IsPortOpened;
        public bool Connect(ConnectionData connData) => _devConnMgr.Connect(connData);
        public bool Reconnect() => _devConnMgr.Reconnect();
        public void Disconnect()
        {
            // With communication open, shutdown goes through CloseCommunication. Otherwise only
            // the connection manager is disconnected.
            if (IsOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect();
            }
        }
        public void FlushConnection() => _devConnMgr.FlushConnection();
        public void OpenCommunicationLog(string path) => _devConnMgr.OpenCommunicationLog(path);
        public void CloseCommunicationLog() => _devConnMgr.CloseCommunicationLog();
        public ConnectionData ConnectionData { get => _devConnMgr.ConnectionData; set => _devConnMgr.ConnectionData = value; }
        public DeviceConnectionMgr DevConnMgr => _devConnMgr;
        public int CommunicationTimeout
        {
            // Maps straight to the transport's response timeout, so Transport must exist when this
            // is read or set.
            get => _devConnMgr.Transport.RespTimeout;
            set => _devConnMgr.Transport.RespTimeout = value;
        }
        public int MaxTries { get => _devConnMgr.Transport.MaxTries; set => _devConnMgr.Transport.MaxTries = value; }
        public ITransport Transport => _devConnMgr.Transport;
        #endregion

        #region INetIfSupported
        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // A new manager is built on each read, so settings made on one returned instance
                // do not carry over to the next. Only subnet mask, DHCP and gateway are editable,
                // and changes need no reboot.
                var tibboMgr = new Norberio.Tibbo.TibboMgr();
                tibboMgr.EditableParmeters = Norberio.Tibbo.EditableParmeters.SubnetMask | Norberio.Tibbo.EditableParmeters.Dhcp | Norberio.Tibbo.EditableParmeters.Gateway;
                tibboMgr.IsRebootRequired = false;
                return tibboMgr;
            }
        }
        #endregion

        #region IRemotableDevice
        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                // Acts only on a real change. None unregisters the device from RemoteServer as a
                // deliberate disconnect (connectionLost false); any other mode registers it with
                // that mode.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;
                    if (_masterControlMode == MasterControlAllowedMode.None)
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, connectionLost: false);
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
                    }
                    OnPropertyChanged("MasterControlMode");
                }
            }
        }

        public SlaveControlMode SlaveControlMode
        {
            get { return _slaveControlMode; }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;
                    // Any mode other than None marks the device as driven by a slave
                    // manager.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
                    // The change notification is raised only after ControlledBySlaveManager has
                    // been updated.
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }
        public bool ControlledBySlaveManager { get; private set; }

        public void RemoteDataRecevied(byte[] data)
        {
            // The relayed bytes are wrapped as a NETv21 message using the whole array, then
            // handled exactly like a locally received frame.
            var msg = new NETv21Msg(data, data.Length);
            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // Remote traffic always uses the NETv21 application protocol, whatever the local
            // connection uses.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
            // The remote Sender replaces any local one, so processor commands go back through the
            // slave manager.
            _mainProc.Sender = sender;
            // Setting this flag makes IsPortOpened report true for a remote proxy.
            IsConnectedThroughSlaveManager = true;
            ConnectionOpened?.Invoke(this, EventArgs.Empty);
        }

        public void RemoteConnectionClosed()
        {
            // Clears the flag first, then reuses the local close path, which drops the Sender,
            // raises ConnectionClosed and requests an Ember+ detach.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, EventArgs.Empty);
        }

        public void SendCommand(byte[] data, TxPriorityLevel priority)
        {
            // When the local port is closed the command is dropped without error. Otherwise the
            // raw bytes are wrapped in a NETv2 packet tagged NETv21.
            if (_devConnMgr.IsPortOpened)
            {
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv21), priority);
            }
        }

        public IPAddress MasterManagerIp { get; set; }

        private string _slaveInputPassword = "";
        public string SlaveInputPassword { get { return _slaveInputPassword; } set { _slaveInputPassword = value; } }
        #endregion

        #region IStatusLoggerDevice

        public StatusLoggerChannels StatusLoggerChannels
        {
            get
            {
                var channels = new StatusLoggerChannels();
                // A fresh collection is built on each read. Cast throws during enumeration if a
                // receiver does not implement IStatusLoggerChannel.
                foreach (var channel in ((Proc)MainProcessor).Receivers.Cast<IStatusLoggerChannel>().ToList())
                {
                    channels.Add(channel);
                }
                return channels;
            }
        }

        #endregion IStatusLoggerDevice

        #region IBridgeService

        public WDevice RemoteDevice { get; set; }

        public bool IsRemoteDiscoveryEnabled
        { 
            get
            {
                return _isRemoteDiscoveryEnabled;
            }
            set
            {
                // When bridge mode is unsupported, any requested value is stored as false.
                // Enabling IsBridgeModeSupported later does not restore an earlier true request.
                if (IsBridgeModeSupported)
                {
                    _isRemoteDiscoveryEnabled = value;
                }
                else
                {
                    _isRemoteDiscoveryEnabled = false;
                }
            }
        }

        public BridgeEnableMode BridgeEnableMode { get; internal set; }
        public bool IsBridgeModeSupported { get; internal set; }

        public Version MinimumFwVersion { get; internal set; }

        public bool RemoteDeviceDisconnectRequired { get; set; }

        public bool RemoteDeviceConnected { get; set; }
        #endregion IBridgeService

        #region IBaseService

        public void SendCmd_WriteBridgeEnable(BridgeEnableMode mode)
        {
            ((Proc)_mainProc).SendCmd_WriteBridgeEnable(mode);
        }

        #endregion IBaseService

        #region IServiceDevice
        public bool IsServiceSupportedByTargetDevice { get; internal set; }
        #endregion IServiceDevice

        #region Not TX/RX specific
        internal void SendRawMessage(Msg msg, TxPriorityLevel priority)
        {
            _devConnMgr.CommMgr.SendMsg(msg, priority);
        }
        #endregion Not TX/RX specific

        #region IZoningDevice
        /// <summary>
        /// PropertyChanged is raised only when the value actually changes.
        /// </summary>
        public bool IsZoningActive { get => _isZoningActice; internal set { if (_isZoningActice != value) { _isZoningActice = value;
                    OnPropertyChanged("IsZoningActive");
                } } }
        #endregion IZoningDevice

        #region IEmberPlusDevice
        public event EventHandler EmberPlusDetachRequired;

        /// <summary>
        /// Every device shares the same EmberPlusServer singleton as its provider.
        /// </summary>
        public IEmberPlusDeviceProvider EmberPlusDeviceProvider => Norberio.EmberPlusServer.EmberPlusServer.Instance;

        public bool AttchRequired { get; set; }

        public void AttachToProvider()
        {
            // An already attached device returns without touching AttchRequired. Otherwise
            // AttchRequired becomes true even when AttachDevice throws, because the exception is
            // swallowed.
            if (EmberPlusDeviceProvider.IsDeviceAttached(this)) return;
            try
            {
                EmberPlusDeviceProvider.AttachDevice(this);
            }
            catch (Exception) { }
            finally { AttchRequired = true; }
        }

        public void DetachFromProvider()
        {
            // AttchRequired ends up false on every path, whether or not detaching succeeded.
            if (EmberPlusDeviceProvider.IsDeviceAttached(this))
            {
                try
                {
                    EmberPlusDeviceProvider.DetachDevice(this);
                }
                catch (Exception) { }
                finally { AttchRequired = false; }
            }
            else
                AttchRequired = false;
        }

        public DeviceSubscriptionData ExecuteAttachToProvider(global::EmberPlusProviderClassLib.EmberPlusProvider provider, int id, Func<string, int, string, int, string> funcCreateIdentifier)
        {
            try
            {
                var deviceData = new DeviceSubscriptionData();

                var mrk980Proc = MainProcessor as Proc;

                id = _devConnMgr.ConnectionData.Eth.RemoteIP.GetAddressBytes()[3];

                var devNode = new global::EmberPlusProviderClassLib.Model.Node(id, provider.ProviderRoot, funcCreateIdentifier(nameof(MRK980), id, "root", -1))
                {
                    Description = String.Format("{0} - {1} ({2})", nameof(MRK980), Serial.Value, ConnectionData.Eth.RemoteIP)
                };

                deviceData.Root = devNode;
                // Keyed by receiver index. Each inner map goes from parameter name to element,
                // which is how UpdateParameter finds the element by channel and name.
                deviceData.Children = new Dictionary<int, Dictionary<string, global::EmberPlusProviderClassLib.Model.Element>>();


                int rxIndex = 0;
                foreach (var rx in mrk980Proc.Receivers)
                {
                    var subscriptions = new Dictionary<string, global::EmberPlusProviderClassLib.Model.Element>();

                    deviceData.Children.Add(rxIndex, subscriptions);

                    // Receiver nodes use zero-based ids but one-based labels, so rxIndex 0 becomes
                    // "RX1".
                    var rxNode = new global::EmberPlusProviderClassLib.Model.Node(rxIndex, devNode, funcCreateIdentifier(nameof(MRK980), id, $"RX{rxIndex + 1}", rxIndex))
                    {
                        Description = String.Format("Receiver #{0}", rxIndex + 1)
                    };

                    // Parameters are numbered in a fixed order: name 0, freq_hz 1, battery 2,
                    // rssi_a 3, rssi_b 4, lq_a 5, lq_b 6, squelch_on 7, audio_routing 8.
                    int paramIndex = 0;

                    subscriptions.Add("name", rxNode.AddStringParameter(paramIndex++, funcCreateIdentifier(nameof(MRK980), id, "name", rxIndex), provider, false, rx.Name.Value, "Receiver name"));
                    // The tuned-frequency range spans the first range's Min to the last range's
                    // Max. An empty Ranges list throws here, and the catch below turns that into a
                    // null result.
                    subscriptions.Add("freq_hz", rxNode.AddIntegerParameter(paramIndex++, funcCreateIdentifier(nameof(MRK980), id, "freq_hz", rxIndex), provider, false, rx.TunedFreq.FreqHz, minVal: mrk980Proc.Config.Ranges[0].Min, maxVal: mrk980Proc.Config.Ranges[mrk980Proc.Config.Ranges.Count - 1].Max, description: "Receiver tuned frequency [Hz]"));

                    subscriptions.Add("battery", rxNode.AddIntegerParameter(paramIndex++, funcCreateIdentifier(nameof(MRK980), id, "battery", rxIndex), provider, false, rx.Status.NoScan.TrasmitterBatteryPercentage, 0, 100, "TX battery level %"));



                    // Only the RSSI and link-quality values get a stream identifier. For these
                    // four, paramIndex is incremented after use because the id needs the current
                    // value.
                    var nodeParam = rxNode.AddIntegerParameter(paramIndex, funcCreateIdentifier(nameof(MRK980), id, "rssi_a", rxIndex), provider, false, rx.Status.Common.Rssi[0], -10, 80, "Receiver diversity A RSSI  [dBuV]");
                    // With nine parameters per receiver, the id rxIndex*9+paramIndex is unique
                    // across receivers. For example, rssi_a on the second receiver is 1*9+3 = 12.
                    nodeParam.StreamIdentifier = rxIndex * 9 + paramIndex;
                    subscriptions.Add("rssi_a", nodeParam);
                    paramIndex++;

                    nodeParam = rxNode.AddIntegerParameter(paramIndex, funcCreateIdentifier(nameof(MRK980), id, "rssi_b", rxIndex), provider, false, rx.Status.Common.Rssi[1], -10, 80, "Receiver diversity B RSSI  [dBuV]");
                    nodeParam.StreamIdentifier = rxIndex * 9 + paramIndex;
                    subscriptions.Add("rssi_b", nodeParam);
                    paramIndex++;

                    nodeParam = rxNode.AddIntegerParameter(paramIndex, funcCreateIdentifier(nameof(MRK980), id, "lq_a", rxIndex), provider, false, rx.Status.Common.ChQuality[0], 0, 100, "Receiver diversity A link quality [dB]");
                    nodeParam.StreamIdentifier = rxIndex * 9 + paramIndex;
                    subscriptions.Add("lq_a", nodeParam);
                    paramIndex++;

                    nodeParam = rxNode.AddIntegerParameter(paramIndex, funcCreateIdentifier(nameof(MRK980), id, "lq_b", rxIndex), provider, false, rx.Status.Common.ChQuality[1], 0, 100, "Receiver diversity B link quality [dB]");
                    nodeParam.StreamIdentifier = rxIndex * 9 + paramIndex;
                    subscriptions.Add("lq_b", nodeParam);
                    paramIndex++;

                    // The boolean main-output state is published as 0 or 1.
                    subscriptions.Add("squelch_on", rxNode.AddIntegerParameter(paramIndex++, funcCreateIdentifier(nameof(MRK980), id, "squelch_on", rxIndex), provider, false, rx.Status.NoScan.MainOutActive ? 1 : 0, 0, 1, "Receiver squelch state"));

                    // The range upper bound is the last enum value (Squelch), so every defined
                    // sub-carrier index plus -1 fits.
                    subscriptions.Add("audio_routing", rxNode.AddIntegerParameter(paramIndex++, funcCreateIdentifier(nameof(MRK980), id, "audio_routing", rxIndex), provider, false, (int)rx.Status.NoScan.SubCarrierIndex, -1, (int)SubCarrierIndex.Squelch, "Receiver audio routing"));

                    rxIndex++;
                }

                return deviceData;
            }
            catch (Exception)
            {

            }

            // Reached only when building the tree throws. The exception is swallowed, so callers
            // must handle a null result.
            return null;
        }

        public void UpdateParameter<T>(int channel, string name, T value)
        {
            var devProxy = this as IEmberPlusDevice;

            // Comparing with true also covers a null provider, so updates for a detached device
            // are skipped.
            if (devProxy?.EmberPlusDeviceProvider?.IsDeviceAttached(devProxy) == true)
                devProxy.EmberPlusDeviceProvider.UpdateParameter(devProxy, channel, name, value);
        }

        public void UpdateOnDevice<T>(int channel, string name, T value)
        {
        }
        #endregion IEmberPlusDevice
    }
}
