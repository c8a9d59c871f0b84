/*
 * Models the BFLx2 unit as a connection device that owns a main processor (`Proc`) and can be
 * driven locally or through the remote-control server. The constructor builds that processor from
 * the model and subscribes to its browse completion. Local traffic goes out through the connection
 * manager's `CommMgr`. For remote use, incoming bytes are wrapped as `NETv21` messages and passed
 * to the processor. A remote connection swaps in the remote sender and sets the slave-manager
 * flag, which `IsPortOpened` reports in place of the local port state when the unit is a remote
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Brarolio.Core.DataList;

using Norberio.Common;
using SeldeVo.Extensions;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.RemoteControl;
using Norberio.Tibbo;
using Norberio.Transport;

namespace SeldeVo.BFLx2
{
    /// <summary>
    /// Class representing the BFLx2
    /// </summary>
    public class BFLx2 : ConnectionDevice, INetIfSupported, INetMaster, IRemotableDevice
    {
        private MasterControlAllowedMode _masterControlMode;
        private SlaveControlMode _slaveControlMode;
        private string _slaveInputPassword;

        /// <summary>
        /// Creator
        /// </summary>
        /// <param name="model"></param>
        public BFLx2(WDevice.Device model)
        {
            // The password starts as an empty string rather than null, so the getter never returns
            // null before a value is assigned.
            _slaveInputPassword = string.Empty;

            // The processor gets a reference back to this device plus the model, and the browse
            // handler is attached before `InitMainProcessor` runs.
            _mainProc = new Proc(this, model);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            InitMainProcessor();
            _family = WDevice.Family.BF;
        }

        /// <summary> 
        /// Return the Tibbo manager interface for net physical layer management configurations
        /// </summary>  
        public INetIfDevice GetNetIfDevice { get { return new TibboMgr()
        {
            EditableParmeters = EditableParmeters.NONE,
            IsRebootRequired = true
        }; } }

        //send RAW message to device (implementing remote server interface)
        internal void SendRawMessage(Msg msg, CommMgr.TxPriorityLevel priority)
        {
            // Without a connection manager or its `CommMgr`, the message is dropped silently
            // instead of throwing.
            if (_devConnMgr != null && _devConnMgr.CommMgr != null)
            {
                _devConnMgr.CommMgr.SendMsg(msg, priority);
            }
        }

        public override bool FwCanBeUpdated
        {
            get
            {
                // With no connection data the result is false and `FwCantUpdateMessage` is left
                // unchanged. It is only set when a connection exists on a port other than
                // Ethernet.
                if (_devConnMgr.ConnectionData != null)
                {
                    if (_devConnMgr.ConnectionData.LogicalPort == ConnectionData.LogicPort.Ethernet)
                    {
                        return true;
                    }
                    FwCantUpdateMessage = "Supported only through Ethernet connection.";
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Finds connected devices
        /// </summary>
        public List<WDevice> ConnectedDeviceList { get { return ((Proc)_mainProc).NetDeviceList; } }

        #region Remote
        #region Remote properties

        /// <summary>
        /// The setter does nothing when the value is unchanged. Any mode other than None registers
        /// the unit with `RemoteServer` and passes that mode along. Returning to None unregisters
        /// it. The change event is raised only after the server has been told.
        /// </summary>
        public MasterControlAllowedMode MasterControlMode
        {
            get { return _masterControlMode; }
            set
            {
                if (_masterControlMode != value)
                {
                    _masterControlMode = value;

                    // Any mode other than None registers the unit; None unregisters it.
                    if (_masterControlMode != MasterControlAllowedMode.None)
                    {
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

        public SlaveControlMode SlaveControlMode
        {
            get { return _slaveControlMode; }
            set
            {
                if (_slaveControlMode != value)
                {
                    _slaveControlMode = value;
                    // Every nonzero mode value counts as slave-controlled. For example, a mode
                    // with value 0 sets `ControlledBySlaveManager` to false, and any other value
                    // sets it to true.
                    ControlledBySlaveManager = ((int) _slaveControlMode != 0);
                    OnPropertyChanged("SlaveControlMode");
                }
            }
        }

        public bool RemoteControlled { get; set; }

        public bool ControlledBySlaveManager { get; private set; }


        #endregion

        public void RemoteDataRecevied(byte[] data)
        {
            // The whole buffer is taken as one message, with its length equal to `data.Length`.
            NETv21Msg msg = new NETv21Msg(data, data.Length);

            if (msg != null)
            {
                _mainProc.HandleRxMsg(msg);
            }
        }

        public void RemoteConnectionOpened(Sender sender)
        {
            // Remote traffic is always NETv21, whatever the sender was set to before.
            sender.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
            // The protocol is forced to `NETv21` before the sender is given to the processor. The
            // flag is set before `OnRemoteConnectionOpened`, so handlers already see the port as
            // open when the unit is a proxy.
            _mainProc.Sender = sender;
            IsConnectedThroughSlaveManager = true;

            OnRemoteConnectionOpened();
        }

        public void RemoteConnectionClosed()
        {
            // The flag is cleared before the closed event is raised, so handlers see
            // `IsPortOpened` as false for a proxy.
            IsConnectedThroughSlaveManager = false;
            OnConnectionClosed(this, EventArgs.Empty);
        }

        public void SendCommand(byte[] data, CommMgr.TxPriorityLevel priority)
        {
            // This checks the connection manager's own port state, not the overridden
            // `IsPortOpened`, so the slave-manager flag does not let a command through. The raw
            // bytes are encoded into a `NETv21` packet before sending.
            if (_devConnMgr.IsPortOpened)
            {
                _devConnMgr.CommMgr.SendMsg(NETv2Pkt.Encode(data, ProtocolType.NETv21), priority);
            }
        }

        public IPAddress MasterManagerIp { get; set; }

        public string SlaveInputPassword
        {
            get { return _slaveInputPassword; }
            set { _slaveInputPassword = value; }
        }

        public override bool IsPortOpened
        {
            get {
                // A remote proxy has no local port of its own, so its open state is the
                // slave-manager connection flag.
                if (IsRemoteDeviceProxy)
                {
                    return IsConnectedThroughSlaveManager;
                }
                else
                {
                    return _devConnMgr.IsPortOpened;
                }
            }
        }

        #endregion
    }
}
