/*
 * Owns one transport for a device connection and moves received messages from its priority queues
 * to subscribers on a background thread. Connect builds the transport once from the ConnectionData
 * port and protocol, hands it the shared RX queue array and TX queue, hooks its events and opens
 * it. The transport's Opened event sets the status and starts the RX thread, and its Closed event
 * stops it. While IsPortOpened holds, the RX thread takes the first queued message, raises RxMsg
 * and restarts a keep-alive timer that raises CommunicationTimeout after 20 s without a delivered
 * message. Connection events go out with the parent object as sender.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Norberio.Common;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo
{
    using Log = Norberio.Common.Log;
    using Protocol = Norberio.Protocol;

    public class DeviceConnectionMgr
    {
        private const int SUSPEND_THREAD_MS = 1;

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;


        public event global::Norberio.Protocol.Msg.EventHandler CommunicationTimeout;
        public event global::Norberio.Protocol.Msg.EventHandler RxMsg;
        public event global::Norberio.Protocol.Msg.EventHandler LogTxMsg;
        public event global::Norberio.Protocol.Msg.EventHandler LogRxMsg;

        protected ITransport    _transport;
        protected ConnectionData _connData;
        protected MsgQueue[]    _queueRxMsg;
        protected MsgQueue      _queueTxMsg;
        object _parent;
        /// <summary>
        /// This is the medium-priority RX queue limit; a negative value disables the flush in
        /// RxMsgThread.
        /// </summary>
        int _maxMediumQueueLevel;
        private Thread _threadRxMsg;
        private AutoResetEvent _syncGetPktThread;
        /// <summary>
        /// Set to Opened and Closed only by the transport's Opened and Closed handlers; Opening and
        /// Closing are never assigned in this class.
        /// </summary>
        private Status _status;
        public int Instance;
        bool _runThreads;
        string _logHeader;
        System.Timers.Timer _tmrKeepAlive;

        enum Status
        {
            Closed = 0, 
            Opening, 
            Opened, 
            Closing
        }

        public DeviceConnectionMgr(object parent, int maxMsgInMediumQueue = 30)
        {
            _parent = parent;
            // Each manager takes the next value of the shared Log.NThread counter. Connect copies
            // it into the transport and its CommMgr in every case except Bluetooth and OldMRK.
            Instance = ++Log.NThread;
            _maxMediumQueueLevel = maxMsgInMediumQueue;
            // Two RX queues are indexed by MsgQueue.PriorityLevel; the same array is handed to the
            // transport in Connect and read by RxMsgThread.
            _queueRxMsg = new MsgQueue[2];
            for (int i = 0; i < 2; i++)
                _queueRxMsg[i] = new MsgQueue();
            _queueTxMsg = new MsgQueue();

            _runThreads = true;
            _threadRxMsg = null;
            _syncGetPktThread = new AutoResetEvent(false);

            _tmrKeepAlive = new System.Timers.Timer
            {
                Interval = 20000 // 20 s
            };
            // The handler stops the timer first, so it fires once per start, and RxMsgThread
            // restarts it for every delivered message. A timeout is reported only while the port
            // is open, with a null message, and exceptions from handlers are swallowed so none
            // escape on the timer thread.
            _tmrKeepAlive.Elapsed += (s,e) => {
                _tmrKeepAlive.Stop();
                try
                {
                    if (IsPortOpened)
                    {
                        FireCommunicationTimeout(new Protocol.Msg.MsgEventArgs(null));
                    }
                }
                catch { }
            };
            _status = Status.Closed;
        }

		#region Connection, transport management:
		/// <summary>
		/// The body runs on the thread pool and the caller blocks on Result, so exceptions thrown
		/// inside, including the null-parameter and invalid-port ones, reach the caller wrapped in
		/// an AggregateException.
		/// </summary>
		public bool Connect(ConnectionData connData)
        {
            return Task.Run(() =>
            {
                if (connData == null)
                    throw new NullReferenceException("Connect::null reference on ConnectionData parameter.");
                
                // The transport is created only on the first call. Later calls keep the existing
                // transport and its handlers, replace _connData and call Open again.
                if (_transport == null)
                {
                    switch (connData.LogicalPort)
                    {
                        // Bluetooth always uses NETv2 regardless of AppProtocol.
                        case ConnectionData.LogicPort.Bluetooth:
                            _transport = new NETv2(
                                connData,
                                ConnectionData.ApplicationProtocol.NETv2);
                            break;
                        case ConnectionData.LogicPort.Serial:
                            switch (connData.AppProtocol)
                            {
                                case ConnectionData.ApplicationProtocol.NETv2:
                                    _transport = new NETv2(
                                        connData,
                                        ConnectionData.ApplicationProtocol.NETv2);
                                    ((NETv2)_transport).Instance = Instance;
                                    ((NETv2)_transport).CommMgr.Instance = Instance;
                                    break;
                                case ConnectionData.ApplicationProtocol.NETv21:
                                    _transport = new NETv2(
                                        connData,
                                        ConnectionData.ApplicationProtocol.NETv21);
                                    ((NETv2)_transport).Instance = Instance;
                                    ((NETv2)_transport).CommMgr.Instance = Instance;
                                    break;
                            }
                            break;
                        case ConnectionData.LogicPort.Ethernet:
                            switch (connData.AppProtocol)
                            {
                                case ConnectionData.ApplicationProtocol.NETv2:
                                    _transport = new NETv2(
                                        connData, 
                                        ConnectionData.ApplicationProtocol.NETv2);
                                    ((NETv2)_transport).Instance = Instance;
                                    ((NETv2)_transport).CommMgr.Instance = Instance;
                                    break;
                                case ConnectionData.ApplicationProtocol.NETv21:
                                    _transport = new NETv2(
                                        connData,
                                        ConnectionData.ApplicationProtocol.NETv21);
                                    ((NETv2)_transport).Instance = Instance;
                                    ((NETv2)_transport).CommMgr.Instance = Instance;
                                    break;
                                // OldMRK is accepted only for the Ethernet port.
                                case ConnectionData.ApplicationProtocol.OldMRK:
                                    _transport = new MRKOld(
                                        connData);
                                    break;
                                default:
                                    throw new System.Exception("Invalid application protocol for Ethernet physical connection.");
                            }
                            break;
                        case ConnectionData.LogicPort.UPK300:
                            _transport = new UPK300(
                                    connData);
                            ((UPK300)_transport).Instance = Instance;
                            ((UPK300)_transport).CommMgr.Instance = Instance;
                            break;
                        case ConnectionData.LogicPort.UPKmini:
                            _transport = new UPKmini(
                                    connData);
                            ((UPKmini)_transport).Instance = Instance;
                            ((UPKmini)_transport).CommMgr.Instance = Instance;
                            break;
                        default:
                            throw new System.Exception("Invalid port connection");
                    }
                    // Handing the manager's own queues to the transport is what lets RxMsgThread
                    // see received messages. Handlers are attached here only, once per transport,
                    // because this block runs only when the transport is created.
                    _transport.RxMsgQueue = _queueRxMsg;
                    _transport.TxMsgQueue = _queueTxMsg;
                    _transport.RespTimeout = connData.RespTimeout;
                    _transport.Opened += new EventHandler(this.OnTransport_Opened);
                    _transport.Closed += new EventHandler(this.OnTransport_Closed);
                    _transport.TxMsg += new Msg.EventHandler(OnTransport_TxMsg);
                    _transport.Timeout += new Msg.EventHandler(OnTransport_Timeout);
                }
                _connData = connData;
                // The result of Open is returned, but the Opened event, not this return value, is
                // what sets the status and starts the RX thread.
                return _transport.Open();
            }).Result;
        }

        /// <summary>
        /// Creates a Netv21Bridge over the given CommMgr and returns whether the new transport's
        /// CommMgr is open. Open is not called, and no queues or transport events are attached
        /// here. Any other port returns false and leaves the state unchanged.
        /// </summary>
        public bool VirtualConnect(ConnectionData connData, CommMgr commMgr)
        {
            if (connData.LogicalPort == ConnectionData.LogicPort.Netv21Bridge)
            {
                _connData = connData;
                _transport = new Netv21Bridge(
                                    connData, commMgr);
                ((Netv21Bridge)_transport).Instance = Instance;
                ((Netv21Bridge)_transport).CommMgr.Instance = Instance;
                return ((TransportBase)_transport).CommMgr.IsOpen;
            }
            return false;
        }

        /// <summary>
        /// Needs a prior Connect or VirtualConnect, and reopens the same transport object with
        /// whatever handlers it already has.
        /// </summary>
        public bool Reconnect()
        {
            if (_connData == null || _transport == null)
                throw new System.Exception("Connection parameters not defined.");
            
            _runThreads = true;
            return _transport.Open();
        }
        public void Disconnect()
        {
            // Runs on the thread pool and returns at once, so the Closed event and its handlers
            // may run after the caller has moved on.
            Task.Run(() => {
                _runThreads = false;
                _transport?.Close();
            });
        }
        public void FlushConnection()
        {
            if (_transport != null)
                _transport.Flush();
        }

        public void SetEventTimeout(string eventHash, int timeout)
        {
            _transport.SetEventTimeout(eventHash, timeout);
        }

        public void RestoreDefaultTimeout()
        {
            // Passes the response timeout from the current ConnectionData, so both _connData and
            // _transport must be set.
            _transport.RestoreDefaultTimeout(ConnectionData.RespTimeout);
        }

        public void OpenCommunicationLog(string path)
        {
            if (_transport != null)
                _transport.OpenCommunicationLog(path);
        }
        public void CloseCommunicationLog()
        {
            if (_transport != null)
                _transport.CloseCommunicationLog();
        }
        private void OnTransport_TxMsg(object sender, Msg.MsgEventArgs e)
        {
            OnLogTxMsg(e.Message);
        }
        /// <summary>
        /// The status must be Opened before StartRxThread, because the thread loop exits at once
        /// when IsPortOpened is false.
        /// </summary>
        protected virtual void OnTransport_Opened(object sender, EventArgs e)
        {
            _status = Status.Opened;

            StartRxThread();

            if (ConnectionOpened != null)
            {
                ConnectionOpened(_parent, e);
            }
        }

        protected virtual void OnTransport_Closed(object sender, EventArgs e)
        {
            // StopRxThread runs while the status is still Opened. Join therefore returns early
            // only if the thread has already left its loop, for example because the CommMgr
            // reports closed; otherwise it waits the full 500 ms.
            StopRxThread();
            _status = Status.Closed;

            if (ConnectionClosed != null)
            {
                ConnectionClosed(_parent, e);
            }
        }
        private void OnTransport_Timeout(object sender, Msg.MsgEventArgs e)
        {
            FireCommunicationTimeout(e);
        }
        /// <summary>
        /// Lets outside code report a timeout; it is forwarded only when the connection is a
        /// Netv21Bridge.
        /// </summary>
        public void BridgeCommunicationTimeout(Msg.MsgEventArgs e)
        {
            if (_connData.LogicalPort == ConnectionData.LogicPort.Netv21Bridge)
                FireCommunicationTimeout(e);
        }
        private void FireCommunicationTimeout(Msg.MsgEventArgs e)
        {
            if (CommunicationTimeout != null)
            {
                CommunicationTimeout(_parent, e);
            }
        }
        private void StartRxThread()
        {
            _logHeader = "";
            // The log header is the commercial name, followed by the serial in brackets when one
            // exists, if the parent is a WDevice, and empty otherwise.
            if (_parent is WDevice)
            {
                var wdev = _parent as WDevice;
                _logHeader += WDevice.GetCommercialName(wdev.DeviceModel);
                if (wdev.Serial != null)
                    _logHeader += "[" + wdev.Serial.Value + "]";
            }
            _runThreads = true;
            // A finished thread reference is dropped so a new thread can start; a live one is kept
            // and no second thread is created.
            if (_threadRxMsg != null && !_threadRxMsg.IsAlive)
                _threadRxMsg = null;

            if (_threadRxMsg == null)
            {
                _threadRxMsg = new Thread(RxMsgThread) { IsBackground = true };               
                // The keep-alive timer starts together with the thread, so 20 s without a
                // delivered message raises a timeout.
                _tmrKeepAlive.Start();
                _threadRxMsg.Start();
            }
        }
        private void StopRxThread()
        {
            if (_threadRxMsg != null)
            {
                _tmrKeepAlive.Stop();
                try
                {
                    if (_threadRxMsg.IsAlive)
                    {
                        // Waits at most 500 ms for the loop to see IsPortOpened false; the
                        // reference is cleared in finally even if the thread is still running.
                        _threadRxMsg.Join(500);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Log.TraceException(ex, $"{CommMgr} - StopThreads");
                }
                finally
                {
                    _threadRxMsg = null;
                }
            }
        }
        #endregion
        #region Tx/Rx Messages threads:
        void TxMsgThread()
        {
            bool run = true;
            while (run)
            {
                _queueTxMsg.Get();
                Thread.Sleep(SUSPEND_THREAD_MS);
                if (!_runThreads && !IsPortOpened)
                    run = _runThreads;
            }
        }
        void RxMsgThread()
        {
            Console.WriteLine($"Device connection {CommMgr} RX Thread started.");
            while (IsPortOpened)
            {
                Msg msg = null;
                // With the default limit of 30, a medium queue holding 31 messages is emptied
                // entirely before reading. With -1, as ConnectionDevice passes, this never
                // happens.
                if (_maxMediumQueueLevel >= 0 && _queueRxMsg[(int)MsgQueue.PriorityLevel.Medium].Count > _maxMediumQueueLevel)
                {
                    Log.Trace(_logHeader + $" - RX medium priority queue flushed: {_queueRxMsg[(int)MsgQueue.PriorityLevel.Medium].Count} msgs");
                    _queueRxMsg[(int)MsgQueue.PriorityLevel.Medium].Flush();
                }
                // Queues are scanned from PriorityLevel.High upward and the first non-null message
                // wins, so a later level is read only when every level before it is empty.
                for (MsgQueue.PriorityLevel i = MsgQueue.PriorityLevel.High; (int)i < 2; i++)
                {
                    msg = _queueRxMsg[(int)i].Get();
                    if (msg != null)
                        break;
                }
                if (msg != null)
                {
                    // A message taken while no one subscribes to RxMsg is dropped without logging.
                    if (RxMsg != null)
                    {
                        // Stopping and starting again restarts the full 20 s keep-alive interval.
                        _tmrKeepAlive.Stop();
                        _tmrKeepAlive.Start();
                        try
                        {
                            RxMsg(_parent, new Msg.MsgEventArgs(msg));
                            // The RX log event is raised only after the RxMsg handlers return
                            // without throwing.
                            OnLogRxMsg(msg);
                        }
                        catch (Exception ex)
                        {
                            Log.TraceException(ex);
                            string txt = "Error occurred parsing device response:\n";
                            txt += "RX data: ";
                            for (int i = 0; i < msg.Data.Length; i++)
                                txt += string.Format("{0:X2} ", msg.Data[i]);
                            txt += "\n";
                            // The error is logged and the loop goes on with the next message.
                            Log.Trace(_logHeader + " - " + txt);
                        }
                    }
                }
                else
                {
                    // Nothing was queued, so the loop sleeps 1 ms rather than spinning.
                    Thread.Sleep(SUSPEND_THREAD_MS);
                }

            }
            Console.WriteLine($"Device connection {CommMgr} RX Thread ended.");

        }

        protected void OnLogRxMsg(Msg msg)
        {
            if (LogRxMsg != null)
            {
                // Log events use this manager as sender, unlike the connection events, which use
                // _parent.
                LogRxMsg(this, new Protocol.Msg.MsgEventArgs(msg));
            }
        }
        protected void OnLogTxMsg(Msg msg)
        {
            if (LogTxMsg != null)
            {
                LogTxMsg(this, new Protocol.Msg.MsgEventArgs(msg));
            }
        }
        #endregion
        public bool IsPortOpened
        {
            get
            {
                // If a transport exists and its CommMgr reports closed, the port counts as closed
                // whatever the status. With no transport, the status alone decides.
                if (_transport != null && !((TransportBase)_transport).CommMgr.IsOpen)
                    return false;
                return _status == Status.Opened;
            }
        }
        public ITransport Transport { get => _transport; }
        public ConnectionData ConnectionData { get => _connData; set => _connData = value; }
        public MsgQueue[] QueueRxMsg { get => _queueRxMsg; }
        /// <summary>
        /// Returns null until a transport exists; the cast requires the transport to derive from
        /// TransportBase.
        /// </summary>
        public CommMgr CommMgr 
        { 
            get
            {
                if (_transport != null)
                    return ((TransportBase)_transport).CommMgr;
                return null;
            }
        }
    }
}
