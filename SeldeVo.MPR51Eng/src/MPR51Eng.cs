/*
 * Models the device as a whole on top of a DeviceConnectionMgr. The connection manager owns the
 * transport and raises open, close and receive events. This class forwards those events to a
 * single TIProc main processor, which receives every incoming message and a Sender while the link
 * is open. The processor's browse completion is reported through OnBrowseCompleted. The
 * IDeviceConnection members mostly pass straight through to the connection manager or its
 * transport.
 */
using System;
using SeldeVo;
using Protocol = Norberio.Protocol;
using Norberio.Physical;
using Norberio.Protocol;
using Norberio.Transport;

namespace SeldeVo.MPR51Eng
{
    public class MPR51Eng : WDevice, IDeviceConnection
    {
        /// <summary>
        /// Plain data holder for two frequencies in MHz and three texts, filled only through the
        /// constructor.
        /// </summary>
        public class AntennaSuggestionData
        {
            public ushort freq1MHz;
            public ushort freq2MHz;

            public string SuggestionText1;
            public string SuggestionText2;
            public string SuggestionText3;

            public AntennaSuggestionData(ushort freq1MHz, ushort freq2MHz, string str1, string str2, string str3)
            {
                this.freq1MHz = freq1MHz;
                this.freq2MHz = freq2MHz;

                this.SuggestionText1 = str1;
                this.SuggestionText2 = str2;
                this.SuggestionText3 = str3;
            }
        }

        /// <summary>
        /// Created in the constructor and never replaced, so every connection member below acts on
        /// this same instance.
        /// </summary>
        private DeviceConnectionMgr _devConnMgr;

        /// <summary>
        /// The connection events are subscribed before the processor exists. Any event raised
        /// before _mainProc is assigned would reach a null processor, so the manager must not
        /// connect during construction.
        /// </summary>
        public MPR51Eng() : base()
        {
            _devConnMgr = new DeviceConnectionMgr(this);

            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // The processor is added to ListChMemProc after InitMainProcessor, so whatever that
            // list drives sees an initialised processor.
            _mainProc = new TIProc(this);
            _mainProc.BrowseCompleted += OnProcessorBrowseCompleted;
            InitMainProcessor();
            ListChMemProc.Add(_mainProc);

            _family = Family.NET;
        }

        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // A new Sender is built around the transport on every open, and the processor can send
            // commands only from then on. The cast throws InvalidCastException if the transport
            // does not implement ISender.
            _mainProc.Sender = new Norberio.Transport.Sender((ISender)_devConnMgr.Transport);

            if (ConnectionOpened != null)
            {
                ConnectionOpened(sender, e);
            }
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // Clearing the Sender on close keeps the processor from holding a sender for a closed
            // link until the next open supplies a fresh one.
            _mainProc.Sender = null;

            if (ConnectionClosed != null)
            {
                ConnectionClosed(sender, e);
            }
        }

        /// <summary>
        /// Every received message goes to the main processor without filtering; address checks
        /// happen further down, for example in Rx.HandleRxMsg.
        /// </summary>
        protected void OnRxMsg(object sender, Protocol.Msg.MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnProcessorBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        #region Interface IDeviceConnection

        public event EventHandler ConnectionOpened;
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// Handlers are attached directly to the manager's CommunicationTimeout event, so removing
        /// one here detaches it from the manager.
        /// </summary>
        public event Protocol.Msg.EventHandler Timeout
        {
            add { _devConnMgr.CommunicationTimeout += value; }
            remove { _devConnMgr.CommunicationTimeout -= value; }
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

        /// <summary>
        /// An opened device goes through CloseCommunication; only when IsOpened is false is the
        /// connection manager told to disconnect directly.
        /// </summary>
        public void Disconnect()
        {
            if (IsOpened)
            {
                CloseCommunication();
            }
            else
            {
                _devConnMgr.Disconnect();
            }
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
            get
            {
                return _devConnMgr.ConnectionData;
            }
            set
            {
                _devConnMgr.ConnectionData = value;
            }
        }

        public DeviceConnectionMgr DevConnMgr
        {
            get { return _devConnMgr; }
        }

        /// <summary>
        /// Reads and writes go straight to the current transport's RespTimeout, so a value set here
        /// is lost if the manager's Transport object is replaced.
        /// </summary>
        public int CommunicationTimeout
        {
            get => _devConnMgr.Transport.RespTimeout;
            set => _devConnMgr.Transport.RespTimeout = value;
        }

        public int MaxTries
        {
            get => _devConnMgr.Transport.MaxTries;
            set => _devConnMgr.Transport.MaxTries = value;
        }

        /// <summary>
        /// Returns the manager's current transport object as it is at the time of the call.
        /// </summary>
        public ITransport Transport
        {
            get { return (_devConnMgr.Transport); }
        }
        #endregion
    }
}
