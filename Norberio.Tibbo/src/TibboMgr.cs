/*
 * Drives discovery, configuration and firmware upload of network devices over UDP, sending from
 * local port 65534 to remote port 65535, either to one address or to the broadcast address. Every
 * outgoing command goes through SendMsg, SendMsgNoQueue or SendCmd_UploadBlock, and each of them
 * records the command in _lastTxMsg. Replies reach OxRxMsg, and HandleRx reads each one against
 * that last command rather than by its own content; it then updates the shared DeviceData and
 * raises DataChanged or ErrorResp. While a browse runs, HandleRx passes the answered command to
 * DoNextBrowsingAction, which picks the next request, so a browse is a chain of request/reply
 * steps over the devices queued in EchoDevices. A response timer is started on each transmit and
 * stopped on each reply, and calls ContinueSend when no reply arrives in time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using Norberio.Common;
using Norberio.Physical;
using Norberio.Physical.Net;
using Norberio.Protocol;

using Norberio.Tibbo.Properties;
using SeldeVo;
using System.Timers;

namespace Norberio.Tibbo
{
    /// <summary>
    /// Holds one comm manager (_commMgr, from the base class) at a time. Search, Connect, Browse
    /// and the immediate IP assignment each call Disconnect and build a new manager, so
    /// _browseMode, _lastTxMsg and EchoDevices always belong to whichever session is current.
    /// </summary>
    public class TibboMgr : NetDevFinder, INetIfDevice
    {
        /// <summary>
        /// Text that IsFwUpgradeRequired looks for as a substring when a version string has no "ds"
        /// in it; for example "3.71b" matches.
        /// </summary>
        public const string TIBBO_FW_TO_UPGRADE = @"3.71";

        /// <summary>
        /// Remote port for every manager created here; the local port below is assigned right after
        /// construction and before Open each time.
        /// </summary>
        public const int UDP_REMOTE_PORT = 65535;
        private const int UDP_LOCAL_PORT = 65534;

        /// <summary>
        /// Address Search(timeout, localIP) sends the echo to; the broadcast address unless set
        /// otherwise.
        /// </summary>
        public static string BroadcastAddress { get; set; } = IPAddress.Broadcast.ToString();

        #region Types

        /// <summary>
        /// Single record of the device that answered most recently. FoundNewDevice and HandleRx
        /// overwrite its fields as replies arrive, so during a broadcast browse over several
        /// devices it holds values from whichever device replied last.
        /// </summary>
        public class DeviceData
        {
            public string Owner { get; set; }
            public string Device { get; set; }
            public string MAC { get; set; }
            public string Fw { get; set; }
            public bool UseDhcp { get; set; }
            public IPAddress IP { get; set; }
            public int Port { get; set; }
            public IPAddress DeafultGatway { get; set; }
            public IPAddress SubnetMask { get; set; }
            /// <summary>
            /// Set only from the first '/'-separated field of a STATUS reply whose sender matches
            /// IP; the outer IP property returns this value rather than IP.
            /// </summary>
            public IPAddress IPConnected { get; set; }
            /// <summary>
            /// These two flags come from the first and second characters of the echo's third field:
            /// 'L' for the loader and 'U' for programming.
            /// </summary>
            public bool IsNetProgrammingRunning { get; set; }
            public bool IsNetLoaderRunning { get; set; }
            /// <summary>
            /// Parsed from an upload reply as Data[1] * 256 + Data[2], and set back to 0 by a
            /// RESET_UPLOAD_PROCESS reply.
            /// </summary>
            public ushort IndexDataBlock {get;set;}
        }

        /// <summary>
        /// Carries the command that was answered and the parameters it was sent with, for example
        /// GET_SETTINGS with "NM", so a handler can read the matching field from Data.
        /// </summary>
        public class DataChangedEventArgs : EventArgs
        {
            public TibboTxMsg.Cmd Cmd { get; private set; }
            public string SettingsID { get; private set; }

            public DataChangedEventArgs(TibboTxMsg.Cmd cmd, string settingsID)
            {
                this.Cmd = cmd;
                this.SettingsID = settingsID;
            }
        }

        /// <summary>
        /// Pairs a failed reply with the command it was taken to answer, which is always the last
        /// one sent.
        /// </summary>
        public class ErrorRespEventArgs : EventArgs
        {
            public TibboTxMsg TxMSg { get; private set; }
            public TibboRxMsg RxMg { get; private set; }

            public ErrorRespEventArgs(TibboTxMsg txMsg, TibboRxMsg rxMsg)
            {
                this.TxMSg = txMsg;
                this.RxMg = rxMsg;
            }
        }

        public delegate void DataChangedEventhandler(object sender, DataChangedEventArgs e);
        public delegate void ErrorRespEventhandler(object sender, ErrorRespEventArgs e);

        #endregion

        #region Events

        /// <summary>
        /// Raised by OnDataChanged from inside reply handling, after Data has been updated and
        /// before the next browse step is sent.
        /// </summary>
        public event DataChangedEventhandler DataChanged;
        /// <summary>
        /// Raised for every non-OK reply except an InvalidCrC reply to REBOOT.
        /// </summary>
        public event ErrorRespEventhandler ErrorResp;

        /// <summary>
        /// Raised when a browse chain sets done, before any logout or SearchCompleted call.
        /// </summary>
        public event EventHandler ConnectionBrowseEnd;

        #endregion

        #region Fields

        private DeviceData _deviceData;
        /// <summary>
        /// MAC passed to Browse; an empty string means browse whatever is queued or found. Browse
        /// reads its Length, and FoundNewDevice compares incoming echoes against it.
        /// </summary>
        private string _macFilter;
        /// <summary>
        /// Starts empty and changes only in SendCmd_BroadcastLogin. The browse chain and the
        /// broadcast logout reuse whatever was stored there.
        /// </summary>
        private string _passWord = "";

        #endregion

        #region Browse

        /// <summary>
        /// Picks the chain DoNextBrowsingAction runs. Full reads firmware, subnet mask, gateway and
        /// DHCP, plus the MAC on a direct connection. FullIpConn adds IP and STATUS in broadcast so
        /// IPConnected gets filled, and FwVer reads only the firmware. None stops
        /// DoNextBrowsingAction at its first check.
        /// </summary>
        public enum BrowsingMode
        {
            None,
            Full,
            FwVer,
            FullIpConn,
            FwVerIpConn
        }

        private BrowsingMode _browseMode;
        /// <summary>
        /// When true, the end of the chain logs out in the Full modes and reports the search as
        /// completed; it is set again on each Browse call.
        /// </summary>
        private bool _disconnectAtEnd;
        #endregion

        #region Response Timer

        /// <summary>
        /// Watchdog for replies: OnTxMsg starts it, HandleRx stops it, and if it elapses first the
        /// tick handler calls ContinueSend. Its Interval is 200 ms from the constructor; Browse
        /// raises it to 1000 ms when it must search first, and no code here sets it back.
        /// </summary>
        private System.Timers.Timer _tmrCommandResponse;
        /// <summary>
        /// The command every reply is interpreted against. HandleRx drops any reply that arrives
        /// while it is null.
        /// </summary>
        private TibboTxMsg _lastTxMsg { get; set; }

        #endregion


        private List<TibboTxMsg> _txMsgList;

        /// <summary>
        /// Sets up empty state and the response timer. The timer is only wired here and does not
        /// run until StartTimer or Browse starts it.
        /// </summary>
        public TibboMgr() : base()
        {
            _txMsgList = new List<TibboTxMsg>();

            _deviceData = new DeviceData();
            EchoDevices = new Dictionary<string, NetDeviceFound>();
            EditableParmeters = EditableParmeters.NONE;
            IsRebootRequired = true;
            AssignIpOnlyInBroadcast = false;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick can run at
            // the same time as reply handling; StartTimer and StopTimer lock on this object around
            // their changes.
            _tmrCommandResponse = new System.Timers.Timer()
            {
                Interval = 200
            };
            _tmrCommandResponse.Elapsed += this.OnCommandResponseTimer_Tick;


        }

        /// <summary>
        /// Broadcast discovery. It opens a manager to BroadcastAddress, clears both device
        /// collections and the browse mode, sends ECHO three times, and starts the base timer with
        /// timeout in milliseconds. Replies arrive through OxRxMsg and are collected by
        /// FoundNewDevice. If Open returns false, nothing is sent and the timer is not started.
        /// </summary>
        public void Search(int timeout, IPAddress localIP)
        {
            Disconnect();

            // Uses BroadcastAddress rather than the fixed broadcast address, so BroadcastConnected
            // is false for this manager when the property has been changed.
            _commMgr = new EthCommMgr(IPAddress.Parse(BroadcastAddress), localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);

            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;

            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            if (_commMgr.Open())
            {
                _isSearching = true;
                EchoDevices.Clear();
                FoundDevices.Clear();
                _browseMode = BrowsingMode.None;

                // Three echoes are sent 125 ms and then 250 ms apart, so the call blocks the
                // caller for about 375 ms before the timer starts.
                SendMsgNoQueue(TibboTxMsg.Cmd.ECHO,"");
                Thread.Sleep(125);
                SendMsgNoQueue(TibboTxMsg.Cmd.ECHO,"");
                Thread.Sleep(250);
                SendMsgNoQueue(TibboTxMsg.Cmd.ECHO, "");

                // timeout is taken as milliseconds here, unlike the overload below.
                _timer.Interval = timeout;
                _timer.Start();
            }
        }

        /// <summary>
        /// Targets one address, with timeout in seconds: 2.5 becomes 2500 ms. Instead of repeated
        /// echoes it sends SELECT_IN_BROADCAST_MODE with empty parameters and then one ECHO, both
        /// outside the queue.
        /// </summary>
        public void Search(double timeout, IPAddress remoteIP, IPAddress localIP)
        {
            Disconnect();

            _commMgr = new EthCommMgr(remoteIP, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, true);

            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;

            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            if (_commMgr.Open())
            {
                _isSearching = true;
                EchoDevices.Clear();
                FoundDevices.Clear();
                _browseMode = BrowsingMode.None;


                SendMsgNoQueue(TibboTxMsg.Cmd.SELECT_IN_BROADCAST_MODE);
                SendMsgNoQueue(TibboTxMsg.Cmd.ECHO);
                _timer.Interval = timeout * 1000;
                _timer.Start();
            }
        }

        /// <summary>
        /// Opens a session to one device or, given a MAC, selects that device. Without a MAC it
        /// sends LOGIN right away. With a MAC the SELECT reply is handled in HandleRx, which sends
        /// the broadcast login because _browseMode is None. Exceptions are logged and then rethrown
        /// to the caller.
        /// </summary>
        public void Connect(IPAddress remoteIP, IPAddress localIP, string mac = null)
        {
            Disconnect();

            _browseMode = BrowsingMode.None;

            _commMgr = new EthCommMgr(remoteIP, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, (remoteIP.ToString() != IPAddress.Broadcast.ToString()));

            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;

            _commMgr.IpLocalPort = UDP_LOCAL_PORT;

            try
            {
                if (_commMgr.Open())
                {
                    if (mac != null)
                    {
                        this.SendCmd_SelectBroadcast(mac);
                    }
                    else
                    {
                        this.SendCmd_Login(_passWord);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.TraceException(ex, "");
                throw ex;
            }
        }

        /// <summary>
        /// Unsubscribes from the current manager before the base class tears it down, so late
        /// transmit or receive events from the old manager no longer reach OnTxMsg or OxRxMsg.
        /// </summary>
        public override void Disconnect()
        {
            if (_commMgr != null)
            {
                _commMgr.RxMsg -= OxRxMsg;
                _commMgr.TxMsg -= OnTxMsg;
            }

            base.Disconnect();
        }

        /// <summary>
        /// Starts a browse chain and returns true once its first command has been sent. It returns
        /// false for BrowsingMode.None, when Open fails, or when an exception is caught and logged;
        /// Dictionary.Add with a MAC already queued in EchoDevices is one such case. The rest of
        /// the chain runs one reply at a time from HandleRx through DoNextBrowsingAction.
        /// </summary>
        public bool Browse(BrowsingMode browseMode, IPAddress remoteIP, IPAddress localIP, string mac = "", bool disconnectAtEnd = false)
        {
            if (browseMode == BrowsingMode.None)
                return false;

            // Removes the old manager's handlers before a new manager is attached.
            Disconnect();

            // Cleared before the first browse command is recorded, so HandleRx drops any reply
            // that arrives in between.
            _lastTxMsg = null;


            _commMgr = new EthCommMgr(remoteIP, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, (remoteIP.ToString() != IPAddress.Broadcast.ToString()));

            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;

            _commMgr.IpLocalPort = UDP_LOCAL_PORT;


            try
            {
                if (_commMgr.Open())
                {



                    _macFilter = mac;
                    _disconnectAtEnd = disconnectAtEnd;

                    if (remoteIP.ToString() == IPAddress.Broadcast.ToString())
                    {
                        //---------------
                        // *** BROADCAST MODE ***
                        //---------------

                        _browseMode = browseMode;

                        // if the echoDevices collection is empty (the search is not done)
                        // or the user has specified a mac address filter


                        if (this.EchoDevices.Count == 0)
                        {
                            // With no queued devices and no filter, an echo is sent first.
                            // FoundNewDevice queues each echo reply, and the ECHO step of
                            // DoNextBrowsingAction then selects the first queued MAC.
                            if (_macFilter.Length == 0)
                            {
                                // we need to perfomr a search

                                this._isSearching = true;
                                this.SendMsgNoQueue(TibboTxMsg.Cmd.ECHO);


                                // The 1000 ms interval stays in force for later commands too,
                                // since only the constructor sets 200 ms.
                                _tmrCommandResponse.Interval = 1000;
                                _tmrCommandResponse.Start();
                            }
                            else
                            {
                                // in this case the mac is the mac passed as filter to the Browse method
                                this.EchoDevices.Add(_macFilter, null);
                                // The null value marks a MAC queued by filter instead of by an
                                // echo; the firmware copies in DoNextBrowsingAction skip such
                                // entries.
                                this.SendCmd_SelectBroadcast(_macFilter);
                            }
                        }
                        else
                        {
                            // Search has already performed
                            // get the first device from EchoDevice collection
                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                            {
                                // Reuses devices queued by an earlier Search. Only the first entry
                                // the enumeration yields is selected; the chain reaches the others
                                // by removing each finished entry and selecting the next.
                                this.SendCmd_SelectBroadcast(pair.Key); // the key is the MAC address
                                break;
                            }
                        }


                    }
                    else
                    {
                        //---------------
                        // *** SINGLE MODE ***
                        //---------------

                        _browseMode = browseMode;

                        // Direct connection without a filter: the Full modes log in first, while
                        // the FwVer modes mark the base as connected and read the firmware
                        // straight away.
                        if (_macFilter.Length == 0)
                        {
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                case BrowsingMode.FullIpConn:
                                    this.SendCmd_Login(_passWord);
                                    break;
                                case BrowsingMode.FwVer:
                                    base.Connected(true);
                                    this.SendCmd_ReadFw();
                                    break;
                                case BrowsingMode.FwVerIpConn:
                                    base.Connected(true);
                                    this.SendCmd_ReadFw();
                                    break;
                            }
                        }
                        else
                        {
                            // With a filter the device is selected by MAC even on a unicast
                            // manager, and the chain continues from the SELECT reply.
                            this.EchoDevices.Add(_macFilter, null);
                            this.SendCmd_SelectBroadcast(_macFilter);
                        }
                    }

                    return true;
                }
            }
            catch (Exception exc)
            {
                Common.Log.TraceException(exc);
            }

            return false;
        }

        // after the search closes it and restore the connection 
        // in the way the user requested in the Browse method
        private void BrowseAfterSearch(BrowsingMode mode, string mac)
        {
            // Reopens a browse on the same remote and local addresses with disconnectAtEnd forced
            // to true. If no manager exists there is nothing to browse, so the search is reported
            // complete with true.
            try
            {
                if (_commMgr != null)
                {
                    Browse(mode, _commMgr.RemoteIP, _commMgr.LocalIP, mac, true);
                }
                else
                {
                    SearchCompleted(true);
                }
            }
            catch (Exception exc)
            {
                Common.Log.TraceException(exc);
            }

        }

        /// <summary>
        /// State machine of a browse. From the command just answered (and, for GET_SETTINGS, which
        /// setting was read), it sends the next command or sets done. Devices are handled in
        /// EchoDevices order: an entry is removed when its last step finishes, and the next MAC is
        /// selected, which restarts the chain for that device. HandleRx calls it after OK and error
        /// replies alike, so a failed step still moves on.
        /// </summary>
        private void DoNextBrowsingAction(TibboTxMsg.Cmd CmdCode, string txparameters, TibboRxMsg msg)
        {
            if (_browseMode == BrowsingMode.None)
                return;

            bool done = false;
            NetDeviceFound lastBrowsedDevice = null;

            // Broadcast Full example: SELECT reply → broadcast LOGIN → firmware → NM → GI → DH,
            // where DH removes the device and selects the next one. FullIpConn goes on from DH to
            // IP and then STATUS. On a direct connection, Full runs LOGIN → firmware → FE → NM →
            // GI → DH.
            switch (CmdCode)
            {
                // 1.) The broswing if/flow always starts from the ECHO command
                case TibboTxMsg.Cmd.ECHO:
                    // An echo that queued nothing ends the browse at once.
                    if (this.EchoDevices.Count == 0)
                        done = true;
                    else
                    {
                        foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                        {
                            this.SendCmd_SelectBroadcast(pair.Key);
                            break;
                        }
                    }
                    break;


                case TibboTxMsg.Cmd.STATUS:
                    {
                        switch (_browseMode)
                        {
                            case BrowsingMode.FullIpConn:
                                {
                                    // In broadcast, only a STATUS reply from the address stored in
                                    // Data.IP moves the chain; a reply from any other address
                                    // leaves it waiting without sending anything.
                                    if (this.BroadcastConnected)
                                    {
                                        if (this._deviceData.IP != null && msg.IP.ToString() == this._deviceData.IP.ToString())
                                        {

                                            // The removed entry goes into lastBrowsedDevice, so
                                            // BrowseCompleted is called on it after the switch.
                                            if (this.EchoDevices.Count > 0)
                                            {
                                                string mac = "";
                                                foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                                {
                                                    mac = pair.Key;
                                                    lastBrowsedDevice = pair.Value;
                                                    break;
                                                }

                                                if (mac != "")
                                                    this.EchoDevices.Remove(mac);
                                            }

                                            if (this.EchoDevices.Count > 0)
                                            {
                                                foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                                {
                                                    this.SendCmd_SelectBroadcast(pair.Key);
                                                    break;
                                                }
                                            }
                                            else
                                                done = true;
                                        }
                                    }
                                    else
                                    {
                                        // On a direct connection any STATUS reply removes the
                                        // first queued entry, with no address check, and moves on.
                                        if (this.EchoDevices.Count > 0)
                                        {

                                            string mac = "";
                                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                            {
                                                mac = pair.Key;
                                                break;
                                            }
                                            // verify that the mac address that we are using is by the one found in the EchoDevice Collection
                                            // or if a specific device mac has been passed to the Broswe method when
                                            if (mac != "")
                                                this.EchoDevices.Remove(mac);
                                        }
                                        // now lets check if another device has been found int the EchoCollection

                                        if (this.EchoDevices.Count > 0)
                                        {
                                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                            {
                                                this.SendCmd_SelectBroadcast(pair.Key);
                                                break;
                                            }
                                        }
                                        else
                                            done = true;
                                    }
                                    break;
                                }
                            case BrowsingMode.FwVerIpConn:
                                {
                                    // Same address check as in FullIpConn. The connected IP that
                                    // HandleRx just stored is copied onto the queued device before
                                    // it is removed; when the check fails, nothing is sent and
                                    // done stays false.
                                    if (this.BroadcastConnected && this._deviceData.IP != null && msg.IP.ToString() == this._deviceData.IP.ToString())
                                    {
                                        if (this.EchoDevices.Count > 0)
                                        {
                                            string mac = "";
                                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                            {
                                                pair.Value.IPConnected = this._deviceData.IPConnected;
                                                mac = pair.Key;
                                                lastBrowsedDevice = pair.Value;
                                                break;
                                            }

                                            if (mac != "")
                                                this.EchoDevices.Remove(mac);
                                        }

                                        if (this.EchoDevices.Count > 0)
                                        {
                                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                            {
                                                this.SendCmd_SelectBroadcast(pair.Key);
                                                break;
                                            }
                                        }
                                        else
                                            done = true;
                                    }
                                    break;
                                }
                            // Full and FwVer browses end on any STATUS reply.
                            default:
                                done = true;
                                break;
                        }
                    }
                    break;

                // The Full modes continue with the subnet mask in broadcast. On a direct
                // connection they first read the MAC and reach the subnet mask through the FE
                // step.
                case TibboTxMsg.Cmd.GET_FW_VER:
                    switch (_browseMode)
                    {
                        case BrowsingMode.Full:
                        case BrowsingMode.FullIpConn:
                            if (this.BroadcastConnected)
                            {
                                this.SendCmd_ReadBroadcastSubnetMask();
                            }
                            else
                            {
                                base.Connected(true);
                                this.SendCmd_ReadMac();
                            }
                            break;
                        // In broadcast, the firmware HandleRx just stored is copied to the first
                        // queued device, null filter entries are skipped, the entry is removed,
                        // and the next MAC is selected. On a direct connection the single firmware
                        // read ends the browse.
                        case BrowsingMode.FwVer:
                            if (this.BroadcastConnected)
                            {
                                if (this.EchoDevices.Count > 0)
                                {

                                    string mac = "";
                                    foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                    {
                                        if(pair.Value != null)
                                        {
                                            pair.Value.Fw = this._deviceData.Fw;
                                        }
                                        mac = pair.Key;
                                        
                                        break;
                                    }
                                    // verify that the mac address that we are using is by the one found in the EchoDevice Collection
                                    // or if a specific device mac has been passed to the Browse method when
                                    if (mac != "")
                                        this.EchoDevices.Remove(mac);
                                }
                                // now lets check if another device has been found int the EchoCollection
                                if (this.EchoDevices.Count > 0)
                                {
                                    foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                    {
                                        this.SendCmd_SelectBroadcast(pair.Key);
                                        break;
                                    }
                                }
                                else
                                    done = true;
                            }
                            else
                                done = true;
                            break;

                        // Handled the same way as FwVer.
                        case BrowsingMode.FwVerIpConn:
                            if (this.BroadcastConnected)
                            {
                                if (this.EchoDevices.Count > 0)
                                {
                                    string mac = "";
                                    foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                    {
                                        if(pair.Value != null)
                                        {
                                            pair.Value.Fw = this._deviceData.Fw;
                                        }
                                        mac = pair.Key;
                                        
                                        break;
                                    }

                                    // verify that the mac address that we are using is by the one found in the EchoDevice Collection
                                    // or if a specific device mac has been passed to the Browse method when
                                    if (mac != "")
                                        this.EchoDevices.Remove(mac);
                                }
                                // now lets check if another device has been found int the EchoCollection
                                if (this.EchoDevices.Count > 0)
                                {
                                    foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                    {
                                        this.SendCmd_SelectBroadcast(pair.Key);
                                        break;
                                    }
                                }
                                else
                                    done = true;
                            }
                            else
                                done = true;
                            break;
                    }
                    break;

                // 2.) if the broadcast has been succed we can Select Broadcast Mode to comunicate with the device in broadcast
                // the next command will be the broadcast login  
                case TibboTxMsg.Cmd.SELECT_IN_BROADCAST_MODE:
                    // For the Full modes, a SELECT reply outside broadcast skips the login and
                    // reads the firmware through the queue.
                    switch (_browseMode)
                    {
                        case BrowsingMode.Full:
                        case BrowsingMode.FullIpConn:
                            if (this.BroadcastConnected)
                            {
                                this.SendCmd_BroadcastLogin(_passWord);
                            }
                            else
                            {
                                base.Connected(true);
                                this.SendCmd_ReadFw();
                            }
                            break;
                        // The FwVer modes need no login: in broadcast they read the firmware
                        // straight after selection, and outside broadcast nothing further is sent.
                        case BrowsingMode.FwVer:
                            if (this.BroadcastConnected)
                            {
                                base.Connected(true);
                                this.SendCmd_ReadBroadcastReadFw();
                            }
                            break;
                        case BrowsingMode.FwVerIpConn:
                            if (this.BroadcastConnected)
                            {
                                base.Connected(true);
                                this.SendCmd_ReadBroadcastReadFw();
                            }
                            break;
                    }
                    break;

                // 3.) Perform the Login Command: this command must be sent both in Broadcast Mode and Connected EthernetMode
                // Next Step is read the Firmware Version of the device
                case TibboTxMsg.Cmd.LOGIN:
                    // LOGIN marks the base as connected in every mode. The FwVer modes finish
                    // here, since their firmware read came before the login.
                    base.Connected(true);

                    switch (_browseMode)
                    {
                        case BrowsingMode.Full:
                        case BrowsingMode.FullIpConn:
                            // in broadcast the ip command has already been operated previously
                            if (this.BroadcastConnected)
                            {
                                this.SendCmd_ReadBroadcastReadFw();
                            }
                            else
                            {
                                this.SendCmd_ReadFw();
                            }
                            break;

                        case BrowsingMode.FwVer:
                            done = true;
                            break;

                        case BrowsingMode.FwVerIpConn:
                            done = true;
                            break;
                    }
                    break;




                // Setting reads are told apart by the parameters the request was sent with.
                // HandleRx passes them in after stripping any '|' suffix in broadcast.
                case TibboTxMsg.Cmd.GET_SETTINGS:
                    switch (txparameters)
                    {
                        // FE is requested only on a direct connection, from the GET_FW_VER step;
                        // there the Full modes go on to the subnet mask, and every other case
                        // ends.
                        case "FE": // MAC
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                    if (this.BroadcastConnected)
                                        done = true;
                                    else
                                    {
                                        this.SendCmd_ReadSubnetMask();
                                    }
                                    break;
                                case BrowsingMode.FwVer:
                                    done = true;
                                    break;
                                case BrowsingMode.FullIpConn:
                                    if (this.BroadcastConnected)
                                        done = true;
                                    else
                                    {
                                        this.SendCmd_ReadSubnetMask();
                                    }
                                    break;
                                case BrowsingMode.FwVerIpConn:
                                    done = true;
                                    break;
                            }
                            break;

                        // Full finishes a device here: its queue entry is removed and the next MAC
                        // is selected, or the browse ends. FullIpConn goes on to read the IP in
                        // broadcast and ends on a direct connection.
                        case "DH": // DHCP
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                    if (this.EchoDevices.Count > 0)
                                    {
                                        string mac = "";
                                        foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                        {
                                            mac = pair.Key;
                                            break;
                                        }

                                        if (mac != "")
                                            this.EchoDevices.Remove(mac);
                                    }
                                    // now lets check if another device has been found int the EchoCollection



                                    if (this.EchoDevices.Count > 0)
                                    {
                                        foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                                        {
                                            this.SendCmd_SelectBroadcast(pair.Key);
                                            break;
                                        }
                                    }
                                    else
                                        done = true;

                                    break;
                                case BrowsingMode.FullIpConn:
                                    if (this.BroadcastConnected)
                                    {
                                        this.SendCmd_ReadBroadcastIp();
                                    }
                                    else
                                        done = true;
                                    break;
                            }
                            break;


                        // FullIpConn asks for STATUS after the IP, so that the reply's sender can
                        // be compared with the IP just stored; Full ends here.
                        case "IP": // IpAddress
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                    done = true;
                                    break;
                                case BrowsingMode.FullIpConn:
                                    if(this.BroadcastConnected)
                                        this.SendCmd_ReadBroadcastStatus();
                                    break;
                            }
                            break;

                        // The gateway step leads to DHCP, in its broadcast or queued form
                        // depending on the connection.
                        case "GI": // Gateway
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                case BrowsingMode.FullIpConn:
                                    if (this.BroadcastConnected)
                                    {
                                        this.SendCmd_ReadBroadcastDhcp();
                                    }
                                    else
                                    {
                                        this.SendCmd_ReadDhcp();
                                    }
                                    break;
                                default:
                                    done = true;
                                    break;
                            }
                            break;

                        // The subnet mask step leads to the gateway; the FwVer modes end on it.
                        case "NM": // SubnetMask
                            switch (_browseMode)
                            {
                                case BrowsingMode.Full:
                                case BrowsingMode.FullIpConn:
                                    if (this.BroadcastConnected)
                                    {
                                        this.SendCmd_ReadBroadcastGateway();
                                    }
                                    else
                                    {
                                        this.SendCmd_ReadGateway();
                                    }
                                    break;
                                default:
                                    done = true;
                                    break;
                            }
                            break;

                    }
                    break;
            }

            // Called after the switch, so the finished device is told its browse is over even when
            // the next device has already been selected.
            if (lastBrowsedDevice != null)
                lastBrowsedDevice.BrowseCompleted();

            // End of the chain: listeners are told first. If Browse asked to disconnect at the
            // end, the Full modes log out and call SearchCompleted(false), but only if the
            // response timer is still running; the other modes stop the timer and always call
            // SearchCompleted(true). Resetting _browseMode means later replies are no longer
            // treated as browse steps.
            if (done)
            {
                if(this.ConnectionBrowseEnd != null)
                    ConnectionBrowseEnd(this, EventArgs.Empty);

                if (this._disconnectAtEnd)
                {
                    switch (_browseMode)
                    {
                        case BrowsingMode.Full:
                        case BrowsingMode.FullIpConn:
                            if (this.BroadcastConnected)
                                this.SendCmd_BroadcastLogout();
                            else
                                this.SendCmd_Logout();

                            if (_tmrCommandResponse.Enabled)
                            {
                                _tmrCommandResponse.Stop();
                                this.SearchCompleted(false);
                            }
                            break;

                        default:
                            if (_tmrCommandResponse.Enabled)
                                _tmrCommandResponse.Stop();
                            this.SearchCompleted(true);
                            break;
                    }

                }
                _browseMode = BrowsingMode.None;
            }
        }

        /// <summary>
        /// Sends outside the manager's queue and records the command as the one replies refer to;
        /// when no manager exists, nothing is sent or recorded.
        /// </summary>
        private void SendMsgNoQueue(TibboTxMsg.Cmd cmd, string parameters = "")
        {
            if (_commMgr != null)
            {
                TibboTxMsg msg = TibboTxMsg.CreateMsg(cmd, parameters);
                _lastTxMsg = msg;
                _commMgr.SendNoQueue(msg);
            }
        }

        /// <summary>
        /// Queued send that records the command before handing it to the manager. A null manager or
        /// any send failure is caught and logged, so callers never get an exception from here.
        /// </summary>
        private void SendMsg(TibboTxMsg.Cmd cmd, string parameters = "")
        {
            try
            {
                TibboTxMsg msg = TibboTxMsg.CreateMsg(cmd, parameters);
                _lastTxMsg = msg;
                _commMgr.SendMsg(msg);
            }
            catch (Exception exc)
            {
                Common.Log.TraceException(exc);
            }
        }

        public void SendCmd_Echo()
        {
            this.SendMsg(TibboTxMsg.Cmd.ECHO);
        }

        /// <summary>
        /// Loader and upload commands go through the queue; their replies update IndexDataBlock or
        /// raise DataChanged in HandleRx.
        /// </summary>
        public void SendCmd_StartNetLoader()
        {
            VerifyConnection();

            this.SendMsg(TibboTxMsg.Cmd.JUMP_TO_NET_LOADER);
        }

        public void SendCmd_ResetUpload()
        {
            VerifyConnection();

            this.SendMsg(TibboTxMsg.Cmd.RESET_UPLOAD_PROCESS);
        }

        /// <summary>
        /// Sends one 128-byte block; any other length returns without sending or reporting
        /// anything. The 131-byte payload is a fixed first byte of 68, then the packet number high
        /// byte first, then the data: numPkt 300 gives bytes 1 and 44. HandleRx decodes the upload
        /// reply the same way into IndexDataBlock.
        /// </summary>
        public void SendCmd_UploadBlock(UInt16 numPkt, byte[] blockData)
        {
            VerifyConnection();

            if (blockData.Length == 128)
            {
                byte[] parBl = new byte[131];

                parBl[0] = 68;
                parBl[1] = (byte)((numPkt >> 8) & 0xFF);
                parBl[2] = (byte)(numPkt & 0xFF);

                Array.Copy(blockData, 0, parBl, 3, 128);

                TibboTxMsg msg = TibboTxMsg.CreateMsg(parBl);
                _lastTxMsg = msg;
                _commMgr.SendMsg(msg);
            }
        }

        public void SendCmd_Login(string psw)
        {
            SendMsg(TibboTxMsg.Cmd.LOGIN);
        }

        /// <summary>
        /// Stores the password for later broadcast steps and sends it as the LOGIN parameters
        /// outside the queue; a null password formats as an empty string.
        /// </summary>
        public void SendCmd_BroadcastLogin(string Password)
        {
            _passWord = Password;
            string parms = string.Format("{0}", Password);
            SendMsgNoQueue(TibboTxMsg.Cmd.LOGIN, parms);
        }

        public void SendCmd_Logout()
        {
            SendMsg(TibboTxMsg.Cmd.LOGOUT, "");
        }

        /// <summary>
        /// The broadcast logout sends the stored password again as its parameters.
        /// </summary>
        public void SendCmd_BroadcastLogout()
        {
            string parms = string.Format("{0}", _passWord);
            SendMsgNoQueue(TibboTxMsg.Cmd.LOGOUT, parms);
        }

        /// <summary>
        /// Selects a device by MAC. The reply drives the browse chain or, when no browse runs, the
        /// broadcast login in HandleRx.
        /// </summary>
        public void SendCmd_SelectBroadcast(string MAC)
        {
            string parms = string.Format("{0}", MAC);
            SendMsgNoQueue(TibboTxMsg.Cmd.SELECT_IN_BROADCAST_MODE, parms);
        }

        /// <summary>
        /// Each queued read sends GET_SETTINGS with a two-letter setting code. HandleRx stores the
        /// reply in the Data field chosen by that same code and raises DataChanged with it.
        /// </summary>
        public void SendCmd_ReadOwner()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "ON");
        }

        public void SendCmd_ReadDevice()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "DN");
        }

        public void SendCmd_ReadMac()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "FE");
        }
        public void SendCmd_ReadStatus()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.STATUS, "");
        }
        /// <summary>
        /// The broadcast STATUS goes out with "DH" as its parameters. Its reply is still handled as
        /// STATUS, not as a DHCP setting.
        /// </summary>
        public void SendCmd_ReadBroadcastStatus()
        {
            VerifyConnection();

            string parms = string.Format("{0}", "DH");
            SendMsgNoQueue(TibboTxMsg.Cmd.STATUS, parms);
        }

        public void SendCmd_ReadDhcp()
        {
            VerifyConnection();
            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "DH");
        }

        /// <summary>
        /// The write methods append the value to the setting code, for example "DH1" for enabled
        /// and "DH0" for disabled, and follow with a read of the same setting. Data and DataChanged
        /// therefore reflect the device's answer; a SET_SETTINGS reply itself changes nothing in
        /// HandleRx.
        /// </summary>
        public void SendCmd_WriteDhcp(bool enabled)
        {
            VerifyConnection();

            string parms = "DH";

            parms += enabled ? "1" : "0";

            SendMsg(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadDhcp();
        }

        public void SendCmd_ReadBroadcastDhcp()
        {
            VerifyConnection();

            string parms = string.Format("{0}", "DH");
            SendMsgNoQueue(TibboTxMsg.Cmd.GET_SETTINGS, parms);
        }

        /// <summary>
        /// Broadcast counterpart of the write above: both the set and the read-back go outside the
        /// queue.
        /// </summary>
        public void SendCmd_WriteBroadcastDhcp(bool enabled)
        {
            VerifyConnection();

            string parms = "DH";

            parms += enabled ? "1" : "0";

            SendMsgNoQueue(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadBroadcastDhcp();
        }

        public void SendCmd_ReadIp()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "IP");
        }

        public void SendCmd_ReadBroadcastIp()
        {
            VerifyConnection();

            string parms = string.Format("{0}", "IP");
            SendMsgNoQueue(TibboTxMsg.Cmd.GET_SETTINGS, parms);
        }

        public void SendCmd_WriteIp(IPAddress ip)
        {
            VerifyConnection();

            string parms = "IP";

            parms += ip.ToString();

            SendMsg(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadIp();
        }

        public void SendCmd_WriteImmediateIpBroadcast(IPAddress ip, string Psw , string mac, IPAddress localIP)
        {
            string parms = string.Format("{0}/{1}/{2}", mac, Psw, ip.ToString());

            Disconnect();

            // Always uses the fixed broadcast address, not BroadcastAddress.
            _commMgr = new EthCommMgr(System.Net.IPAddress.Broadcast, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);

            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;

            _commMgr.IpLocalPort = UDP_LOCAL_PORT;

            if (_commMgr.Open())
            {
                SendMsgNoQueue(TibboTxMsg.Cmd.ASSIGN_IP_AD, parms);

            }
        }

        /// <summary>
        /// Refuses to change the address while the last DHCP flag read into Data is set, so the
        /// check is only as current as the last DH reply.
        /// </summary>
        public void SendCmd_WriteIpBroadcast(IPAddress ip)
        {
            if(_deviceData.UseDhcp)
                throw new Exception(Resources.IDS_CHANGE_IP_WITH_DCHP);

            VerifyConnection();

            string parms = string.Format("{0}{1}", "IP", ip.ToString());

            SendMsgNoQueue(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadBroadcastIp();
        }
        
        public void SendCmd_ReadPort()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "PN");
        }

        /// <summary>
        /// Accepts 0 to 65534 except 32767; anything else throws before any message is sent.
        /// </summary>
        public void SendCmd_WritePort(int port)        
        {
            if(port <0 || port > 65534 || port == 32767)
                throw new Exception(Resources.ID_INVALID_PORT);

            VerifyConnection();

            string parms = "PN";

            parms += port.ToString();

            SendMsg(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadPort();
        }
        
        public void SendCmd_ReadGateway()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "GI");
        }

        /// <summary>
        /// Gateway, subnet mask and their broadcast variants follow the same set-then-read pattern
        /// with the codes "GI" and "NM".
        /// </summary>
        public void SendCmd_WriteGateway(IPAddress ip)
        {
            VerifyConnection();

            string parms = "GI";

            parms += ip.ToString();

            SendMsg(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadGateway();
        }

        public void SendCmd_ReadBroadcastGateway()
        {
            VerifyConnection();

            string parms = string.Format("{0}", "GI");
            SendMsgNoQueue(TibboTxMsg.Cmd.GET_SETTINGS, parms);
        }

        public void SendCmd_WriteBroadcastGateway(IPAddress ip)
        {
            VerifyConnection();

            string parms = "GI";

            parms += ip.ToString();

            SendMsgNoQueue(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadBroadcastGateway();
        }

        public void SendCmd_ReadSubnetMask()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_SETTINGS, "NM");
        }

        public void SendCmd_WriteSubnetMask(IPAddress ip)
        {
            VerifyConnection();

            string parms = "NM";

            parms += ip.ToString();

            SendMsg(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadSubnetMask();
        }

        public void SendCmd_ReadBroadcastSubnetMask()
        {
            VerifyConnection();


            string parms = string.Format("{0}", "NM");
            SendMsgNoQueue(TibboTxMsg.Cmd.GET_SETTINGS, parms);
        }

        public void SendCmd_WriteBroadcastSubnetMask(IPAddress ip)
        {
            VerifyConnection();

            string parms = "NM";

            parms += ip.ToString();

            SendMsgNoQueue(TibboTxMsg.Cmd.SET_SETTINGS, parms);
            this.SendCmd_ReadBroadcastSubnetMask();
        }

        /// <summary>
        /// The queued firmware read is used on direct connections; the broadcast form below skips
        /// the queue.
        /// </summary>
        public void SendCmd_ReadFw()
        {
            VerifyConnection();

            SendMsg(TibboTxMsg.Cmd.GET_FW_VER);
        }

        public void SendCmd_ReadBroadcastReadFw()
        {
            VerifyConnection();

            SendMsgNoQueue(TibboTxMsg.Cmd.GET_FW_VER);
        }

        /// <summary>
        /// Both reboot forms go out outside the queue. An OK reply marks the base disconnected, and
        /// an InvalidCrC reply is reported through DataChanged as GET_FW_VER instead of ErrorResp.
        /// </summary>
        public void SendCmd_Reboot()
        {
            VerifyConnection();

            SendMsgNoQueue(TibboTxMsg.Cmd.REBOOT);
        }

        public void SendCmd_BroadcastReboot()
        {
            VerifyConnection();

            SendMsgNoQueue(TibboTxMsg.Cmd.REBOOT);
        }

        /// <summary>
        /// Asks the current manager to go on with its send queue. The response timer calls it when
        /// a reply is late, and OxRxMsg calls the manager's own ContinueSend after each reply
        /// outside a search. Failures are logged, not thrown.
        /// </summary>
        public void ContinueSend()
        {
            try
            {
                if (_commMgr != null && _commMgr.IsOpen)
                {
                    _commMgr.ContinueSend();
                }
            }
            catch (Exception exc)
            {
                Common.Log.TraceException(exc, "Error on resending message from TibbooMgr.");
            }
        }

        /// <summary>
        /// While the base reports a search, transmit events are ignored and the response timer is
        /// not started. Otherwise a message sent by the current manager is rebuilt as the last
        /// command and the timer is restarted; events from any other manager are ignored.
        /// </summary>
        protected override void OnTxMsg(object sender, Protocol.Msg.MsgEventArgs e)
        {
            if (base.IsSearching)
                return;

            EthCommMgr commMgr = sender as EthCommMgr;

            if (commMgr != null && commMgr == this._commMgr)
            {
                UdpMsg msg = e.Message as UdpMsg;

                TibboTxMsg tibMsg = new TibboTxMsg(msg);
                _lastTxMsg = tibMsg;
                StartTimer();
            }
        }

        /// <summary>
        /// A reply from a manager other than the current one makes that manager current: Disconnect
        /// runs first and removes this object's handlers from the old one. The UDP payload is then
        /// decoded and handled, and, outside a search, the manager is told to continue sending.
        /// </summary>
        protected override void OxRxMsg(object sender, Protocol.Msg.MsgEventArgs e)
        {
            EthCommMgr commMgr = sender as EthCommMgr;

            if (commMgr != null)
            {
                if (commMgr != this._commMgr)
                {
                    Disconnect();
                    _commMgr = null;
                    _commMgr = commMgr;
                }

                UdpMsg msg = e.Message as UdpMsg;
                if (msg != null)
                    HandleRx(new TibboRxMsg(msg));

                // During a search, the send queue is not advanced after a reply.
                if (!this._isSearching)
                    commMgr.ContinueSend();
            }
        }

        /// <summary>
        /// Interprets one reply against _lastTxMsg. It stops the response timer, updates Data for
        /// OK replies according to the command sent, raises DataChanged or ErrorResp, and during a
        /// browse hands the same command on to DoNextBrowsingAction. Because the command comes from
        /// what was sent last, a late reply to an earlier command is read as a reply to the latest
        /// one.
        /// </summary>
        private void HandleRx(TibboRxMsg msg)
        {
            StopTimer();

            if (_lastTxMsg == null)
                return;


            TibboTxMsg.Cmd cmd = _lastTxMsg.CmdCode;
            string parameters = _lastTxMsg.Parameters;

            if (msg.ResponseCode == TibboRxMsg.RespCode.OK)
            {
                // Holds the reply's data for every command; the cases below read it as a MAC, an
                // address, a number or a version.
                string receivedIsMac = msg.Parameters;
                string txFullParameters = null;
                string rxFullParameters = null;
                if (this.BroadcastConnected)
                {
                    if (receivedIsMac.IndexOf("|") != -1)
                    {
                        string[] parts = receivedIsMac.Split('|');
                        if (parts.Length == 2)
                        {
                            receivedIsMac = parts[0];
                            txFullParameters = parts[1];
                        }
                    }

                    if (parameters.IndexOf("|") != -1)
                    {
                        string[] parts = parameters.Split('|');
                        if (parts.Length == 2)
                        {
                            parameters = parts[0];
                            rxFullParameters = parts[1];
                        }
                    }

                    if (txFullParameters != null && rxFullParameters != null)
                    {
                        if (rxFullParameters != txFullParameters)
                            return;
                    }

                }


                switch (cmd)
                {
                    // An echo reply queues the sender through FoundNewDevice; outside a search,
                    // listeners are also told.
                    case TibboTxMsg.Cmd.ECHO:
                        this.FoundNewDevice(msg.IP, receivedIsMac, true);

                        if (!_isSearching)
                            OnDataChanged(cmd, parameters);
                        break;

                    case TibboTxMsg.Cmd.JUMP_TO_NET_LOADER:
                        OnDataChanged(cmd, parameters);
                        break;

                    // Data[1] and Data[2] form the block index high byte first, so 0x01 and 0x2C
                    // give 300. Shorter data leaves the index unchanged and raises no event.
                    case TibboTxMsg.Cmd.UPLOAD_DATA_BLOCK:
                        if (msg.Data != null && msg.Data.Length >= 3)
                        {
                            this._deviceData.IndexDataBlock = (ushort)(msg.Data[1] * 256 + msg.Data[2]);
                            OnDataChanged(cmd, parameters);
                        }
                        break;

                    case TibboTxMsg.Cmd.RESET_UPLOAD_PROCESS:
                        this._deviceData.IndexDataBlock = 0;
                        OnDataChanged(cmd, parameters);
                        break;

                    // Only a STATUS reply from the address stored in Data.IP is used. Its first
                    // '/'-separated field becomes IPConnected, and IPAddress.Parse throws if that
                    // field is not an address.
                    case TibboTxMsg.Cmd.STATUS:
                        {
                             if (this._deviceData.IP != null && msg.IP.ToString() == this._deviceData.IP.ToString())
                             {
                                string[] rxParameters = receivedIsMac.Split('/');
                                if (rxParameters.Length >= 1)
                                {
                                    this._deviceData.IPConnected = IPAddress.Parse(rxParameters[0]);
                                    OnDataChanged(cmd, parameters);
                                }
                            }
                        }
                        break;

                    // Angle brackets are trimmed from both ends, so "<4.50>" is stored as "4.50".
                    // During a search only the first entry of EchoDevices is checked; if its
                    // address matches the sender, it gets the firmware and OnDeviceFound is raised
                    // for it.
                    case TibboTxMsg.Cmd.GET_FW_VER:
                        this._deviceData.Fw = receivedIsMac.Trim(new char[] { '<', '>' });
                        if (_isSearching && EchoDevices != null && EchoDevices.Count > 0)
                        {
                            foreach (KeyValuePair<string, NetDeviceFound> pair in this.EchoDevices)
                            {
                                if(pair.Value != null && pair.Value.IP.Equals(msg.IP))
                                {
                                    pair.Value.Fw = this._deviceData.Fw;
                                    this.OnDeviceFound(pair.Value);
                                }
                                break;
                            }                            
                        }
                        OnDataChanged(cmd, parameters);
                        break;

                    case TibboTxMsg.Cmd.ASSIGN_IP_AD:
                        OnDataChanged(cmd, parameters);
                        break;

                    // Outside a browse, a broadcast selection is followed by the broadcast login
                    // with the stored password; during a browse, DoNextBrowsingAction decides the
                    // next step instead.
                    case TibboTxMsg.Cmd.SELECT_IN_BROADCAST_MODE:
                        if (this.BroadcastConnected && _browseMode == BrowsingMode.None)
                            this.SendCmd_BroadcastLogin(_passWord);
                        break;

                    case TibboTxMsg.Cmd.LOGIN:
                        base.Connected(true);
                        break;

                    case TibboTxMsg.Cmd.LOGOUT:
                        base.Connected(false);
                        break;

                    case TibboTxMsg.Cmd.REBOOT:
                        base.Connected(false);
                        break;

                    // The setting code sent with the request picks the Data field. An unparsable
                    // address leaves the old value in place, while a non-numeric port makes
                    // Convert.ToInt32 throw. DataChanged is raised for every GET_SETTINGS reply,
                    // including codes not listed here.
                    case TibboTxMsg.Cmd.GET_SETTINGS:
                        switch (parameters)
                        {
                            case "ON": // Owner
                                _deviceData.Owner = receivedIsMac;
                                break;

                            case "DN": // Device
                                _deviceData.Device = receivedIsMac;
                                break;

                            case "FE": // MAC
                                _deviceData.MAC = receivedIsMac;
                                break;

                            case "DH": // DHCP
                                // Only the exact text "1" counts as enabled.
                                _deviceData.UseDhcp = (receivedIsMac == "1" ? true : false);
                                break;

                            case "IP": // IpAddress
                                {
                                    IPAddress address = null;
                                    if (IPAddress.TryParse(receivedIsMac, out address))
                                        _deviceData.IP = address;
                                }
                                break;

                            case "PN": // Port
                                _deviceData.Port = Convert.ToInt32(receivedIsMac);
                                break;

                            case "GI": // Gateway
                                {
                                    IPAddress address = null;
                                    if (IPAddress.TryParse(receivedIsMac, out address))
                                        _deviceData.DeafultGatway = address;
                                }
                                break;

                            case "NM": // SubnetMask
                                {
                                    IPAddress address = null;
                                    if (IPAddress.TryParse(receivedIsMac, out address))
                                        _deviceData.SubnetMask = address;
                                }
                                break;
                        }
                        OnDataChanged(cmd, parameters);
                        break;


                    // These replies get no handling here beyond the browse step below.
                    case TibboTxMsg.Cmd.BUZZ:
                        break;
                    case TibboTxMsg.Cmd.CABLE_STATUS:
                        break;
                    case TibboTxMsg.Cmd.PARAMETER:
                        break;
                    case TibboTxMsg.Cmd.RESET_OVERFLOW_FLAGS:
                        break;
                    case TibboTxMsg.Cmd.SET_SETTINGS:
                        break;
                    case TibboTxMsg.Cmd.GET_MY_IP:
                        break;
                }


                // Runs after the events, so handlers have seen the updated Data before the next
                // command is sent.
                if (_browseMode != BrowsingMode.None)
                {
                    DoNextBrowsingAction(cmd, parameters, msg);
                }
            }
            else
            {
                // LOGIN, LOGOUT and ASSIGN_IP_AD parameters carry the password when sent from the
                // broadcast methods above, so they are logged as "***".
                string loggedParameters = (_lastTxMsg.CmdCode == TibboTxMsg.Cmd.LOGIN
                    || _lastTxMsg.CmdCode == TibboTxMsg.Cmd.LOGOUT
                    || _lastTxMsg.CmdCode == TibboTxMsg.Cmd.ASSIGN_IP_AD) ? "***" : _lastTxMsg.Parameters;

                Common.Log.Trace(string.Format("TIBBO: error response. Command = {0}|{1} - Response = {2}",
                    _lastTxMsg.CmdCode, loggedParameters, msg.ResponseCode));

                if (msg.ResponseCode == TibboRxMsg.RespCode.InvalidCrC
                    && _lastTxMsg.CmdCode == TibboTxMsg.Cmd.REBOOT)
                {
                    OnDataChanged(TibboTxMsg.Cmd.GET_FW_VER, "");
                }
                else
                {


                    if (ErrorResp != null)
                        ErrorResp(this, new ErrorRespEventArgs(_lastTxMsg, msg));
                }
                // The browse moves on after errors too, using the parameters as they were sent.
                if (_browseMode != BrowsingMode.None)
                {
                    DoNextBrowsingAction(cmd, parameters, msg);
                }
            }
        }

        private void FoundNewDevice(IPAddress ip, string parameters, bool notify = true)
        {
            string[] rxParameters = parameters.Split('/');

            // Fewer than three fields throws with the resource message. The flag string needs at
            // least two characters, or five when the connected flag is read, and a non-numeric
            // port makes Convert.ToInt32 throw.
            if (rxParameters.Length >= 3)
            {

                string mac = rxParameters[0];
                int port = Convert.ToInt32(rxParameters[1]);
                bool isInNetLoader = rxParameters[2][0] == 'L';
                bool ipConnected = false;
                string newIp = "";
                string device = "";

                if (isInNetLoader)
                {
                    newIp = "";
                }
                else
                {
                    if (rxParameters.Length >= 6)
                    {
                        ipConnected = rxParameters[2][4] == 'C';
                        newIp = rxParameters[4];
                        device = rxParameters[5].TrimEnd(null);
                    }
                }

                // Data is overwritten by each echo, so after a search with several replies it
                // describes the last responder.
                this._deviceData.IP = ip;
                this._deviceData.Device = device;
                this._deviceData.IsNetProgrammingRunning = rxParameters[2][1] == 'U';
                this._deviceData.IsNetLoaderRunning = isInNetLoader;

                this._deviceData.MAC = mac.ToString();

                // The found device records the local address of the manager that received the
                // echo.
                this.LastFoundDevice = new NetDeviceFound(ip, null,
                                                        null, mac, null, port, newIp, device,
                                                        ipConnected,
                                                        null, isInNetLoader, false,
                                                        NetDeviceFound.NetDeviceType.Tibbo, _commMgr.LocalIP);

                // Either branch queues a MAC only once. A repeated echo keeps the first entry,
                // including a null entry queued by a Browse filter.
                if (_macFilter != null && _macFilter != "" && _macFilter == mac)
                {
                    if (!this.EchoDevices.ContainsKey(mac))
                        this.EchoDevices.Add(mac, LastFoundDevice);
                }
                else if (!this.EchoDevices.ContainsKey(mac))
                    this.EchoDevices.Add(mac, LastFoundDevice);

                // FoundDevices is keyed by IP and filled only during a search; the first device
                // seen at each address is kept.
                if (_isSearching)
                {
                    if (!FoundDevices.ContainsKey(ip))
                        FoundDevices.Add(ip, this.LastFoundDevice);

                    if (notify)
                        OnDeviceFound(LastFoundDevice);
                }
            }
            else
                throw new Exception(Properties.Resources.IDS_INVALID_ECHO_PAR);
        }

        private void OnDataChanged(TibboTxMsg.Cmd cmd, string parameters)
        {
            if (DataChanged != null)
                DataChanged(this, new DataChangedEventArgs(cmd, parameters));
        }

        /// <summary>
        /// The same DeviceData instance for the object's lifetime; its fields change in place as
        /// replies arrive.
        /// </summary>
        public DeviceData Data
        {
            get { return _deviceData; }
        }

        /// <summary>
        /// True only when the current manager's remote address prints as 255.255.255.255. The
        /// browse chain, HandleRx and the SELECT handling use it to choose between broadcast and
        /// queued commands.
        /// </summary>
        public bool BroadcastConnected 
        { 
            get {return this._commMgr != null && this._commMgr.RemoteIP.ToString() == IPAddress.Broadcast.ToString(); }
            
        }

        /// <summary>
        /// Returns the connected address from the last matching STATUS reply, not the address the
        /// device answered from.
        /// </summary>
        public IPAddress IP { get { return Data.IPConnected; } }

        public EditableParmeters EditableParmeters { get; set; }

        public bool IsRebootRequired { get; set; }

        public bool AssignIpOnlyInBroadcast { get; set; }

        /// <summary>
        /// Subnet mask, gateway and DHCP flag are whatever the last matching GET_SETTINGS reply
        /// stored.
        /// </summary>
        public IPAddress SubnetMask { get { return Data.SubnetMask; } }

        public IPAddress Gateway { get { return Data.DeafultGatway; } }

        public bool UsedDhcp { get { return Data.UseDhcp; } }

        /// <summary>
        /// Replaced on every parsed echo; it reflects the last responder, not the selected device.
        /// </summary>
        public NetDeviceFound LastFoundDevice { get; private set; }

        /// <summary>
        /// Queue of devices keyed by MAC. Echoes or a Browse filter fill it, and
        /// DoNextBrowsingAction drains it one entry per finished device; entries from a filter have
        /// null values.
        /// </summary>
        private Dictionary<string, NetDeviceFound> EchoDevices { get; set; }

        /// <summary>
        /// Runs on a thread-pool thread when no reply came within the interval. Stopping first
        /// keeps the timer from firing again before the next transmit restarts it.
        /// </summary>
        private void OnCommandResponseTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // The target device did not reply -> resend the data after the TimerCommandResponse is expired
            StopTimer();
            this.ContinueSend(); 
        }

        /// <summary>
        /// Locks the timer so a stop from reply handling and a start from transmit handling cannot
        /// interleave; Stop also sets Enabled to false on System.Timers.Timer.
        /// </summary>
        protected void StopTimer()
        {
            lock (_tmrCommandResponse)
            {
                if (_tmrCommandResponse.Enabled)
                {
                    _tmrCommandResponse.Stop();
                    _tmrCommandResponse.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Called for each transmit that OnTxMsg accepts.
        /// </summary>
        private void StartTimer()
        {
            lock (_tmrCommandResponse)
            {
                _tmrCommandResponse.Enabled = true;
                _tmrCommandResponse.Start();
            }
        }


        /// <summary>
        /// For versions containing "ds", every character except digits and dots is removed and
        /// exactly two numeric parts are required; an upgrade is needed for 4.41 and below.
        /// "ds4.41" gives true, "ds3.9" true, "ds4.50" false and "ds4.1.2" false. Other versions
        /// need an upgrade only if they contain the constant above, and null or empty returns
        /// false.
        /// </summary>
        public static bool IsFwUpgradeRequired(string version)
        {
            bool res = false;

            if (string.IsNullOrEmpty(version))
                return false;

            if (IsNewDevice(version))
            {
				// Strips everything but digits and dots, so "ds4.41a" becomes "4.41".
				version = Regex.Replace(version, "[^0-9.]", "");
                version.Remove(0, 2);
                string[] vParts = version.Split('.');
                int maj;
                int min;
                if (vParts.Length == 2 && int.TryParse(vParts[0], out maj) && int.TryParse(vParts[1], out min))
                {
                    res = (maj < 4 || (maj == 4 && min <= 41));
                }
            }
            else
            {
                res = version.IndexOf(TIBBO_FW_TO_UPGRADE) != -1;
            }

            return res;
        }

        /// <summary>
        /// The check is case-sensitive: "DS4.41" does not count as a new device.
        /// </summary>
        public static bool IsNewDevice(string version)
        {
            return (!string.IsNullOrEmpty(version) && version.Contains("ds"));
        }

    }
}
