/*
 * Probes one link for a device and reports the device once it is identified. The connection
 * manager owns the transport and routes its open, close, timeout and receive events here. From
 * here they reach a VirtualProcessor, which gets a fresh Sender on each open and drives protocol
 * probing. On the network port, a second search through _tibboMgr runs in parallel, and either
 * path can complete the browse, copying firmware and MAC into the connection data. Transport
 * timeouts surface as the Timeout event only when the processor reports that it has no fallback
 * left.
 */
using System;

using Log.Core;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Physical.Net;
using Norberio.Tibbo;
using SeldeVo;
using Norberio.Transport;

namespace Norberio.Discovery
{
    public class SearchingDevice : WDevice, IDeviceVirtualConnection, IVirtualDiscoveryDevice
    {
        private DeviceConnectionMgr _devConnMgr;
        private TibboMgr _tibboMgr;

        public event Msg.EventHandler Timeout;
        public SearchingDevice(bool ethDevice)
        {
            if (ethDevice)
            {
                _tibboMgr = new TibboMgr();
                _tibboMgr.SearchFinished += OnNetSearchFinished;
            }            
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.CommunicationTimeout += OnConnectionTimeout;
            _devConnMgr.RxMsg += OnRxMsg;

            _mainProc = new VirtualProcessor(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            // Runs last, after _mainProc holds the VirtualProcessor and its BrowseCompleted
            // handler is attached.
            base.InitMainProcessor();
        }
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // Each newly opened connection rebinds the processor to the current transport; the
            // processor's setter wraps it as a NETv2 command sender.
            _mainProc.Sender = new Sender(_devConnMgr.Transport);
            if (ConnectionOpened != null)
            {
                ConnectionOpened(sender, e);
            }
        }
        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Detaches the processor from the closed transport before forwarding the event.
            _mainProc.Sender = null;
            if (ConnectionClosed != null)
            {
                ConnectionClosed(sender, e);
            }
        }
        private void OnConnectionTimeout(object sender, EventArgs e)
        {
            // The processor returns false while it can still switch protocol or try another open
            // password, and also when no browse is running. So only a final probe timeout raises
            // Timeout.
            if((_mainProc as VirtualProcessor).OnConnectionTimeout() == true)
            {
                FireConnectionTimeoutEvent();
            }
        }
        /// <summary>
        /// Also called by VirtualProcessor when a bridge reply reports a timeout; the event carries
        /// no message.
        /// </summary>
        internal void FireConnectionTimeoutEvent()
        {
            if (Timeout != null)
            {
                Timeout(this, new Msg.MsgEventArgs(null));
            }
        }
        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }
        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            // Fw and MAC come only from the network search, and only on the Ethernet physical port
            // once that search has returned device data.
            if ((ConnectionData.PhysicalPort == ConnectionData.PhyPort.Ethernet) && (_tibboMgr != null) && (_tibboMgr.Data != null) && (_tibboMgr.Data.Device != null))
            {
                ConnectionData.Eth.Fw = _tibboMgr.Data.Fw;
                ConnectionData.Eth.MAC = _tibboMgr.Data.MAC;
            }

            OnBrowseCompleted();
        }
        private void OnNetSearchFinished(object sender, EventArgs e)
        {
            // Acts only while _deviceModel is still Device.INVALID, so a model that is already set
            // is not overwritten. In that case the model is derived from the device name the
            // search reported.
            if((_deviceModel == Device.INVALID) && (_tibboMgr.Data != null) && (_tibboMgr.Data.Device != null))
            {
                DeviceModel = GetDeviceModelFromName(_tibboMgr.Data.Device);
                ConnectionData.Eth.Fw = _tibboMgr.Data.Fw;
                ConnectionData.Eth.MAC = _tibboMgr.Data.MAC;
                OnBrowseCompleted();
            }
        }


        #region IDeviceConnection
        public override bool IsPortOpened
        {
            get { return _devConnMgr.IsPortOpened; }
        }

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Returns false without any action when connData is null; otherwise returns the connection
        /// manager's result.
        /// </summary>
        public bool Connect(ConnectionData connData)
        {
            bool r = false;
            if (connData != null)
            {
                if (connData.PhysicalPort == ConnectionData.PhyPort.Ethernet && _tibboMgr != null)
                {
                    // On the network port a network probe runs the Tibbo search alongside the
                    // protocol probe; whichever identifies the device first completes the browse.
                    _tibboMgr.Search(1, connData.Eth.RemoteIP, connData.Eth.LocalIP);
                }
                r = _devConnMgr.Connect(connData);
                // The processor is rebound to the transport right after connecting, whatever
                // Connect returned.
                _mainProc.Sender = new Sender(_devConnMgr.Transport);
            }
            return r;
        }
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }
        public void Disconnect()
        {
            // With a BridgeDevice set, the call does nothing, leaving both the connection and the
            // network search as they are.
            if(this.BridgeDevice == null)
            {
                _devConnMgr.Disconnect();
                if(_tibboMgr != null)
                {
                    _tibboMgr.Disconnect();
                }
            }
        }
        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        public ConnectionData ConnectionData
        {
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }

        /// <summary>
        /// Reads and writes the transport's response timeout directly; MaxTries below does the same
        /// for the retry count.
        /// </summary>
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

        public ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }

        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }

        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }
        #endregion //IDeviceConnection;

        #region IMultiDeviceConnection;
        public bool VirtualConnect(ConnectionData connData, CommMgr commMgr)
        {
            return _devConnMgr.VirtualConnect(connData, commMgr);
        }
        #endregion //IMultiDeviceConnection;

        #region IMultiDeviceConnection;
        /// <summary>
        /// Checked by Disconnect; when set, this device does not close its own connection.
        /// </summary>
        public WDevice BridgeDevice { get; set; }
        #endregion //IMultiDeviceConnection;
    }
}
