/*
 * Models a device that sends all link handling through a DeviceConnectionMgr and all protocol work
 * through a Concentrator that acts as main processor. The constructor wires the manager's open,
 * close and receive events to handlers. These give the processor a Sender while the link is up,
 * clear it on close, and pass each received message to it. The open and close events are then
 * raised again for subscribers of this class. The connection members hide the base members with
 * new and forward to the manager or its transport.
 */
using System;

using Norberio.Physical;

using MsgEventArgs = Norberio.Protocol.Msg.MsgEventArgs;

using Common = Norberio.Common;
using Transport = Norberio.Transport;
using Protocol = Norberio.Protocol;
using Digi = Norberio.Digi;

namespace SeldeVo.MRK920
{
    public class MRK920 : WDevice, IDeviceConnection, INetIfSupported
    {
        public const int RX_NUM = 8;

        private DeviceConnectionMgr _devConnMgr;
        public UpgradeMgr UpgradeMgr { get; private set; }

        public MRK920()
        {
            // Handlers are attached in the constructor, before any Connect call, so the first open
            // event already reaches OnConnectionOpened.
            _devConnMgr = new DeviceConnectionMgr(this, 30);
            _devConnMgr.ConnectionOpened += OnConnectionOpened;
            _devConnMgr.ConnectionClosed += OnConnectionClosed;
            _devConnMgr.RxMsg += OnRxMsg;

            // _mainProc is assigned before InitMainProcessor runs and before UpgradeMgr is built;
            // UpgradeMgr and GetReceiver both cast this same instance to Concentrator.
            _mainProc = new Concentrator(this);
            _mainProc.BrowseCompleted += OnMainProcBrowseCompleted;
            InitMainProcessor();
            UpgradeMgr = new UpgradeMgr((Concentrator)_mainProc);
            _family = Family.MRK;
        }

        ~MRK920()
        {
        }


        #region events
        private void OnConnectionOpened(object sender, EventArgs e)
        {
            // A new Sender over the manager's current transport is built on every open event, so
            // the processor always sends through the link that has just opened.
            _mainProc.Sender = new Norberio.Transport.Sender(_devConnMgr.Transport);
            ConnectionOpened?.Invoke(sender, e);
        }

        private void OnConnectionClosed(object sender, EventArgs e)
        {
            // After close the processor has no Sender until the next open event.
            _mainProc.Sender = null;
            ConnectionClosed?.Invoke(sender, e);
        }

        protected void OnRxMsg(object sender, MsgEventArgs e)
        {
            _mainProc.HandleRxMsg(e.Message);
        }

        private void OnMainProcBrowseCompleted(object sender, EventArgs e)
        {
            OnBrowseCompleted();
        }

        #endregion

        public new event EventHandler ConnectionOpened;
        public new event EventHandler ConnectionClosed;
        /// <summary>
        /// Timeout has no backing field: each subscription is added to or removed from the
        /// manager's CommunicationTimeout event.
        /// </summary>
        public new event Protocol.Msg.EventHandler Timeout
        {
            add
            {
                _devConnMgr.CommunicationTimeout += value;
            }
            remove
            {
                _devConnMgr.CommunicationTimeout -= value;
            }
        }

        public override bool IsPortOpened { get { return _devConnMgr.IsPortOpened; } }
        public new bool Connect(ConnectionData connData)
        {
            return _devConnMgr.Connect(connData);
        }
        public new bool Reconnect()
        {
            return _devConnMgr.Reconnect();
        }
        public new void Disconnect()
        {
            // When communication is open, only CloseCommunication runs and the manager's
            // Disconnect is skipped; otherwise the manager disconnects directly.
            if (IsOpened)
            {
                CloseCommunication();
                return;
            }
            _devConnMgr.Disconnect();
        }
        public new void FlushConnection()
        {
            _devConnMgr.FlushConnection();
        }
        public new void OpenCommunicationLog(string path)
        {
            _devConnMgr.OpenCommunicationLog(path);
        }
        public new void CloseCommunicationLog()
        {
            _devConnMgr.CloseCommunicationLog();
        }
        public new ConnectionData ConnectionData { get { return _devConnMgr.ConnectionData; } set { _devConnMgr.ConnectionData = value; } }
        public new DeviceConnectionMgr DevConnMgr { get { return _devConnMgr; } }
        /// <summary>
        /// Reads and writes go straight to the manager's transport, so nothing is cached in this
        /// class.
        /// </summary>
        public new int CommunicationTimeout 
        {
            get { return _devConnMgr.Transport.RespTimeout; }
            set 
            { 
                _devConnMgr.Transport.RespTimeout = value;
            }
        }
        public new int MaxTries { get { return _devConnMgr.Transport.MaxTries; } set { _devConnMgr.Transport.MaxTries = value; } }
        public new Transport.ITransport Transport { get { return _devConnMgr.Transport; } }

        /// <summary>
        /// Maps a band letter to Band; the match is case-sensitive, so 'l' or any unlisted
        /// character gives Band.Invalid.
        /// </summary>
        internal static Band GetBand(char ch)
        {
            Band band = Band.Invalid;
            switch (ch)
            {
                case 'L':
                    band = Band.L;
                    break;
                case 'H':
                    band = Band.H;
                    break;
                case 'M':
                    band = Band.M;
                    break;
                case 'S':
                    band = Band.S;
                    break;
                case 'I':
                    band = Band.I;
                    break;
                default:
                    break;
            }
            return band;
        }

        #region Specific
        public Rx GetReceiver(int index)
        {
            // Indexes of 8 or more return null without touching Receivers; any smaller index goes
            // straight to the Concentrator's Receivers collection.
            if(index < RX_NUM)
            {
                return ((Concentrator)_mainProc).Receivers[index];
            }
            return null;
        }

        public INetIfDevice GetNetIfDevice
        {
            get
            {
                // Each read of this property builds a new DigiMgr, so callers get a separate
                // instance every time.
                return new Norberio.Digi.DigiMgr();
            }
        }
        #endregion
    }
}
