/*
 * Represents one MPR30-IEM unit and joins its connection manager to its single TIProc processor.
 * Opening the connection gives the processor a sender over the manager's transport, and closing it
 * takes the sender away. Every message the manager receives goes straight to the processor, which
 * decodes it and raises data events. Browse completion comes back from the processor and is passed
 * to the base device. Timeout, retry and logging settings pass through to the manager or its
 * transport.
 */
using System;

using Norberio.Physical;

using Norberio.Protocol;

namespace SeldeVo.MPR30Iem
{
    public class MPR30Iem : WDevice, IDeviceConnection
    {
        #region CONNECTION

        public event System.EventHandler ConnectionOpened;
        public event System.EventHandler ConnectionClosed;

        /// <summary>
        /// Handlers are attached to the connection manager's own event, so the device keeps no copy
        /// of the subscriber list.
        /// </summary>
        public event Norberio.Protocol.Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
        }

        private DeviceConnectionMgr _devConnMgr;

        public override bool IsPortOpened
        {
            get { return _devConnMgr.IsPortOpened; }
        }

        #endregion

        #region Generic

        public MPR30Iem()
        {
            //Connection manager
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += new System.EventHandler(OnConnectionOpened);
            _devConnMgr.ConnectionClosed += new System.EventHandler(OnConnectionClosed);
            _devConnMgr.RxMsg += new Norberio.Protocol.Msg.EventHandler(OnRxMsg);

            //Build the main processor object for this device.
            _mainProc = new TIProc(this);
            // Browse completion is relayed through OnProcessorBrowseCompleted to the base device's
            // OnBrowseCompleted.
            _mainProc.BrowseCompleted += new System.EventHandler(OnProcessorBrowseCompleted);

            //Initialize variables for this device
            InitMainProcessor();
            // Registers the processor as the device's channel-memory processor.
            ListChMemProc.Add(_mainProc);

            _family = Family.MPR;



        }

        /// <summary>
        /// The processor gets a new Sender built over the manager's transport before subscribers
        /// hear of the opened connection, so they can send commands at once.
        /// </summary>
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            _mainProc.Sender = new Norberio.Transport.Sender(_devConnMgr.Transport);
            if (this.ConnectionOpened != null) this.ConnectionOpened(sender, e);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Clearing the sender here comes before subscribers are told that the connection has
            // closed.
            _mainProc.Sender = null;

            if (this.ConnectionClosed != null) this.ConnectionClosed(sender, e);
        }

        /// <summary>
        /// Every received message goes to the main processor, which tries its own commands first,
        /// then the receiver channel, then the base class.
        /// </summary>
        protected void OnRxMsg(object sender, Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        //**************************************************************************+
        // Processor Events
        //***************************************************************************

        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            base.OnBrowseCompleted();
        }

        public bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }

        public bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }

        /// <summary>
        /// When the base device reports an open session, it closes the communication itself;
        /// otherwise the manager disconnects the transport directly.
        /// </summary>
        public void Disconnect()
        {
            if (base.IsOpened)
                base.CloseCommunication();
            else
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

        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        public int CommunicationTimeout
        {
            // Reads and writes the transport's response timeout directly, so the manager's
            // Transport must already exist.
            get { return _devConnMgr.Transport.RespTimeout; }
            set { _devConnMgr.Transport.RespTimeout = value; }
        }

        public int MaxTries
        {
            // Passes the retry count through to the transport as well.
            get { return _devConnMgr.Transport.MaxTries; }
            set { _devConnMgr.Transport.MaxTries = value; }
        }

        public Norberio.Transport.ITransport Transport
        {
            get { return _devConnMgr.Transport; }
        }

        #endregion
    }
}
