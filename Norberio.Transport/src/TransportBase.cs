using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using Norberio.Physical;
using Norberio.Protocol;

namespace Norberio.Transport
{
    /// <summary>
    /// Base of the transports: owns the CommMgr, passes its events up and gives every received
    /// chunk to HandleRxMsg. Each sent message that wants an answer starts the response timer;
    /// when it runs out the message is sent again, and once CommMgr has used up its tries the
    /// Timeout event is raised.
    /// </summary>
    public abstract class TransportBase : ITransport
    {
        protected CommMgr _commMgr;
        protected readonly object _lock = new object();
        public int Instance;

        private readonly System.Timers.Timer _tmrResponse;
        private readonly ConcurrentDictionary<string, int> _eventTimeouts = new ConcurrentDictionary<string, int>();

        public event Msg.EventHandler TxMsg;
        public event Msg.EventHandler RxMsg;
        public event Msg.EventHandler Timeout;
        public event EventHandler Opened;
        public event EventHandler Closed;
        public event PropertyChangedEventHandler PropertyChanged;

        protected TransportBase(ConnectionData.ApplicationProtocol appProtocol)
        {
            AppProtocol = appProtocol;
            _tmrResponse = new System.Timers.Timer { AutoReset = false };
            _tmrResponse.Elapsed += (s, e) => OnResponseTimeout();
        }

        /// <summary>
        /// Takes the transport protocol and response timeout from connData and subscribes to the
        /// events of _commMgr, which the derived class has created.
        /// </summary>
        protected void InitCommMgr(ConnectionData connData)
        {
            TransportProtocol = connData.TransProtocol;
            RespTimeout = connData.RespTimeout;

            _commMgr.Opened += OnCommMgr_Opened;
            _commMgr.Closed += OnCommMgr_Closed;
            _commMgr.TxMsg += OnCommMgr_TxMsg;
            _commMgr.RxMsg += OnCommMgr_RxMsg;
        }

        /// <summary>
        /// Decodes a received chunk; returns true when it held at least one message.
        /// </summary>
        protected abstract bool HandleRxMsg(Msg msg);

        public abstract void Send(Msg msg, CommMgr.TxPriorityLevel priority);

        public virtual bool Open()
        {
            return _commMgr.Open();
        }

        public virtual void Close()
        {
            StopTimer();
            _commMgr.Close();
        }

        public void Flush()
        {
            _commMgr.Flush();
        }

        public void OpenCommunicationLog(string path)
        {
            _commMgr.OpenCommunicationLog(path);
        }

        public void CloseCommunicationLog()
        {
            _commMgr.CloseCommunicationLog();
        }

        /// <summary>
        /// Messages whose CommandHash is eventHash wait timeout ms for their answer instead of
        /// RespTimeout, until RestoreDefaultTimeout.
        /// </summary>
        public void SetEventTimeout(string eventHash, int timeout)
        {
            _eventTimeouts[eventHash] = timeout;
        }

        public void RestoreDefaultTimeout(int timeout)
        {
            _eventTimeouts.Clear();
            RespTimeout = timeout;
        }

        protected void StopTimer()
        {
            _tmrResponse.Stop();
        }

        protected void OnTimeout()
        {
            StopTimer();
            TimeoutCount++;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeoutCount)));
            Timeout?.Invoke(this, new Msg.MsgEventArgs(_commMgr.LastSentMsg));
        }

        private void OnResponseTimeout()
        {
            // A resend goes through OnCommMgr_TxMsg again, which restarts the timer.
            if (!_commMgr.ResendLastMsg())
                OnTimeout();
        }

        protected virtual void OnCommMgr_Opened(object sender, EventArgs e)
        {
            Opened?.Invoke(this, e);
        }

        protected virtual void OnCommMgr_Closed(object sender, EventArgs e)
        {
            StopTimer();
            Closed?.Invoke(this, e);
        }

        /// <summary>
        /// CommandHash of a sent message, to find its SetEventTimeout value; a transport that sends
        /// packets decodes the packet back.
        /// </summary>
        protected virtual string CommandHashOf(Msg msg)
        {
            return (msg as NetMsg)?.CommandHash;
        }

        private void OnCommMgr_TxMsg(object sender, Msg.MsgEventArgs e)
        {
            Msg msg = e.Message;
            // Same rule as CommMgr.Send: raw messages and those without a response hold no slot.
            if (msg.ResponseRequired && !(msg is RawMsg))
            {
                int timeout;
                string hash = CommandHashOf(msg);
                if (hash == null || !_eventTimeouts.TryGetValue(hash, out timeout))
                    timeout = RespTimeout;
                _tmrResponse.Stop();
                _tmrResponse.Interval = timeout;
                _tmrResponse.Start();
            }
            TxMsg?.Invoke(this, e);
        }

        private void OnCommMgr_RxMsg(object sender, Msg.MsgEventArgs e)
        {
            if (HandleRxMsg(e.Message))
                RxMsg?.Invoke(this, e);
        }

        public CommMgr CommMgr
        {
            get { return _commMgr; }
        }

        public ConnectionData.TransportProtocol TransportProtocol { get; protected set; }

        public ConnectionData.ApplicationProtocol AppProtocol { get; set; }

        /// <summary>
        /// Received application messages are put here by HandleRxMsg.
        /// </summary>
        public MsgQueue[] RxMsgQueue { get; set; }

        public MsgQueue TxMsgQueue { protected get; set; }

        public int RespTimeout { get; set; }

        /// <summary>
        /// How many times CommMgr sends a message before a timeout is raised.
        /// </summary>
        public int MaxTries
        {
            get { return _commMgr.SendMaxTries; }
            set { _commMgr.SendMaxTries = value; }
        }

        public int TimeoutCount { get; private set; }
    }
}
