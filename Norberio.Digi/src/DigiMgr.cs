/*
 * Finds and configures networked devices over UDP. Search, ChangeIP and Reboot each call
 * Disconnect, create a new EthCommMgr aimed at GroupAddress, and send one DigiTxMsg built in
 * DigiMsg.cs with SendNoQueue; Connect instead targets a single remote address. Every reply passes
 * through OxRxMsg, which parses it into a DigiRxMsg and hands it to HandleRx. A configuration
 * reply becomes a NetDeviceFound that is announced through OnDeviceFound and stored in
 * FoundDevices. Set-address and reboot replies raise DataChanged. _commMgr, _timer, _isSearching
 * and FoundDevices come from the NetDevFinder base and are shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Norberio.Common;
using Norberio.Protocol;
using Norberio.Physical;
using Norberio.Physical.Net;
using SeldeVo;
using System.Net.NetworkInformation;

namespace Norberio.Digi
{
    public class DigiMgr : NetDevFinder, INetIfDevice
    {
        #region Type definitions
        /// <summary>
        /// Holds one device's addressing: MAC, DHCP flag, IP, default gateway and subnet mask; the
        /// read-only properties at the end of the class read straight from the instance kept in
        /// _deviceData.
        /// </summary>
        public class DeviceData
        {
            public String Device { get; set; }
            public String MAC { get; set; }
            public bool UseDhcp { get; set; }
            public IPAddress IP { get; set; }
            public IPAddress DeafultGatway { get; set; }
            public IPAddress SubnetMask { get; set; }
        }
        #endregion

        #region Data Members

        /// <summary>
        /// Default for GroupAddress, an IPv4 multicast group; Search, ChangeIP and Reboot parse the
        /// current GroupAddress on every call.
        /// </summary>
        private const String DIGI_IP_AD = "224.0.5.128";
        /// <summary>
        /// Remote port for every datagram, used by Connect as well as by the group-addressed
        /// methods.
        /// </summary>
        private const int UDP_REMOTE_PORT = 2362;
        /// <summary>
        /// Fixed local port assigned to each EthCommMgr created here, always before Open is called.
        /// </summary>
        private const int UDP_LOCAL_PORT = 65533;
        /// <summary>
        /// Six dot-separated fields of 255; CreateConfReq turns each field into one byte, giving
        /// the six MAC bytes of Search's request.
        /// </summary>
        private const String NULL_MAC_AD = "255.255.255.255.255.255";

        /// <summary>
        /// Address Search, ChangeIP and Reboot send to; the multicast group unless set otherwise.
        /// </summary>
        public static String GroupAddress { get; set; } = DIGI_IP_AD;

        /// <summary>
        /// Most recent request: each send here sets it, and for Connect's manager OnTxMsg also sets
        /// it from outgoing traffic.
        /// </summary>
        private DigiTxMsg _lastTxMsg = null;

        private DeviceData _deviceData;

        #endregion

        #region Constructors

        public DigiMgr()
        {
            _deviceData = new DeviceData();
        }
        #endregion

        #region Public Methods
        /// Searches for devices (Ethernet only)
        public void Search(int timeout, IPAddress localIP)
        {
            // Parsed on each call, so a changed GroupAddress applies to the next call; a value
            // that is not an IP address throws FormatException before anything is disconnected.
            IPAddress groupIp = IPAddress.Parse(GroupAddress);

            // Disconnect runs before _commMgr is overwritten with the new manager.
            Disconnect();

            _commMgr = new EthCommMgr(groupIp, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);
            _commMgr.RxMsg += OxRxMsg;
            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            // If Open returns false nothing is sent, the timer is not started and FoundDevices
            // keeps its earlier contents.
            if (_commMgr.Open())
            {
                DigiTxMsg txMsg = DigiTxMsg.CreateConfReq(NULL_MAC_AD);

                // While this flag is set, OxRxMsg handles replies without calling ContinueSend.
                _isSearching = true;

                // Cleared before the request goes out, so the list holds only devices that answer
                // this search.
                FoundDevices.Clear();
                _lastTxMsg = txMsg;
                _commMgr.SendNoQueue(txMsg);
                // timeout becomes the timer interval, and the timer starts only after the request
                // has been sent.
                _timer.Interval = timeout;
                _timer.Start();
            }
        }

        public void ChangeIP(System.Net.IPAddress localIP, System.Net.IPAddress newIpAddress, System.Net.IPAddress newSubMask, System.Net.IPAddress newDefGateway, String MacAddress, String Password)
        {
            IPAddress groupIp = IPAddress.Parse(GroupAddress);

            Disconnect();

            _commMgr = new EthCommMgr(groupIp, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);
            _commMgr.RxMsg += OxRxMsg;
            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            if (_commMgr.Open())
            {
                // The addresses are turned into dotted strings that CreateChangeIpAddr splits back
                // into bytes, so each must be IPv4; MacAddress must be six dot-separated decimal
                // bytes, in the same form as NULL_MAC_AD.
                DigiTxMsg txMsg = DigiTxMsg.CreateChangeIpAddr(newIpAddress.ToString(), newSubMask.ToString(), newDefGateway.ToString(), MacAddress, Password);
                _lastTxMsg = txMsg;
                // The device's SET_ADDR reply arrives through OxRxMsg and reaches subscribers
                // through DataChanged when it carries a RESULT.
                _commMgr.SendNoQueue(txMsg);                
            }
        }

        public void Reboot(System.Net.IPAddress localIP, String MacAddress, String Password)
        {
            IPAddress groupIp = IPAddress.Parse(GroupAddress);

            Disconnect();

            _commMgr = new EthCommMgr(groupIp, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);
            _commMgr.RxMsg += OxRxMsg;
            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            if (_commMgr.Open())
            {
                DigiTxMsg txMsg = DigiTxMsg.CreateReboot(MacAddress, Password);
                _lastTxMsg = txMsg;
                // The REBOOT reply is reported through DataChanged, in the same way as ChangeIP's
                // reply.
                _commMgr.SendNoQueue(txMsg);
            }
        }
        #endregion

        #region IDevice implementation

        public void Connect(IPAddress remoteIP, IPAddress localIP)
        {
            Disconnect();

            // Unlike the other methods, this one targets remoteIP directly and also subscribes
            // OnTxMsg, so outgoing messages update _lastTxMsg.
            _commMgr = new EthCommMgr(remoteIP, localIP, UDP_REMOTE_PORT, EthCommMgr.IpProtocol.Udp, false);
            _commMgr.RxMsg += OxRxMsg;
            _commMgr.TxMsg += OnTxMsg;
            _commMgr.IpLocalPort = UDP_LOCAL_PORT;
            
            try
            {
                // The bool returned by Open is not checked; only exceptions reach the catch, which
                // logs them and throws them again to the caller.
                _commMgr.Open();                
            }
            catch (Exception ex)
            {
                Common.Log.TraceException(ex, "");
                throw ex;
            }
        }

        #endregion

        #region Event Handling

        public delegate void DataChangedEventhandler(object sender, DataChangedEventArgs e);
        public delegate void ErrorRespEventhandler(object sender, ErrorRespEventArgs e);

        /// <summary>
        /// Carries a reply code and the reply's parameters as text keyed by opcode; HandleRx raises
        /// it only when RESULT is among them.
        /// </summary>
        public class DataChangedEventArgs : EventArgs
        {
            public DigiRxMsg.Code Cmd { get; private set; }
            public Dictionary<DigiRxMsg.OpCode, String> Parameters { get; private set; }

            public DataChangedEventArgs(DigiRxMsg.Code cmd, Dictionary<DigiRxMsg.OpCode, String> parameters)
            {
                Cmd = cmd;
                Parameters = parameters;
            }
        }

        /// <summary>
        /// Pairs a request with the reply received for it.
        /// </summary>
        public class ErrorRespEventArgs : EventArgs
        {
            public DigiTxMsg TxMSg { get; private set; }
            public DigiRxMsg RxMg { get; private set; }

            public ErrorRespEventArgs(DigiTxMsg txMsg, DigiRxMsg rxMsg)
            {
                TxMSg = txMsg;
                RxMg = rxMsg;
            }
        }

        public event DataChangedEventhandler DataChanged;
        public event ErrorRespEventhandler ErrorResp;

        #endregion
                
        #region Event Handlers

        protected override void OnTxMsg(object sender, Msg.MsgEventArgs e)
        {
            // Outgoing messages from an EthCommMgr are wrapped as DigiTxMsg, so _lastTxMsg matches
            // what was handed to the network.
            if (sender is EthCommMgr)
            {
                UdpMsg msg = e.Message as UdpMsg;
                _lastTxMsg = new DigiTxMsg(msg);
            }
        }

        protected override void OxRxMsg(object sender, Msg.MsgEventArgs e)
        {
            // Messages from other senders, or messages that are not a UdpMsg, are ignored.
            EthCommMgr commMgr = sender as EthCommMgr;
            if (commMgr != null)
            {
                UdpMsg msg = e.Message as UdpMsg;
                if (msg != null)
                {
                    DigiRxMsg rxMsg = null;
                    try
                    {
                        // The constructor checks the preamble and length and throws on a mismatch;
                        // the catch below logs the exception, so a malformed datagram is dropped
                        // and later ones are still handled.
                        rxMsg = new DigiRxMsg(msg);
                        if (rxMsg != null)
                        {
                            HandleRx(rxMsg);
                            // Outside a search, ContinueSend is called after each handled reply;
                            // during a search it is skipped.
                            if (!_isSearching)
                                commMgr.ContinueSend();
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Log.TraceException(ex, "");
                    }
                }
            }
        }

        private void HandleRx(DigiRxMsg msg)
        {
            // Parsed once before the switch; for a repeated opcode only the first value is kept.
            Dictionary<DigiRxMsg.OpCode, String> parameters = msg.GetParamters();

            switch (msg.Command)
            {
                case DigiRxMsg.Code.CONF_REQ:
                    // A configuration reply missing any of these seven parameters is ignored, and
                    // no device is reported.
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.MAC)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.NAME)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.IPADDR)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.SUBMASK)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.GATEWAY)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.HWNAME)) return;
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.DHCP)) return;
                    String mac = parameters[DigiRxMsg.OpCode.MAC];
                    String product = parameters[DigiRxMsg.OpCode.NAME];
                    String ipAd = parameters[DigiRxMsg.OpCode.IPADDR];
                    String subMask = parameters[DigiRxMsg.OpCode.SUBMASK];
                    String gateWay = parameters[DigiRxMsg.OpCode.GATEWAY];
                    String fw = parameters[DigiRxMsg.OpCode.HWNAME];
                    String dhcp = parameters[DigiRxMsg.OpCode.DHCP];
                    // GetParamters gives the address values in dotted decimal, so bytes
                    // 192,168,1,20 become 192.168.1.20. The DHCP value is text decoded from its
                    // byte, so only a byte that decodes to the character 1 counts as DHCP on. A
                    // value that IPAddress.Parse rejects throws, and OxRxMsg logs it.
                    FoundNewDevice(IPAddress.Parse(ipAd), IPAddress.Parse(subMask), IPAddress.Parse(gateWay), mac, product, fw, dhcp == "1");
                    break;
                // Set-address and reboot replies are passed on only when they include RESULT;
                // reply codes with no case here fall through with no action.
                case DigiRxMsg.Code.SET_ADDR:
                    if (!parameters.ContainsKey(DigiRxMsg.OpCode.RESULT)) return;
                    OnDataChanged(msg, parameters);
                    break;
                case DigiRxMsg.Code.REBOOT: if (!parameters.ContainsKey(DigiRxMsg.OpCode.RESULT)) return;
                    OnDataChanged(msg, parameters);
                    break;
            }
        }

        private void FoundNewDevice(IPAddress ip, IPAddress netMask, IPAddress defGateway, String mac, String product, String fw, bool dhcp)
        {
            // The current manager's local address is stored with the device as the interface it
            // answered on.
            NetDeviceFound dev = new NetDeviceFound(ip, netMask, defGateway, mac, fw, 2101, "Norberio", product, false, null, false, dhcp, NetDeviceFound.NetDeviceType.Digi, _commMgr.LocalIP);

            // Raised for every reply, including repeat replies from the same device.
            OnDeviceFound(dev);

            // FoundDevices is keyed by IP, so a repeat reply from the same address keeps the first
            // entry.
            if (!this.FoundDevices.ContainsKey(ip))
                this.FoundDevices.Add(ip, dev);
        }
              
        #endregion

        #region Event Notifications

        private void OnDataChanged(DigiRxMsg msg, Dictionary<DigiRxMsg.OpCode, String> parameters)
        {
            // With no subscribers, no event args are created and nothing is raised.
            if (DataChanged != null)
            {
                DataChanged.Invoke(this, new DataChangedEventArgs(msg.Command, parameters));
            }
        }

        private void OnErrorResp(DigiTxMsg txMsg, DigiRxMsg rxMsg)
        {
            if (ErrorResp != null)
            {
                ErrorResp.Invoke(this, new ErrorRespEventArgs(txMsg, rxMsg));
            }
        }
        #endregion

        #region Public Functions - Properties


        /// <summary>
        /// Returns the instance created in the constructor; IP, SubnetMask, Gateway and UsedDhcp
        /// read their values from it.
        /// </summary>
        public DeviceData Data
        {
            get
            {
                return _deviceData;
            }
        }

        public System.Net.IPAddress IP
        {
            get
            {
                return Data.IP;
            }
        }

        public System.Net.IPAddress SubnetMask
        {
            get
            {
                return Data.SubnetMask;
            }
        }

        public System.Net.IPAddress Gateway
        {
            get
            {
                return Data.DeafultGatway;
            }
        }

        public bool UsedDhcp
        {
            get
            {
                return Data.UseDhcp;
            }
        }

        #endregion
    }
}
