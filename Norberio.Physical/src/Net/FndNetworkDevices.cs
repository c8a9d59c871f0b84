/*
 * Provides the shared plumbing for finding devices on the network. Results are kept in a
 * dictionary keyed by IP address, and derived finders raise events when a device appears, when a
 * search ends, or when the connection state flips. NetDevFinder owns one timer whose elapse ends
 * an active search and closes the communication manager. ClosePort detaches the message handlers
 * before closing, then clears the manager and reports the finder disconnected. NetDeviceFound
 * carries what was reported for one device; only its netmask goes through the model base's Set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using Brarolio.Core.Data;
using Log.Core;
using Norberio.Common;
using Norberio.Common.Data;
using Norberio.Protocol;

namespace Norberio.Physical.Net
{
    /// <summary>
    /// Keyed by IP address, so the collection holds at most one entry per address.
    /// </summary>
    public class NetFoundDevices : Dictionary<IPAddress, NetDeviceFound> 
    {
    }

    public class EthIfDiscoveryCompletedEventArgs
    {
        public NetFoundDevices Devices { get; private set; }
        public EthIfDiscoveryCompletedEventArgs(NetFoundDevices devices)
        {
            Devices = devices;
        }
    }

    public delegate void NetDeviceFoundEventHandler(object sender, NetDeviceFoundEventArgs e);

    /// <summary>
    /// Nothing here assigns _commMgr except clearing it; ClosePort unsubscribes OxRxMsg and
    /// OnTxMsg, so those are the handlers it expects to find attached.
    /// </summary>
    public abstract class NetDevFinder
    {
        protected EthCommMgr _commMgr;
        protected bool _isSearching, _isConnected;
        /// <summary>
        /// Interval and start are left to derived classes; the elapse handler stops the timer, so
        /// it fires once per start.
        /// </summary>
        protected Timer _timer;

        public NetFoundDevices FoundDevices {get; protected set;}
        public event EventHandler SearchFinished;
        public event EventHandler ConnectionChanged;
        public event NetDeviceFoundEventHandler DeviceFoundEvent;

        public NetDevFinder()
        {
            _timer = new Timer();
            _timer.Elapsed += OnTimerElapsed;
            FoundDevices = new NetFoundDevices();
            _isConnected = false;
            _isSearching = false;
        }

        public virtual void Disconnect()
        {
            if (_commMgr != null)
                ClosePort();
        }

        /// <summary>
        /// ConnectionChanged is raised only on an actual change, so repeated Connected(false)
        /// calls, as ClosePort makes, notify at most once.
        /// </summary>
        protected void Connected(bool connected)
        {
            if (_isConnected != connected)
            {
                _isConnected = connected;
                if (ConnectionChanged != null)
                    ConnectionChanged(this, EventArgs.Empty);
            }
        }

        protected void ClosePort()
        {
            if (_commMgr != null)
            {
                try
                {
                    // To stop external events from arriving
                    _commMgr.RxMsg -= OxRxMsg;
                    _commMgr.TxMsg -= OnTxMsg;
                    // Close comm
                    _commMgr?.Close();
                }
#pragma warning disable S2486
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex);
                }
#pragma warning restore S2486
                finally
                {
                    // The finally clears the manager even when unsubscribing or Close throws, so a
                    // failed close still leaves the finder without a manager.
                    _commMgr = null;
                }
            }

            // Runs even when there was no manager, so the finder is always marked disconnected
            // afterwards.
            Connected(false);
        }

        /// <summary>
        /// Throws a plain Exception unless a manager exists and reports itself open.
        /// </summary>
        protected void VerifyConnection()
        {
            if (_commMgr != null && _commMgr.IsOpen)
            {
                return;
            }
            throw new Exception("No connection active.");
        }

        protected virtual void OxRxMsg(object sender, Msg.MsgEventArgs e)
        {
        }
        protected virtual void OnTxMsg(object sender, Msg.MsgEventArgs e)
        {
        }
        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread by default, so SearchFinished may
        /// arrive on a different thread from the one that started the search.
        /// </summary>
        protected virtual void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _timer.Stop();
            if (_isSearching)
                SearchCompleted(true);
        }

        /// <summary>
        /// Closing here neither clears _commMgr nor raises ConnectionChanged. The flag is reset
        /// before the event, so handlers already see IsSearching as false.
        /// </summary>
        protected void SearchCompleted(bool close = false)
        {
            if (close && _commMgr != null)
                _commMgr.Close();
            _isSearching = false;

            if (SearchFinished != null)
                SearchFinished(this, EventArgs.Empty);
        }

        protected void OnDeviceFound(NetDeviceFound device)
        {
            if (DeviceFoundEvent != null)
                DeviceFoundEvent(this, new NetDeviceFoundEventArgs(device));
        }

        public bool IsConnectd
        {
            get { return _isConnected; }
        }

        public bool IsSearching
        {

            get { return _isSearching; }
        }
    }

    public class NetDeviceFound : ModelBase
    {
        public event EventHandler Browsed;

        public IPAddress IP { get; set; }
        IPAddress _subnetMask;
        public IPAddress NetMask {
            get { return _subnetMask; }
            set { Set(ref _subnetMask, value); }
        }
        public IPAddress DefGateway { get; set; }
        public string MAC { get; private set; }
        public string Fw { get; set; }
        public int Port { get; private set; }
        public string Owner { get; private set; }
        public string Product { get; private set; }
        public bool IsConnected { get; private set; }
        public IPAddress IPConnected { get; set; }
        public bool IsUpgrading { get; private set; }
        public NetDeviceType EthDeviceType { get; private set; }
        public bool Dhcp { get; set; }
        public IPAddress HostIp { get; private set; }

        /// <summary>
        /// Combines MAC and port, so one MAC on two ports gives two ids; for example
        /// "00:11:22:33:44:55" and port 10001 give "00:11:22:33:44:55:10001".
        /// </summary>
        public string UniqueId => $"{MAC}:{Port}";
        

        public NetDeviceFound(IPAddress ip, IPAddress netMask, IPAddress defGateway, string mac, string fw, int port,
            string owner, string product, bool isConnected, IPAddress ipconnected, bool isUpgrading, bool dhcp,
            NetDeviceType ethDeviceType, IPAddress hostIp)
        {
            IP = ip;
            NetMask = netMask;
            DefGateway = defGateway;
            MAC = mac;
            // Only '<' and '>' are stripped, and only at the ends, so "<1.2.3>" becomes "1.2.3";
            // null or empty values are stored as given.
            if (!string.IsNullOrEmpty(fw))
            {
                char[] charsToTrim = { '<', '>' };
                fw = fw.Trim(charsToTrim);
            }
            Fw = fw;
            Port = port;
            Owner = owner;
            Product = product;
            IsConnected = isConnected;
            IPConnected = ipconnected;
            IsUpgrading = isUpgrading;
            EthDeviceType = ethDeviceType;
            Dhcp = dhcp;
            HostIp = hostIp;
        }

        /// <summary>
        /// Lets the code that browsed this device notify the subscribers of Browsed.
        /// </summary>
        public void BrowseCompleted()
        {
            if (Browsed != null)
                Browsed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nested in NetDeviceFound, so outside code refers to it as NetDeviceFound.NetDeviceType.
        /// </summary>
        public enum NetDeviceType { Unknown = 0, Tibbo = 1, Digi = 2 };
    }

    public class NetDeviceFoundEventArgs : EventArgs
    {
        public NetDeviceFound Device { get; private set; }
        public NetDeviceFoundEventArgs(NetDeviceFound DeviceFound)
        {
            Device = DeviceFound;
        }
    }


}
