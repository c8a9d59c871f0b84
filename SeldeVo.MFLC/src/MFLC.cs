/*
 * Connects the unit's main processor to one of two links. The first is the local connection
 * manager, whose open, close and receive events give the processor a Sender and its incoming
 * messages. The second is a Sender handed in by a slave manager through the remote-device calls,
 * which also deliver raw NETv2 bytes. On either link, replies reach the processor through
 * HandleRxMsg, and ConnectionOpened and ConnectionClosed are raised to this class's listeners. The
 * master and slave control modes are kept here, and the master mode is also registered with the
 * remote server.
 */
using System;
using System.Net;

using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;
using static Norberio.Physical.CommMgr;

namespace SeldeVo.MFLC
{
    /// <summary>
    /// MFLC unit: its own connection manager, or a sender handed in by a slave manager, feeds the
    /// FSProc main processor.
    /// </summary>
    public class MFLC : WDevice, IDeviceConnection, IRemotableDevice
    {
        private DeviceConnectionMgr _devConnMgr;
        private MasterControlAllowedMode _masterControlMode;
        private SlaveControlMode _slaveControlMode;

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;

        public MFLC()
        {
            // The handlers are hooked in the constructor, before any Connect call, so the first
            // opening already gives the processor its Sender.
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            _mainProc = new FSProc(this);
            _mainProc.BrowseCompleted += OnMainProcBrowseCompleted;
            InitMainProcessor();

            _family = Family.FiberSender;
        }

        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // Each opening builds a new Sender over the manager's current transport. Closing sets
            // it back to null, so the processor has a sender only while a link is up.
            _mainProc.Sender = new Sender(_devConnMgr.Transport);
            ConnectionOpened?.Invoke(sender, e);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            _mainProc.Sender = null;
            ConnectionClosed?.Invoke(sender, e);
        }

        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnMainProcBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        /// <summary>
        /// Links 0 to 3 are the optical channels; a link not configured on the unit gives null.
        /// </summary>
        public OpticalCh GetLink(FSProc.Link index)
        {
            if ((int)index < FSProc.CHANNELS_NUM)
                return ((FSProc)_mainProc).OpticalChannels[(int)index];
            return null;
        }

        #region IDeviceConnection
        public event Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        /// <summary>
        /// A remote proxy reports the slave-manager link; any other unit reports its local port.
        /// </summary>
        public override bool IsPortOpened => IsRemoteDeviceProxy ? IsConnectedThroughSlaveManager : _devConnMgr.IsPortOpened;
        public bool Connect(ConnectionData connData) => _devConnMgr.Connect(connData);
        public bool Reconnect() => _devConnMgr.Reconnect();
        public void Disconnect()
        {
            // An opened device is closed through CloseCommunication; otherwise the request goes
            // straight to the connection manager.
            if (IsOpened)
                CloseCommunication();
            else
                _devConnMgr.Disconnect();
        }
        public void FlushConnection() => _devConnMgr.FlushConnection();
        public void OpenCommunicationLog(string path) => _devConnMgr.OpenCommunicationLog(path);
        public void CloseCommunicationLog() => _devConnMgr.CloseCommunicationLog();
        public new ConnectionData ConnectionData { get => _devConnMgr.ConnectionData; set => _devConnMgr.ConnectionData = value; }
        public DeviceConnectionMgr DevConnMgr => _devConnMgr;
        public int CommunicationTimeout { get => _devConnMgr.Transport.RespTimeout; set => _devConnMgr.Transport.RespTimeout = value; }
        public int MaxTries { get => _devConnMgr.Transport.MaxTries; set => _devConnMgr.Transport.MaxTries = value; }
        public ITransport Transport => _devConnMgr.Transport;
        #endregion

        #region IRemotableDevice
        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                // Setting the same mode again does nothing. None unregisters the unit from the
                // remote server, and any other mode registers it with that mode. Moving from one
                // allowed mode to another calls LocalDeviceConnected again with the new mode.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;
                    if (_masterControlMode == MasterControlAllowedMode.None)
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
                    else
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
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
                    // ControlledBySlaveManager is true for every mode except None.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }
        public bool ControlledBySlaveManager { get; private set; }

        public void RemoteDataRecevied(byte[] data)
        {
            // Raw bytes from the slave manager are wrapped as one NETv2 message of their full
            // length and take the same processor path as local replies.
            _mainProc.HandleRxMsg(new NETv2Msg(data, data.Length));
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // The handed-in Sender is set to NETv2, the protocol RemoteDataRecevied decodes,
            // before the processor gets it. The flag set next makes IsPortOpened true for a remote
            // proxy.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;
            ConnectionOpened?.Invoke(this, EventArgs.Empty);
        }

        public void RemoteConnectionClosed()
        {
            // The flag is cleared first, so ConnectionClosed listeners of a remote proxy already
            // see IsPortOpened as false. OnConnectionClosed then drops the processor's sender.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commands from a slave manager are dropped while the local port is closed.
        /// </summary>
        public void SendCommand(byte[] data, TxPriorityLevel priority)
        {
            // The data is wrapped as a NETv2 packet and sent on the local communication manager at
            // the caller's priority.
            if (_devConnMgr.IsPortOpened)
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv2), priority);
        }

        public IPAddress MasterManagerIp { get; set; }
        public string SlaveInputPassword { get; set; } = "";
        #endregion
    }
}
