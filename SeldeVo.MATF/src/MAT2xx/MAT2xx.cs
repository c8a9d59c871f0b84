/*
 * Holds what MAT2xx models share: each model's constructor creates the processor in _mainProc and
 * then calls InitProcessor. The master control mode registers or unregisters the device with
 * RemoteServer, while the slave mode sets ControlledBySlaveManager. Data arriving over a remote
 * link is parsed by the main processor. While the device is a remote proxy, the slave-manager
 * connection decides IsPortOpened.
 */
using System;
using System.Net;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Transport;

namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// MAT2xx antenna matrix (NETv2): its connection, its main processor (TIProc) holding the
    /// antennas, and its remote control by a master or slave manager.
    /// </summary>
    public abstract class MAT2xx : ConnectionDevice, IRemotableDevice
    {
        private MasterControlAllowedMode _masterControlMode;
        private SlaveControlMode _slaveControlMode;

        /// <summary>
        /// Completes the set-up once the model has created its processor in _mainProc.
        /// </summary>
        protected void InitProcessor()
        {
            _mainProc.BrowseCompleted += new EventHandler(OnProcessorBrowseCompleted);
            InitMainProcessor();
            _family = Family.NetV2;
        }

        #region IRemotableDevice Members

        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                // Setting the same mode again neither re-registers with RemoteServer nor raises
                // PropertyChanged.
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;
                    // Any mode other than None registers the device, passing the mode; None
                    // unregisters it.
                    if (_masterControlMode != MasterControlAllowedMode.None)
                        RemoteServer.Instance.LocalDeviceConnected(this, _masterControlMode);
                    else
                        RemoteServer.Instance.LocalDeviceDisconnected(this, false);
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
                    // True for every mode except None.
                    ControlledBySlaveManager = _slaveControlMode != SlaveControlMode.None;
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }

        public bool ControlledBySlaveManager { get; private set; }

        public IPAddress MasterManagerIp { get; set; }

        public string SlaveInputPassword { get; set; } = "";

        public void RemoteDataRecevied(byte[] data)
        {
            // The whole buffer is parsed as one NETv2 message, as if it had come from the local
            // port.
            _mainProc.HandleRxMsg(new NETv2Msg(data, data.Length));
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // The remote sender is switched to NETv2 and replaces the processor's sender, so the
            // processor's later commands go out over the remote link.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;
            OnRemoteConnectionOpened();
        }

        public void RemoteConnectionClosed()
        {
            // From here on, IsPortOpened reads false while the device is a remote proxy.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, EventArgs.Empty);
        }

        /// <summary>
        /// A slave manager's command is dropped while the local port is closed.
        /// </summary>
        public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
        {
            if (_devConnMgr.IsPortOpened)
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv2), priority);
        }

        #endregion IRemotableDevice Members

        public override bool IsPortOpened
        {
            // A proxy reports the slave-manager link; otherwise the local port's state decides.
            get { return IsRemoteDeviceProxy ? IsConnectedThroughSlaveManager : _devConnMgr.IsPortOpened; }
        }
    }
}
