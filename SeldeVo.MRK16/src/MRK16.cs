/*
 * Represents the whole device to the application: it owns a DeviceConnectionMgr for the local link
 * and a Proc that handles protocol messages. Opening a connection, locally or through the remote
 * manager, gives the Proc a Sender to transmit with, and closing clears it. Received messages,
 * whether from the local link or from RemoteDataRecevied, go to Proc.HandleRxMsg. The master
 * control mode registers the device with RemoteServer and is copied to child devices, and
 * StoreOnShow writes the device and antenna settings into XML.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using Brarolio.Core.DataList;
using Norberio.Common;
using SeldeVo.Extensions;
using Norberio.Physical;
using static Norberio.Physical.CommMgr;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Tibbo;
using Norberio.Transport;
using CD = Norberio.Physical.ConnectionData;

namespace SeldeVo.MRK16
{
    public class MRK16 : WDevice, IDeviceConnection, INetIfSupported, INetMaster, ICompositeParentDevice, IStoreSettingsOnShowDevice, IRemotableDevice
    {
        public const int SLOT_NUM = 4;

        #region IDeviceConnection Interface fileds & Methods

        /// <summary>
        /// Owns the local link; most connection members below only forward to it.
        /// </summary>
        private DeviceConnectionMgr _devConnMgr;

        /// <summary>
        /// Event raised when the port is successfully open
        /// </summary>
        public event EventHandler ConnectionOpened;

        /// <summary>
        /// Event raised when the port is successfully closed
        /// </summary>
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Starts as an empty list; the MasterControlMode setter walks it to pass the mode on.
        /// </summary>
        public List<ICompositeChildDevice> Children { get; private set; } = new List<ICompositeChildDevice>();

        public MRK16() : base()
        {
            // The manager's events are wired before the Proc exists, and the Proc's
            // BrowseCompleted is forwarded through OnProcessorBrowseCompleted to
            // OnBrowseCompleted.
            _devConnMgr = new DeviceConnectionMgr(this);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;
            _mainProc = new Proc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            InitMainProcessor();
            _family = Family.BRIO;
        }

        /// <summary>
        /// Device connection open event handeler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionOpened (object sender, EventArgs e)
        {
            // A fresh Sender is built over the manager's transport on every open, so commands the
            // Proc sends after this go out over the newly opened link.
            _mainProc.Sender = new Sender (_devConnMgr.Transport);
            // Invokes external handlers for the event, if any.
            if (ConnectionOpened != null)
                ConnectionOpened (sender, e);
        }

        /// <summary>
        /// Device connection close event handeler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConnectionClosed (object sender, EventArgs e)
        {
            // Clearing the Sender detaches the Proc from the closed link; RemoteConnectionClosed
            // also comes through here.
            _mainProc.Sender = null;
            // Invokes external handlers for the event, if any.
            if (ConnectionClosed != null)
                ConnectionClosed (sender, e);
        }

        /// <summary>
        /// Event handler for incoming message event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnRxMsg (object sender, Msg.MsgEventArgs e)
        {
            // Each message from the local link goes to the Proc unchanged.
            _mainProc.HandleRxMsg (e.Message);
        }
        
        /// <summary>
        /// Event handler for browse completed event in proc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        { 
            OnBrowseCompleted(); 
        }

        /// <summary>
        /// Forwards Timeout event on each communication
        /// </summary>
        public event Msg.EventHandler Timeout
        {
            // Handlers attach straight to the manager's CommunicationTimeout, so no event field is
            // kept here.
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        /// <summary>
        /// Returns true if the transport layer is open.
        /// </summary>
        public override bool IsPortOpened
        {
            get
            {
                // For a remote proxy the answer is the flag that RemoteConnectionOpened and
                // RemoteConnectionClosed set, not the local manager's port state.
                return IsRemoteDeviceProxy ?
                    IsConnectedThroughSlaveManager :
                    _devConnMgr.IsPortOpened;
            }
        }

        public int FirstPortNumber
        {
            get
            {
                // Returns one above the configured Ethernet port, e.g. 5000 gives 5001; any other
                // logical port, or no connection data, gives 2102.
                return ConnectionData != null &&
                       ConnectionData.LogicalPort == CD.LogicPort.Ethernet
                    ? ConnectionData.Eth.IpPort + 1
                    : 2102;  // Default port number
            }
        }

        private MasterControlAllowedMode _masterControlMode = MasterControlAllowedMode.None;
        public MasterControlAllowedMode MasterControlMode
        {
            get
            {
                return _masterControlMode;
            }
            set
            {
                // Only a real change acts. A non-None mode registers the device with RemoteServer
                // under that mode, and None unregisters it. After the change notification, the
                // same mode is pushed to each child that is an IRemotableDevice, so children
                // follow the parent.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;
                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
                    }
                    
                    OnPropertyChanged("MasterControlMode");

                    if (Children != null)
                    {
                        foreach (var child in Children)
                        {
                            if (child is IRemotableDevice rdev)
                            {
                                rdev.MasterControlMode = MasterControlMode;
                            }
                        }
                    }
                }
            }
        }

        private SlaveControlMode _slaveControlMode = SlaveControlMode.Control;
        public SlaveControlMode SlaveControlMode
        {
            get
            {
                return _slaveControlMode;
            }

            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;
                    // Every mode except None, including Control, lets the remote manager
                    // control this device.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }

        /// <summary>
        /// Starts true, matching the default Control slave mode, which is not None.
        /// </summary>
        public bool ControlledBySlaveManager { get; private set; } = true;

        /// <summary>
        /// Raw bytes from the remote manager are parsed as one NETv21 message and take the same
        /// path into the Proc as locally received ones.
        /// </summary>
        public void RemoteDataRecevied(byte[] data)
        {
            NETv21Msg msg = new NETv21Msg(data, data.Length);
            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // Remote traffic uses the NETv2 application protocol, and this sender replaces any
            // local one, so the Proc transmits through it.
            sender.AppProtocol = CD.ApplicationProtocol.NETv2;
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;

            // Raised directly with this device as sender, whereas the local path passes on the
            // manager's sender.
            ConnectionOpened?.Invoke(this, EventArgs.Empty);
        }

        public void RemoteConnectionClosed()
        {
            IsConnectedThroughSlaveManager = false;
            // Reuses the local close path, so the Proc's Sender is cleared and ConnectionClosed is
            // raised.
            OnConnectionClosed(this, EventArgs.Empty);
        }

        public void SendCommand(byte[] data, TxPriorityLevel priority)
        {
            // Data is wrapped into a NETv2 packet and queued at the given priority; with the local
            // port closed the call does nothing and reports nothing.
            if (_devConnMgr.IsPortOpened)
            {
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv2), priority);
            }
        }

        public IPAddress MasterManagerIp { get; set; }

        private string _slaveInputPassword = "";
        public string SlaveInputPassword
        {
            get
            {
                return _slaveInputPassword;
            }
            set
            {
                _slaveInputPassword = value;
            }
        }

        #endregion ---------------------- End IDeviceConnection Interface fileds & Methods ----------------

        #region IDevice Interface Methods

        /// <summary>
        /// Open a connection to the device
        /// Raises event "ConnectionOpened" event if succeeds
        /// </summary>
        /// <param name="connData">logical structure containing connection parameters</param>
        /// <returns>true if connection open was possible</returns>
        public bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }

        /// <summary>
        /// Reconnect the device using the previously used ConnectionData
        /// </summary>
        /// <returns>
        /// true if connection open was possible
        /// </returns>
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// Close the connection to the device.
        /// Generates ConnectionClosed event when finished succesfully.
        /// </summary>
        public void Disconnect()
        {
            // When the device is open, only CloseCommunication runs and the method returns; the
            // manager's Disconnect is reached only when the device is not open.
            if (IsOpened)
            {
                // Close device before closing the port
                CloseCommunication();
                return;
            }
            _devConnMgr.Disconnect();
        }

        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }
        
        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        public ConnectionData ConnectionData
        {
            get
            {
                return _devConnMgr.ConnectionData;
            }
            set
            {
                _devConnMgr.ConnectionData = value;
            }
        }

        public DeviceConnectionMgr DevConnMgr
        {
            get
            {
                return _devConnMgr;
            }
        }

        public int CommunicationTimeout
        {
            // Timeout and MaxTries are read and written straight on the manager's transport; no
            // copy is kept here.
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        public ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }

        #endregion ---------------------- End IDevice Interface Methods ----------------
        
        #region ------------------ INetIfSupported Interface Methods ------------------

        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // A new TibboMgr is built on each read, allowing edits of subnet mask, DHCP and
                // gateway and reporting that no reboot is needed.
                return new TibboMgr()
                {
                    EditableParmeters = EditableParmeters.SubnetMask | EditableParmeters.Dhcp | EditableParmeters.Gateway,
                    IsRebootRequired = false
                };
            }
        }

        #endregion ---------------------- End INetIfSupported Interface Methods ----------------

        #region ------------------------ INetMaster Interface Methods ------------------------

        public List<WDevice> ConnectedDeviceList
        {
            // Relies on the main processor being the Proc created in the constructor.
            get { return (_mainProc as Proc).NetDeviceList; }
        }

        internal void SendRawMessage(Msg msg, TxPriorityLevel priority)
        {
            _devConnMgr.CommMgr.SendMsg(msg, priority);
        }

        #endregion ---------------------- End INetMaster Interface Methods ----------------

        #region IStoreSettingsOnShowDevice Interface Methods

        public string CompositeParentDeviceID { get; set; }

        /// <summary>
        /// Element names written by StoreOnShow; the BOSTER constant holds the text Booster.
        /// </summary>
        internal class XmlTags
        {
            internal const string NAME = "Name";
            internal const string ANTENNAS = "Antennas";
            internal const string ANTENNA = "Antenna";
            internal const string ON = "On";
            internal const string RF = "Rf";
            internal const string BOSTER = "Booster";
        }

        public void StoreOnShow(XElement root)
        {
            // Writes Name, then an Antennas element holding one Antenna element per antenna, each
            // with Name, On, Rf and Booster as integers. For example, an antenna that is on with
            // RF 1 and booster 0 gives On 1, Rf 1, Booster 0. Every lookup is by ID, so each of
            // these parameters must be loaded for the device and for each antenna.
            var proc = MainProcessor as Proc;

            root.Add(new XElement(XmlTags.NAME, ((proc).UserParameters[(uint)DataId.UserBasic.UserId.DEVICE_NAME]).GetStringValue()));

            // Antennas
            var antsXEle = new XElement(XmlTags.ANTENNAS);
            foreach (var antenna in proc.Antennas)
            {
                var antXEle = new XElement(XmlTags.ANTENNA);
                antXEle.Add(new XElement(XmlTags.NAME, (antenna.UserParameters[(uint)DataId.UserBasic.UserId.ANTENNA_NAME]).GetStringValue()));
                antXEle.Add(new XElement(XmlTags.ON, (antenna.UserParameters[(uint)DataId.UserBasic.UserId.ANTENNA_ON]).GetInt()));
                antXEle.Add(new XElement(XmlTags.RF, (antenna.UserParameters[(uint)DataId.UserBasic.UserId.RF]).GetInt()));
                antXEle.Add(new XElement(XmlTags.BOSTER, (antenna.UserParameters[(uint)DataId.UserBasic.UserId.BOOSTER]).GetInt()));
                antsXEle.Add(antXEle);
            }
            root.Add(antsXEle);
        }

        /// <summary>
        /// The stored element is handed to the Proc as it is; nothing is parsed here.
        /// </summary>
        public void ReloadSettingsFromStore(XElement root)
        {
            (MainProcessor as Proc).ShowSettings = root;
        }
        #endregion ---------------------- End IStoreSettingsOnShowDevice Interface Methods ----------------
    }
}
