using System;
using System.Net;
using Norberio.Transport;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Common.Exceptions;
using Norberio.Tibbo;
using Norberio.RemoteControl;
using static Norberio.Physical.CommMgr;
using System.Threading;

namespace SeldeVo.MPA221
{
    /// <summary>
    /// Class representing the MPA221 device.
    /// </summary>
    public class MPA221 : WDevice, IDeviceConnection, INetIfSupported, IRemotableDevice
    {
        /// <summary>
        /// Device connection Manager.
        /// </summary>
        private DeviceConnectionMgr _devConnMgr;

        #region Events

        /// <summary>
        /// Event occurring when connection is opened.
        /// </summary>
        public event EventHandler ConnectionOpened;

        /// <summary>
        /// Event occurring when connection is closed.
        /// </summary>
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Event occurring when a communication timeout occurs.
        /// </summary>
        public event Msg.EventHandler Timeout
        {
            add
            {
                // The timeout event is forwarded straight to the connection manager, so handlers
                // subscribe there and are not stored in this class.
                _devConnMgr.CommunicationTimeout += value;
            }
            remove
            {
                _devConnMgr.CommunicationTimeout -= value;
            }
        }

        #endregion Events

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the MPA221 class.
        /// </summary>
        public MPA221()
        {
            // Connection manager for this device. The second argument is passed as 30. It is
            // created before the processor so that the Timeout event accessors and the transport
            // properties always have a target.
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // The processor is created before InitMainProcessor, which relies on _mainProc already
            // being set.
            _mainProc = new FSProc(this);
            _mainProc.BrowseCompleted += OnMainProcBrowseCompleted;

            base.InitMainProcessor();

            _family = Family.Diversity;
        }

        #endregion Constructors

        #region DeviceConnectionMgr related events management

        /// <summary>
        /// Handles the ConnectionOpened event of the _devConnMgr object.
        /// </summary>
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // A new Sender is built on every open, because the transport may change between
            // connections. Commands cannot be sent before this point.
            _mainProc.Sender = new Sender(_devConnMgr.Transport);

            if (ConnectionOpened != null)
            {
                ConnectionOpened(sender, e);
            }
        }

        /// <summary>
        /// Handles the ConnectionClosed event of the _devConnMgr object.
        /// </summary>
        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Clearing the sender on close stops commands from being sent over a closed link. This
            // handler is reused for remote closes as well.
            _mainProc.Sender = null;

            if (ConnectionClosed != null)
            {
                ConnectionClosed(sender, e);
            }
        }

        /// <summary>
        /// Handles the RxMsg event of the _devConnMgr object.
        /// </summary>
        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        /// <summary>
        /// Handles the BrowseCompleted event of the MainProc object.
        /// </summary>
        void OnMainProcBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        #endregion DeviceConnectionMgr related events management

        #region IDeviceConnection Members

        /// <summary>
        /// Gets a value indicating whether connection port is open.
        /// </summary>
        /// <value>true if port is opened, otherwise false.</value>
        public override bool IsPortOpened
        {
            get
            {
                // A remote proxy has no local port, so "open" means the SlaveManager link is up.
                if (this.IsRemoteDeviceProxy)
                {
                    return this.IsConnectedThroughSlaveManager;
                }
                else
                {
                    return _devConnMgr.IsPortOpened;
                }
            }
        }

        /// <summary>
        /// Opens the connection with specified connection data.
        /// </summary>
        /// <param name="connData">Object containing port connection data.</param>
        /// <returns>true if connection succeeded, otherwise false.</returns>
        public bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }

        /// <summary>
        /// Close and then reopens the connection in case the port is already open.
        /// </summary>
        /// <returns>true if connection succeeded, otherwise false.</returns>
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// Disconnects from the device and closes communication.
        /// </summary>
        public void Disconnect()
        {
            // An opened device closes through CloseCommunication. Otherwise only the transport is
            // torn down.
            if (this.IsOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect();
            }
        }

        /// <summary>
        /// Flushes the connection buffers.
        /// </summary>
        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        /// <summary>
        /// Opens the communication log.
        /// </summary>
        /// <param name="path">The path of file .</param>
        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }

        /// <summary>
        /// Closes the communication log.
        /// </summary>
        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        /// <summary>
        /// Gets or sets the connection data.
        /// </summary>
        /// <value>A ConnectionData object containing port connection data.</value>
        public ConnectionData ConnectionData
        {
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }

        /// <summary>
        /// Gets a reference to DeviceConnectionMgr object owned by device.
        /// </summary>
        /// <value>A reference to DeviceConnectionMgr object owned by device.</value>
        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        /// <summary>
        /// Gets or sets the actual device communication timeout value.
        /// </summary>
        /// <value>A number indicating communication timeout, in milliseconds.</value>
        public int CommunicationTimeout
        {
            // This reads the transport directly, so it throws if no transport exists yet.
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of retries to sent the command if the response is not received.
        /// </summary>
        /// <value>
        /// A number indicating max number of attempts to sent the command.
        /// </value>
        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        /// <summary>
        /// Gets a reference to transport object associated to device.
        /// </summary>
        /// <value>A reference to transport object associated to device.</value>
        public ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }

        #endregion IDeviceConnection Members

        /// <summary>
        /// Gets a reference to the specified transmitter.
        /// </summary>
        /// <param name="index">TX identifier</param>
        /// <returns>
        /// A reference to the transmit setup corresponding to given index.
        /// </returns>
        public RfTx GetTransmitter(FSProc.TX index)
        {
            // Only TX1 and TX2 exist. Any higher value returns null instead of indexing past the
            // array.
            if (index > FSProc.TX.TX2)
                return null;

            return ((FSProc)_mainProc).Transmitters[(int)index];
        }

        #region INetIfSupported Members

        /// <summary>
        /// Gets a brand new TibboMgr object to manage network settings.
        /// </summary>
        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // A new manager is returned on every read, so settings made on one instance are
                // not shared with the next read.
                return new TibboMgr()
                {
                    EditableParmeters = EditableParmeters.SubnetMask | EditableParmeters.Dhcp | EditableParmeters.Gateway
                };
            }
        }

        #endregion INetIfSupported Members

        #region IRemotableDevice Members

        private MasterControlAllowedMode _masterControlMode;

        /// <summary>
        /// Gets a value indicating if a remote master is allowed to control this device.
        /// </summary>
        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                // Registration with RemoteServer happens only on an actual change, so setting the
                // same mode twice does not register the device twice.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;

                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
                        // Any mode other than MASTER_NOT_ALLOWED registers the device as
                        // connected, with the chosen mode.
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
                    }

                    OnPropertyChanged("MasterControlMode");
                }
            }
        }

        private SlaveControlMode _slaveControlMode;

        /// <summary>
        /// Gets a value indicating if SlaveManager is allowed to control this device.
        /// </summary>
        public SlaveControlMode SlaveControlMode
        {
            get { return _slaveControlMode; }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;

                    // ControlledBySlaveManager is derived from the mode and is never set
                    // independently.
                    this.ControlledBySlaveManager = (_slaveControlMode != SlaveControlMode.None);
                    
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if device is being remotely controlled.
        /// </summary>
        /// <value>A boolean indicating the remote control state.</value>
        public bool RemoteControlled { get; set; }

        /// <summary>
        /// Gets a value indicating if device is being remotely controlled by local SlaveManager.
        /// </summary>
        /// <value>A boolean indicating the remote control state.</value>
        public bool ControlledBySlaveManager { get; private set; }

        /// <summary>
        /// Handler called by RemoteServer when a data packet arrives.
        /// </summary>
        /// <param name="data">Specifies the data received by server.</param>
        public void RemoteDataRecevied(byte[] data)
        {
            // Remote data is always treated as NETv2. The null check cannot fail after a
            // constructor call.
            NETv2Msg msg = new NETv2Msg(data, data.Length);
            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        /// <summary>
        /// Handler called by RemoteServer when remote connection is opened.
        /// </summary>
        /// <param name="sender">Reference to Sender object of RemoteServer.</param>
        public void RemoteConnectionOpened(Sender sender)
        {
            // The remote sender is forced to NETv2 before it is installed, to match the messages
            // built in RemoteDataRecevied.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
            _mainProc.Sender = sender;

            // The flag is set before ConnectionOpened is raised, so handlers see IsPortOpened as
            // true.
            IsConnectedThroughSlaveManager = true;
            if (ConnectionOpened != null)
            {
                ConnectionOpened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handler called by RemoteMgr when remote connection is closed.
        /// </summary>
        public void RemoteConnectionClosed()
        {
            // The flag is cleared first, so the shared close handler and its subscribers see the
            // port as closed.
            IsConnectedThroughSlaveManager = false;

            OnConnectionClosed(this, EventArgs.Empty);
        }

        #endregion IRemotableDevice Members

        /// <summary>
        /// Sends a packet (command) to device.
        /// </summary>
        /// <param name="data">Packet content.</param>
        /// <param name="priority">Packet prority (how it will be placed within packets queue)</param>
        public void SendCommand(byte[] data, TxPriorityLevel priority)
        {
            // Commands are dropped silently when the local port is closed. This includes
            // remote-proxy mode, where only the local port is checked.
            if (!_devConnMgr.IsPortOpened)
                return;

            // The raw data is wrapped in a NETv2 packet before it is queued at the requested
            // priority.
            _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv2), priority);
        }

        /// <summary>
        /// Gets/sets the Ip address of Master that is managing the device.
        /// </summary>
        /// <value>The Ip address of Master managing the device.</value>
        public IPAddress MasterManagerIp { get; set; }

        /// <summary>
        /// Password for input volume control toward UHF Slave.
        /// Work-around usable only by Master Manager.
        /// </summary>
        /// <value>The password of the control volume.</value>
        public string SlaveInputPassword
        {
            get { return _slaveInputPassword; }
            set { _slaveInputPassword = value; }
        }
        private string _slaveInputPassword = "";

    }
}
