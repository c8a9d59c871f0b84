/*
 * Models a transmitter device that is driven either over its own local connection or, as a proxy,
 * through a remote slave manager. A DeviceConnectionMgr owns the local transport and raises
 * opened, closed and received-message events. The constructor wires these to a main processor: it
 * gets a Sender on open, loses it on close, and receives every incoming message. In the remote
 * case, RemoteConnectionOpened supplies an outside Sender and RemoteDataRecevied wraps raw bytes
 * as messages, so the processor sees the same path either way. Setting MasterControlMode notifies
 * the remote server, and setting SlaveControlMode updates ControlledBySlaveManager.
 */
using System.Collections.Generic;
using System.Net;
using SeldeVo;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

using Norberio.RemoteControl;
using Norberio.Tibbo;

namespace SeldeVo.SPL22xx
{
    public enum AntennaId
    {
        Ant1A,
        Ant1B,
        Ant2A,
        Ant2B,
        /// <summary>
        /// Follows the four real inputs (values 0 to 3), so it equals 4 and serves as their count
        /// rather than as an input.
        /// </summary>
        ANTENNA_NUM,
        /// <summary>
        /// No single input: a scan or clear of every input (input byte 0xFF).
        /// </summary>
        None = 0xFF
    }

    public enum LedColor
    {
        Off,
        Green,
        Red,
        Yellow,
        Blue,
        Cyan,
        Magenta
    };

    public class SPL22xx : WDevice, IDeviceConnection, INetMaster, INetIfSupported, IRemotableDevice
    {
        protected DeviceConnectionMgr _devConnMgr;
        MasterControlAllowedMode _masterControlMode;
        SlaveControlMode _slaveControlMode;
        private string _slaveInputPassword = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public SPL22xx()
        {
            // The handlers are attached right after the manager is created and before any Connect
            // call, so no connection event can be raised without them.
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += new System.EventHandler(this.OnConnectionOpened);
            _devConnMgr.ConnectionClosed += new System.EventHandler(this.OnConnectionClosed);
            _devConnMgr.RxMsg += new Norberio.Protocol.Msg.EventHandler(this.OnRxMsg);

            _mainProc = new Proc(this, Device.TransmitterSPL);
            _mainProc.BrowseCompleted += new System.EventHandler(this.OnProcessorBrowseCompleted);
            InitMainProcessor();

            _family = Family.TransmitterSPL;
        }

        private void OnConnectionOpened(object sender, System.EventArgs e)
        {
            // The cast requires the manager's transport to implement ISender; otherwise it throws
            // InvalidCastException. Subscribers hear of the open only after the processor can
            // transmit.
            _mainProc.Sender = new Sender((ISender)_devConnMgr.Transport);
            if (this.ConnectionOpened != null)
                ConnectionOpened(sender, e);
        }

        private void OnConnectionClosed(object sender, System.EventArgs e)
        {
            // Also reached from RemoteConnectionClosed, so both connection paths leave the
            // processor without a sender.
            _mainProc.Sender = null;
            if (this.ConnectionClosed != null)
                this.ConnectionClosed(sender, e);
        }

        /// <summary>
        /// Common function to handle the messages from port
        /// </summary>
        protected void OnRxMsg(object sender, Norberio.Protocol.Msg.MsgEventArgs e)
        {
            // Only locally received messages arrive here; remote traffic enters through
            // RemoteDataRecevied.
            _mainProc.HandleRxMsg(e.Message);
        }

        protected void OnProcessorBrowseCompleted(object sender, System.EventArgs e)
        {
            OnBrowseCompleted();
        }

        public event System.EventHandler ConnectionOpened;
        public event System.EventHandler ConnectionClosed;

        public event Norberio.Protocol.Msg.EventHandler Timeout
        {
            // The event is not stored in this class; handlers are attached to and removed from the
            // manager's CommunicationTimeout directly.
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        public override bool IsPortOpened
        {
            get
            {
                // A proxy has no local port of its own, so it reports the remote link state
                // instead.
                if (IsRemoteDeviceProxy)
                    return IsConnectedThroughSlaveManager;
                else
                    return _devConnMgr.IsPortOpened;
            }
        }

        public bool Connect(ConnectionData connData) { return _devConnMgr.Connect(connData); }
        public bool Reconnect() { return _devConnMgr.Reconnect(); }
        public void Disconnect()
        {
            // While the processor has communication open, CloseCommunication is used instead of
            // dropping the transport directly.
            if (_mainProc.IsCommunicationOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect();
            }
        }
        public void FlushConnection() { _devConnMgr.FlushConnection(); }
        public void OpenCommunicationLog(string path) { _devConnMgr.OpenCommunicationLog(path); }
        public void CloseCommunicationLog() { _devConnMgr.CloseCommunicationLog(); }
        public ConnectionData ConnectionData
        {
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }

        public DeviceConnectionMgr DevConnMgr { get { return _devConnMgr; } }

        public int CommunicationTimeout
        {
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        public ITransport Transport { get { return _devConnMgr.Transport; } }

        //
        // INetMaster
        //

        public List<WDevice> ConnectedDeviceList
        {
            get { return ((Proc)_mainProc).NetDeviceList; }
        }

        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // A new object is built on every read, with only DHCP and subnet mask marked as
                // editable.
                TibboMgr defDevice = new TibboMgr();
                defDevice.EditableParmeters = EditableParmeters.Dhcp | EditableParmeters.SubnetMask;
                return defDevice;
            }
        }

        /// <summary>
        /// Indicates whether this device is a master which accepts manipulations from remote computers or not
        /// </summary>
        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                // Assigning the current value does nothing: no server call and no change
                // notification.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;

                    // Any mode other than None counts as connected. Switching from one non-None
                    // mode to another calls LocalDeviceConnected again with the new mode.
                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);           // notify listener that this device has been booted
                    }
                    else
                    {
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);                     // notify listener that this device has been powered-off
                    }

                    OnPropertyChanged("MasterControlMode");
                }
            }
        }

        /// <summary>
        /// Indicates whether this device can accept communications with remote master devices
        /// </summary>
        public SlaveControlMode SlaveControlMode
        {
            get { return _slaveControlMode; }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;

                    // This is the only place the flag is set, because its setter is private.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;      // We enable ControlledBySlaveManager and turn the device into a slave on remote master controling
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }
        public bool ControlledBySlaveManager { get; private set; }

        ///////////////////////////////////////////////////
        // IRemotableDevice Implementation
        public void RemoteDataRecevied(byte[] data)
        {
            // The message is built from the whole array, so data must not be null.
            NETv21Msg rxMsg = new NETv21Msg(data, data.Length);

            if (rxMsg != null)
                _mainProc.HandleRxMsg(rxMsg);
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // Forces NETv21, matching the message type built in RemoteDataRecevied and the
            // encoding in SendCommand.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;

            // The local path forwards the manager's sender, but this path passes the device itself
            // as the sender.
            if (ConnectionOpened != null)
                ConnectionOpened(this, System.EventArgs.Empty);
        }

        public void RemoteConnectionClosed()
        {
            // The flag is cleared first, so ConnectionClosed handlers already see IsPortOpened as
            // false when this device is a proxy.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, System.EventArgs.Empty);
        }

        public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
        {
            // Sends only over the local port, wrapped as a NETv21 packet; when the port is closed
            // the call does nothing.
            if (_devConnMgr.IsPortOpened)
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv21), priority);
        }

        public IPAddress MasterManagerIp { get; set; }

        public string SlaveInputPassword
        {
            get { return _slaveInputPassword; }
            set
            {
                // Stored as given, with no checks.
                _slaveInputPassword = value;
            }
        }
        // IRemotable Implementation
        ///////////////////////////////////////////////////
    }
}
