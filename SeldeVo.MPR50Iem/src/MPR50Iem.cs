/*
 * Puts one main processor behind a connection manager and exposes connect, disconnect, logging and
 * transport timing controls. The constructor wires the manager's open, close and receive events to
 * handlers. Opening gives the processor a new sender built on the manager's transport, closing
 * removes it, and each received message goes to the processor for decoding. When the processor
 * finishes browsing, the device's own browse-completed handling runs. Timeout and retry settings
 * pass straight through to the manager's transport.
 */
using System;
using System.Linq;
using Norberio.Physical;
using Norberio.Transport;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MPR50Iem
{
    public class MPR50Iem : WDevice, IDeviceConnection
    {
        private DeviceConnectionMgr _devConnMgr;

        #region Constructors
        public MPR50Iem() : base()
        {
            _devConnMgr = new DeviceConnectionMgr(this, -1);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // The processor gets this device as its parent and is also added to ListChMemProc, so
            // the same instance is reached both through _mainProc and through that list.
            _mainProc = new TIProc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;

            InitMainProcessor();

            ListChMemProc.Add(_mainProc);

            _family = Family.NetV2;
        }
        #endregion

        #region Connection
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // A fresh Sender is built from the manager's current transport on each open. It is set
            // back to null on close, so the processor has no sender while the connection is down.
            _mainProc.Sender = new Sender(_devConnMgr.Transport);

            // The sender and arguments from the manager are forwarded unchanged.
            if (ConnectionOpened != null)
                ConnectionOpened(sender, e);
        }
        private void OnConnectionClosed(object sender, EventArgs e)
        {
            _mainProc.Sender = null;

            if (ConnectionClosed != null)
                ConnectionClosed(sender, e);
        }
        /// <summary>
        /// Forwards the protocol messages to the main processor message handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;
        /// <summary>
        /// Handlers are attached directly to the manager's CommunicationTimeout event, so this
        /// class never relays the timeout itself.
        /// </summary>
        public event Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        public override bool IsPortOpened
        {
            get { return _devConnMgr.IsPortOpened; }
        }

        // Serial port/TCP connection initialization. Must be called before any call to Open.
        public bool Connect(ConnectionData connData) { return _devConnMgr.Connect(connData); }
        public bool Reconnect() { return _devConnMgr.Reconnect(); }
        // Close device connection ports. Called at any time to stop all communication and 
        // disconnect from device.
        public void Disconnect()
        {
            // When communication is open, CloseCommunication handles the shutdown; otherwise only
            // the manager's connection is dropped.
            if (IsOpened)
                CloseCommunication();
            else
                _devConnMgr.Disconnect();
        }
        // Flush pending RX data (TCP and UART)
        public void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }

        // Start raw data log to the specified location. Data is appended to existing file, if any.
        public void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }
        // Close raw data log in progress, if any.
        public void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }

        public ConnectionData ConnectionData
        {
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }
        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        public int CommunicationTimeout
        {
            get
            {
                return _devConnMgr.Transport.RespTimeout;
            }
            set {
                _devConnMgr.Transport.RespTimeout = value;
            }
        }

        public int MaxTries
        {
            get
            {
                return _devConnMgr.Transport.MaxTries;
            }
            set
            {
                _devConnMgr.Transport.MaxTries = value;
            }
        }

        public ITransport Transport
        {
            get
            {
                return _devConnMgr.Transport;
            }
        }
        #endregion
    }
}
