/*
 * Wraps a DeviceConnectionMgr and exposes its connection calls, settings and events on the device
 * itself. The constructor rewires the manager's events. When a connection opens, the base's
 * _mainProc gets a Sender built over the transport, and when it closes that Sender is cleared.
 * Each received message goes to _mainProc.HandleRxMsg. Subscriptions to Timeout are not stored
 * here but passed straight to the manager's CommunicationTimeout event.
 */
using System;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    public class ConnectionDevice : WDevice, IDeviceConnection
    {
        protected DeviceConnectionMgr _devConnMgr;

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;
        public event global::Norberio.Protocol.Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        public ConnectionDevice()
        {
            // Passing -1 turns off the manager's medium-priority queue flushing, because its check
            // only applies to a limit of zero or more.
            _devConnMgr = new DeviceConnectionMgr(this, -1);
            _devConnMgr.ConnectionOpened += new EventHandler(OnConnectionOpened);
            _devConnMgr.ConnectionClosed += new EventHandler(OnConnectionClosed);
            _devConnMgr.RxMsg += new global::Norberio.Protocol.Msg.EventHandler(OnRxMsg);
        }

        /// <summary>
        /// Raises ConnectionOpened with this device as sender, without creating a Sender, unlike
        /// OnConnectionOpened.
        /// </summary>
        protected void OnRemoteConnectionOpened()
        {
            ConnectionOpened?.Invoke(this, EventArgs.Empty);
        }
        protected void OnConnectionOpened(object sender, EventArgs e)
        {
            // The transport must also implement ISender, otherwise this cast throws
            // InvalidCastException.
            _mainProc.Sender = new Sender((ISender)_devConnMgr.Transport);
            if (ConnectionOpened != null)
            {
                ConnectionOpened(sender, e);
            }
        }
        protected void OnConnectionClosed(object sender, EventArgs e)
        {
            _mainProc.Sender = null;
            if (ConnectionClosed != null)
            {
                ConnectionClosed(sender, e);
            }
        }
        protected void OnRxMsg(object sender, global::Norberio.Protocol.Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }
        protected void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        public override bool IsPortOpened
        {
            get { return _devConnMgr.IsPortOpened; }
        }

        public bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }
        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }
        public void Disconnect()
        {
            // When IsOpened is true, only CloseCommunication runs and the manager's Disconnect is
            // not called from here.
            if (IsOpened)
            {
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
            get { return _devConnMgr.ConnectionData; }
            set { _devConnMgr.ConnectionData = value; }
        }
        public DeviceConnectionMgr DevConnMgr { get => _devConnMgr; }
        public int CommunicationTimeout
        {
            // Reads and writes go to the transport, which stays null until the first Connect, so
            // these properties need a connection made first.
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }
        public int MaxTries
        {
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }
        public ITransport Transport { get => _devConnMgr.Transport; }
    }
}
