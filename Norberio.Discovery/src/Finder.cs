/*
 * Discovers devices over network broadcast managers, serial COM ports, Silabs USB ports and a TCP
 * address sweep, and reports them through events. Each public Find method calls InitSearch to
 * reset the shared tables and arm the deadline timer, then starts its transports. Opened ports are
 * probed with a SearchingDevice, and an identified model is handed to InquireDevice, which
 * connects a model-specific device on its own thread, browses it and adds it to the found list.
 * Port keys in _lstPortOpened and per-device Status entries in _lstFindData gate VerifyCompletion.
 * RaiseCompletedEvent, reached from completion checks or the timer, builds the result and cancels
 * the search.
 */
using System;
using System.Net;
using System.IO.Ports;
using System.Timers;
using System.Collections.Generic;
using System.Threading;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Norberio.Common;
using Norberio.Physical;
using Norberio.Physical.Net;
using SeldeVo;
using Norberio.Tibbo;
using Norberio.Digi;

using System.Management;
using System.Linq;

namespace Norberio.Discovery
{
#region NorberioFinder
    /// <summary>
    /// Class to find Norberio devices.
    /// </summary>
    public class Finder
    {
        #region Enumerations
        /// <summary>
        /// Possible discovery results.
        /// </summary>
        public enum Result : int
        {
            /// <summary>
            /// All visible devices have been discovered.
            /// Note: If using DiscoveryWithTimeout is posible that not all visible devices are discovered and this result code.
            /// </summary>
            Completed,
            /// <summary>
            /// Timeout occured;
            /// </summary>
            Timeout,
        }
        /// <summary>
        /// Search status of a device.
        /// </summary>
        private enum Status : int
        {
            /// <summary>
            /// Per-device progress, kept as the values of _lstFindData and _lstIdentifyFindData.
            /// InquireDevice stores Running, and VerifyCompletion keeps the search open while any
            /// entry is still Running. The browse, close and rack handlers move an entry to Ok, and
            /// OnDeviceCommTimeout moves it to Timeout.
            /// </summary>
            Running,
            Ok,
            Failed,
            Timeout,
        }
        #endregion
        #region EventHandlers
        /// <summary>
        /// Indicates that a discovery is finished 
        /// </summary>
        public event DiscoveryCompletedEventHandler DiscoveryCompleted;
        /// <summary>
        /// Indicates a device was founded
        /// </summary>
        public event DeviceFoundedEventHandler DeviceFounded;
        /// <summary>
        /// Indicates try to connect with a device
        /// </summary>
        public event DeviceConnectionTryEventHandler DeviceTryConnection;
        /// <summary>
        /// Indicates new ethernet device discovered 
        /// </summary>
        public event NewNetDeviceDiscoveredEventHandler NewNetDeviceDiscovered;
        /// <summary>
        /// Indicates a rack was founded
        /// </summary>
        public event RackFoundedEventHandler RackFounded;
        /// <summary>
        /// Indicates Tibbo discovery completed
        /// </summary>
        public event TibboDiscoveryCompletedEventHandler TibboDiscoveryCompleted;
        /// <summary>
        /// Indicates an Ip is duplicated
        /// </summary>
        public event IpDuplicatedEventHandler IpDuplicated;
        #endregion

        #region Private Constants
        /// <summary>
        /// Duration argument passed to both network managers' Search calls in Find and
        /// FindDeviceOnUdpBroadcast. It is separate from the caller's overall search timeout, which
        /// drives _timer.
        /// </summary>
        private const int ETH_SEARCH_MS = 2000;
        /// <summary>
        /// Response timeout that ProcessNetDeviceFounded puts in place of its initial 5000 before
        /// inquiring a supported network product. It goes together with three tries instead of one.
        /// </summary>
        private const int DEFAULT_RESP_TIMEOUT = 1000;
        #endregion

        #region Private Attributes
        /// <summary>
        /// Static, so every Finder instance shares the same COM port list. SerialSearch refreshes
        /// it only when the names from SerialPort.GetPortNames no longer match it, which avoids a
        /// new port information query on each search.
        /// </summary>
        private static List<COMPortInfo> _comports = null;
        /// <summary>
        /// Model filter for the current search. Every filter check in this class treats null or an
        /// empty list as accepting any model. Otherwise a device's model must be in the list before
        /// the device is inquired, listed or reported.
        /// </summary>
        private List<WDevice.Device> _serchingDevices;
        /// <summary>
        /// Search deadline. InitSearch arms it only for a positive timeout; when it elapses,
        /// OnTimer_Tick cancels the search and forces a completion report. Its Elapsed event runs
        /// on a thread-pool thread, so it can overlap the port and device callbacks.
        /// </summary>
        private System.Timers.Timer _timer;
        private bool _running;
        /// <summary>
        /// Count of ports currently being probed. OnOpened or OnClosed raise it when they start a
        /// probe, and it is lowered on a timeout or when a probe's browse completes. It never goes
        /// below zero.
        /// </summary>
        private int _openedPortsNum;
        /// <summary>
        /// Model-specific devices started by InquireDevice, mapped to their progress. The keys are
        /// the device objects themselves: Cancel casts each key to IDeviceConnection to disconnect
        /// it, and VerifyCompletion scans the values for Running.
        /// </summary>
        private Dictionary<object, Status> _lstFindData;
        /// <summary>
        /// Devices browsed again in Identify mode after a normal browse. RaiseCompletedEvent adds
        /// those that have a serial to the found list. It holds back the final report while any of
        /// them has none, unless the timer forced the call.
        /// </summary>
        private Dictionary<object, Status> _lstIdentifyFindData;
        private Dictionary<string, ConnectionData> _lstConnData;
        /// <summary>
        /// Port keys, in the same format as _lstConnData, claimed by a probe or device that is
        /// still using the port. A key already present stops a second probe on that port, and
        /// VerifyCompletion reports nothing while any key remains. The timeout, post-browse close
        /// and rack handlers remove them.
        /// </summary>
        private Dictionary<string, object> _lstPortOpened;
        /// <summary>
        /// Optional set of port keys supplied through PortAvoid. ProcessNetDeviceFounded neither
        /// claims nor inquires a device whose key is in it. It may be null, and the checks allow
        /// for that.
        /// </summary>
        private Dictionary<string, object> _lstPortAvoid;
        /// <summary>
        /// True while SerialSearch enumerates COM ports. VerifyCompletion returns false meanwhile,
        /// so a search cannot complete before serial probing has started.
        /// </summary>
        private bool _serialsearching;
        /// <summary>
        /// Devices collected for the current report, kept unique by Serial.Value through
        /// AddNewDevice. RaiseCompletedEvent copies it into the DiscoveryCompleted arguments and
        /// then clears it. The code that adds or compares entries holds a lock on the collection.
        /// </summary>
        private ObservableCollection<WDevice> _lstFoundDevices;
        /// <summary>
        /// Maps the product name reported by network discovery to a model. ProcessNetDeviceFounded
        /// inquires only products present here. Both "SPLxx" and "SPL2216" resolve to SPL2216.
        /// </summary>
        private static Dictionary<string, WDevice.Device> _supportedEthDevices = new Dictionary<string, WDevice.Device>()
        {
            { "MRK950", WDevice.Device.MRK950 },
            { "MRK960", WDevice.Device.MRK960 },
            { "MRK980", WDevice.Device.MRK980 },
            { "MTK952", WDevice.Device.MTK952 },
            { "MTK952A", WDevice.Device.MTK952A },
            { "MFL", WDevice.Device.MFL },
            { "MFLC", WDevice.Device.MFLC },
            { "MAT288", WDevice.Device.MAT288 },
            { "MAT244", WDevice.Device.MAT244 },
            { "MPA221", WDevice.Device.MPA221 },
            { "MRK920", WDevice.Device.MRK920 },
            { "SPLxx", WDevice.Device.SPL2216 },
            { "SPL2216", WDevice.Device.SPL2216 },
            { "SPL2208", WDevice.Device.SPL2208 }
        };
        /// <summary>
        /// The constructor wires both network managers to the same two handlers. OnNetDeviceFound
        /// and OnNetSearchFinished therefore tell them apart only through the sender.
        /// </summary>
        private TibboMgr _tibboMgr;
        private DigiMgr _digiMgr;
        /// <summary>
        /// Whether network discovery results are connected to. Find sets it to true, and
        /// FindDeviceOnUdpBroadcast takes it from the caller. When it is false, found reports are
        /// ignored and a finished network search cancels the whole search.
        /// </summary>
        private bool _connectNetV2;
        /// <summary>
        /// Set once NetPrecFoundDevices has been cleared during the current search's completion.
        /// Later RaiseCompletedEvent passes then refill the cache without wiping what was just
        /// added. InitSearch resets it.
        /// </summary>
        private bool _PrecFounDeviceCleared;
        #endregion

        #region Public Properties
        /// <summary>
        /// IP used to create the sockets ('0.0.0.0' to any available addapter)
        /// </summary>
        public IPAddress LocalIP
        {
            get;
            set;
        }
        /// <summary>
        /// Serial port baudrare
        /// </summary>
        public int SerialBr
        {
            get;
            set;
        }
        /// <summary>
        /// If the flag connectNetV2 is active, the found devices has this field with true value, to be able to make the identify
        /// </summary>
        public bool IdentifyCh { get; set; }
        /// <summary>
        /// Devices with the same id address found in the communications network.
        /// Key: ip address. Value. list of devices wich use this ip
        /// </summary>
        public Dictionary<IPAddress, List<NetDeviceFound>> SameIPDevices { get; private set; }
        /// <summary>
        /// Indicate if the tread timers is running
        /// </summary>
        public bool IsRunning { get { return this._running; } }
        /// <summary>
        /// Gets or sets the _lstPortAvoid .
        /// </summary>
        public Dictionary<string, object> PortAvoid { get { return this._lstPortAvoid; } set { this._lstPortAvoid = value; } }
        /// <summary>
        /// Net logical devices found
        /// </summary>
        public Dictionary<string, NetDeviceFound> NetFoundDevices {
            get;
            private set;
        }
        /// <summary>
        /// Cache of devices from an earlier completion, keyed by MAC. It holds only devices reached
        /// on LogicPortEth_2 with a non-empty MAC, and ProcessNetDeviceFounded uses it to list a
        /// known device again without reconnecting. It survives InitSearch in incremental mode and
        /// is rebuilt in RaiseCompletedEvent.
        /// </summary>
        private Dictionary<string, WDevice> NetPrecFoundDevices { get; set; }
#endregion
    #region Public Methods
        /// <summary>
        /// Finder constructor
        /// </summary>
        public Finder()
        {
            // The timer gets no interval here. InitSearch sets one only for a positive timeout, so
            // with zero the timer stays stopped and the search ends only when VerifyCompletion
            // succeeds.
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new ElapsedEventHandler(OnTimer_Tick);

            _tibboMgr = new TibboMgr();
            _tibboMgr.SearchFinished += OnNetSearchFinished;
            _tibboMgr.DeviceFoundEvent += OnNetDeviceFound;

            _digiMgr = new DigiMgr();
            _digiMgr.SearchFinished += OnNetSearchFinished;
            _digiMgr.DeviceFoundEvent += OnNetDeviceFound;

            // Defaults used by Find: the serial sweep runs at 115200 and sockets bind to any
            // adapter. Identify browsing stays off unless the caller sets IdentifyCh.
            SerialBr = 115200;
            LocalIP = IPAddress.Any;
            IdentifyCh = false;
            // The collections are created once and later cleared rather than replaced. Handlers
            // and lock statements therefore refer to the same objects for the Finder's lifetime.
            _lstFindData = new Dictionary<object, Status>();
            _lstIdentifyFindData = new Dictionary<object, Status>();
            _lstFoundDevices = new ObservableCollection<WDevice>();
            SameIPDevices = new Dictionary<IPAddress, List<NetDeviceFound>>();
            NetFoundDevices = new Dictionary<string, NetDeviceFound>();
            NetPrecFoundDevices = new Dictionary<string, WDevice>();
            _lstConnData = new Dictionary<string, ConnectionData>();
            _lstPortOpened = new Dictionary<string, object>();
        }
        /// <summary>
        /// Find all devices
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        /// <param name="incremental">Device list is not cleared</param>
        public void Find(List<WDevice.Device> devices, int timeout, bool incremental = true)
        {
            // InitSearch failures are logged and rethrown before any transport starts.
            try
            {
                InitSearch(devices, timeout, incremental);
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                throw e;
            }

            // A full search always connects to network devices. The two clears matter when a
            // search is already running, because InitSearch then only re-arms the timer and leaves
            // these tables untouched. The network managers start first, then the serial sweep at
            // SerialBr, then the Silabs USB sweep.
            _connectNetV2 = true;
            SameIPDevices.Clear();
            NetFoundDevices.Clear();
            _tibboMgr.Search(ETH_SEARCH_MS, LocalIP);
            _digiMgr.Search(ETH_SEARCH_MS, LocalIP);
            SerialSearch(SerialBr);
            UPK300Search();
        }
        /// <summary>
        /// Find devices only on serial port.
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="br">Serching baud rate</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        public void FindDevicesOnSerialPort(List<WDevice.Device> devices, int br, int timeout)
        {
            try
            {
                // InitSearch runs only when no search is active, so this call can add a serial
                // sweep to a running search. In that case the timeout argument is ignored and the
                // running deadline is kept.
                if (!_running)
                {
                    InitSearch(devices, timeout, true);
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                throw e;
            }

            // br applies to this sweep only; SerialBr is left unchanged.
            SerialSearch(br);
        }
        /// <summary>
        /// Find devices only on ethernet port. If is timeout the return value is timeout
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        /// <param name="subnet">subnet</param>
        /// <param name="port">Port remote and local</param>
        /// <param name="min">min local ip byte</param>
        /// <param name="max">max local ip byte</param>
        /// <param name="incremental">Device list is not cleared</param>
        public void FindDevicesOnEthPort(List<WDevice.Device> devices, int timeout, IPAddress subnet, int port, byte min, byte max,
                                        bool incremental = true)
        {
            try
            {
                InitSearch(devices, timeout, incremental);
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                throw e;
            }

            // Probes the subnet addresses whose last byte runs from min to max, each by TCP on
            // port. A min greater than max throws from EthSearch.
            EthSearch(subnet, port, min, max);
        }
        /// <summary>
        /// Find devices only on ethernet port by bolcast. If is timeout the return value is timeout
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        /// <param name="localIP">Local IP</param>
        /// <param name="connectNetV2">Connect to the net devices found</param>
        /// <param name="incremental">Device list is not cleared</param>
        public void FindDeviceOnUdpBroadcast(List<WDevice.Device> devices, int timeout, IPAddress localIP, bool connectNetV2,
                                                bool incremental = true)
        {
            // Unlike in Find, InitSearch errors are not logged here. localIP replaces LocalIP
            // after InitSearch, so it also applies to later searches that use the property, and
            // both managers receive the same address.
            InitSearch(devices, timeout, incremental);
            LocalIP = localIP;
            _connectNetV2 = connectNetV2;
            SameIPDevices.Clear();
            NetFoundDevices.Clear();
            _tibboMgr.Search(ETH_SEARCH_MS, localIP);
            _digiMgr.Search(ETH_SEARCH_MS, LocalIP);
        }
        /// <summary>
        /// Find devices only on UPK ports
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        /// <param name="incremental">Device list is not cleared</param>
        public void FindDeviceOnUpk(List<WDevice.Device> devices, int timeout, bool incremental = true)
        {
            // Probes only Silabs USB ports; the serial and network transports are not started.
            InitSearch(devices, timeout, incremental);
            UPK300Search();
        }
        /// <summary>
        /// CancelDiscovery search
        /// </summary>
        public void Cancel()
        {
            // Stopping the timer and clearing _running first makes OnOpened and OnClosed ignore
            // port events that arrive later, and keeps OnDeviceCommTimeout from reporting
            // completion. Each tracked device whose port is open is disconnected. An exception
            // from any entry is logged and ends the loop. _lstFindData itself is not cleared, so
            // VerifyCompletion still sees its entries.
            _timer.Stop();
            _running = false;
            try
            {
                foreach (KeyValuePair<object, Status> item in _lstFindData)
                {
                    IDeviceConnection iConn = (IDeviceConnection)item.Key;
                    if (iConn != null && iConn.IsPortOpened)
                    {
                        iConn.Disconnect();
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceException(e);
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Net device founded handler
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="device"></param>
        /// <returns> </returns>
        private void ProcessNetDeviceFounded(NetDevFinder manager, NetDeviceFound device)
        {
            // Handles one network-reported device; a MAC already seen in this search is ignored. A
            // new MAC is recorded and announced. If another recorded MAC shares its IP, both go
            // into SameIPDevices, IpDuplicated is raised and the device is not connected.
            // Otherwise a report that says the device is connected drops the MAC from the cache.
            // An unconnected device is either listed from the cache or given Ethernet connection
            // data and inquired, after its port key is claimed.
            bool doSearch = true;
            lock (NetFoundDevices)
            {
                doSearch = !NetFoundDevices.ContainsKey(device.MAC);
            }
            if (doSearch)
            {
                lock (NetFoundDevices)
                {
                    NetFoundDevices.Add(device.MAC, device);
                    if (NewNetDeviceDiscovered != null)
                    {
                        NewNetDeviceDiscovered(this, new NetDeviceFoundEventArgs(device));
                    }
                    foreach (var idDevice in NetFoundDevices)
                    {
                        if (idDevice.Key != device.MAC && idDevice.Value.IP.Equals(device.IP))
                        {//Mismo IP diferente dispositivo
                            if (!SameIPDevices.ContainsKey(device.IP))
                            {
                                SameIPDevices.Add(device.IP, new List<NetDeviceFound>());
                            }
                            int cont = 0;
                            for (; cont < SameIPDevices[device.IP].Count; cont++)
                            {
                                if (SameIPDevices[device.IP][cont].MAC == idDevice.Value.MAC) break;
                            }
                            if (cont == SameIPDevices[device.IP].Count)
                                SameIPDevices[device.IP].Add(idDevice.Value);
                            SameIPDevices[device.IP].Add(device);
                            if (IpDuplicated != null)
                            {
                                IpDuplicated(this, new IpDuplicatedEventArgs(device.IP.ToString(), SameIPDevices[device.IP]));
                            }
                            // Leaves the method at the first conflict, so this call connects
                            // neither device on a shared address. IpDuplicated carries the whole
                            // list for that address.
                            return;
                        }
                    }
                }
                // A device reported as already connected is removed from the cache. Its next
                // sighting then goes through a fresh inquiry instead of reusing the earlier device
                // object.
                if (!device.IsConnected)
                {
                    WDevice.BrowsingMode browsingMode = WDevice.BrowsingMode.Normal;
                    bool newDevice = true;
                    lock (NetPrecFoundDevices)
                    {
                        // The cached device is reused only when its recorded remote IP and port
                        // still match the report, and its main processor was browsed in the mode
                        // this search would use: Identify when IdentifyCh is set, otherwise
                        // Normal. A changed address, or a browse in the other mode, makes it a new
                        // device.
                        if (NetPrecFoundDevices.ContainsKey(device.MAC))
                        {
                            var connDevPrec = WDevice.GetIConnection(NetPrecFoundDevices[device.MAC]);
                            if (device.IP.ToString() == connDevPrec.ConnectionData.Eth.RemoteIP.ToString() &&
                                device.Port == connDevPrec.ConnectionData.Eth.IpPort)
                            {
                                if (IdentifyCh)
                                {
                                    browsingMode = WDevice.BrowsingMode.Identify;
                                }
                                if (NetPrecFoundDevices[device.MAC].MainProcessor.Browsed &&
                                    NetPrecFoundDevices[device.MAC].MainProcessor.BrowseData.Mode == browsingMode)
                                {
                                    newDevice = false;
                                }
                            }
                        }
                    }
                    if (newDevice)
                    {
                        // Ethernet connection data built from the report. Psw is empty, and
                        // RespTimeout starts at 5000 with one try; both are changed below only for
                        // a device that is actually inquired.
                        var connData = new ConnectionData
                        {
                            LogicalPort = ConnectionData.LogicPort.LogicPortEth_2,
                            PhysicalPort = ConnectionData.PhyPort.PhyPortEth,
                            Eth =
                            {
                                RemoteIP = device.IP,
                                LocalIP = LocalIP,
                                IpPort = device.Port,
                                MAC = device.MAC,
                                SubnetMask = device.NetMask,
                                DefGateway = device.DefGateway,
                                Fw = device.Fw
                            },
                            Psw = "",
                            RespTimeout = 5000,
                            MaxTries = 1,
                            SendOpenCmd = false
                        };

                        // printLessConn stays true, which means skip the inquiry, unless this call
                        // claims the port key. The key follows the format shared with
                        // InquireDevice and the port handlers; for the Ethernet data built above
                        // it is the remote IP text plus the local IP text.
                        string sKey = "";
                        bool printLessConn = true;
                        switch (connData.PhysicalPort)
                        {
                            case ConnectionData.PhyPort.PhyPortSerial:
                                sKey = connData.Serial.Name;
                                lock (_lstPortOpened)
                                {
                                    try
                                    {
                                        if (_lstPortAvoid != null && _lstPortAvoid.ContainsKey(sKey))
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.TraceException(ex);
                                    }
                                    if (!_lstPortOpened.ContainsKey(sKey))
                                    {
                                        _lstPortOpened.Add(sKey, null);
                                        printLessConn = false;
                                    }
                                }
                                break;
                            case ConnectionData.PhyPort.PhyPortEth:
                                sKey = connData.Eth.RemoteIP.ToString() + connData.Eth.LocalIP.ToString();
                                lock (_lstPortOpened)
                                {
                                    try
                                    {
                                        // A key on the avoid list breaks out of the switch with
                                        // printLessConn still true, so the device is not inquired.
                                        // Leaving the lock block releases the lock.
                                        if (_lstPortAvoid != null && _lstPortAvoid.ContainsKey(sKey))
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.TraceException(ex);
                                    }
                                    // Claiming the key blocks a second probe of the same address,
                                    // for example from a TCP sweep reaching OnClosed. It also
                                    // holds VerifyCompletion off until a timeout, close or rack
                                    // handler releases it.
                                    if (!_lstPortOpened.ContainsKey(sKey))
                                    {
                                        _lstPortOpened.Add(sKey, null);
                                        printLessConn = false;
                                    }
                                }
                                break;
                            case ConnectionData.PhyPort.PhyPortSilabs:
                                sKey = connData.Silabs.DeviceIndex.ToString();
                                lock (_lstPortOpened)
                                {
                                    try
                                    {
                                        if (_lstPortAvoid != null && _lstPortAvoid.ContainsKey(sKey))
                                        {
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.TraceException(ex);
                                    }
                                    if (!_lstPortOpened.ContainsKey(sKey))
                                    {
                                        _lstPortOpened.Add(sKey, null);
                                        printLessConn = false;
                                    }
                                }
                                break;
                        }

                        // Inquires only products present in _supportedEthDevices that also pass
                        // the model filter. It allows up to three tries with the shorter
                        // DEFAULT_RESP_TIMEOUT.
                        if (!printLessConn && _supportedEthDevices.ContainsKey(device.Product))
                        {
                            WDevice.Device deviceModel = _supportedEthDevices[device.Product];
                            if (_serchingDevices == null || _serchingDevices.Count == 0 ||
                                _serchingDevices.Contains(deviceModel))
                            {
                                connData.MaxTries = 3;
                                connData.RespTimeout = DEFAULT_RESP_TIMEOUT;
                                InquireDevice(deviceModel, connData);
                            }
                        }
                    }
                    else
                    {
                        // A cached device is listed again without connecting. No DeviceFounded
                        // event is raised for it here; it reaches the caller through the
                        // DiscoveryCompleted list.
                        AddNewDevice(NetPrecFoundDevices[device.MAC]);
                    }
                }
                else
                {
                    lock (NetPrecFoundDevices)
                    {
                        if (NetPrecFoundDevices.ContainsKey(device.MAC))
                        {
                            NetPrecFoundDevices.Remove(device.MAC);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnNetDeviceFound
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNetDeviceFound(object sender, NetDeviceFoundEventArgs e)
        {
            // Live report from either network manager during its search. It is processed only
            // while _connectNetV2 is set; a sender that is not a NetDevFinder is ignored.
            NetDevFinder manager = sender as NetDevFinder;

            if (manager != null && _connectNetV2)
            {
                ProcessNetDeviceFounded(manager, e.Device);
            }
        }

        /// <summary>
        /// End of one network manager's search. Each device it found goes through
        /// ProcessNetDeviceFounded again, where MACs already handled from live reports are dropped,
        /// so nothing is inquired twice. Completion is then checked, which also needs the other
        /// manager to have finished. With _connectNetV2 cleared, the first manager to finish
        /// cancels the whole search and no DiscoveryCompleted is raised here.
        /// TibboDiscoveryCompleted fires for either manager with that manager's results. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        private void OnNetSearchFinished(object sender, EventArgs e)
        {
            try
            {
                NetDevFinder manager = sender as NetDevFinder;
                if (manager != null)
                {
                    if (_connectNetV2)
                    {
                        if (manager.FoundDevices.Count > 0)
                        {
                            foreach (NetDeviceFound device in manager.FoundDevices.Values)
                            {
                                ProcessNetDeviceFounded(manager, device);
                            }
                            if (VerifyCompletion())
                            {
                                RaiseCompletedEvent();
                            }
                        }
                        else if (VerifyCompletion())
                        {
                            RaiseCompletedEvent();
                        }
                    }
                    else
                    {
                        Cancel();
                    }
                    if (TibboDiscoveryCompleted != null)
                    {
                        TibboDiscoveryCompleted(this, new TibboDiscoveryCompletedEventArgs(manager.FoundDevices));
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceException(error);
            }
        }
        /// <summary>
        /// Initialize and start a mass search
        /// </summary>
        /// <param name="devices">Device Model list</param>
        /// <param name="timeout">Serching time in mili seconds if it is 0 no finish</param>
        /// <param name="incremental">Device list is not cleared</param>
        private void InitSearch(List<WDevice.Device> devices, int timeout, bool incremental = true)
        {
            // While a search runs, a new call only restarts the deadline. With timeout 3000 the
            // timer is stopped and started again, giving a full 3000 ms from now. The filter,
            // tables and incremental flag of the running search stay as they were, and a zero
            // timeout leaves the current timer alone.
            if (_running)
            {
                if (timeout > 0)
                {
                    _timer.Stop();
                    _timer.Interval = timeout;
                    _timer.Start();
                }
                return;
            }
            // A fresh search empties the search tables and resets the cache flag. It keeps the
            // caller's avoid list, and in incremental mode also NetPrecFoundDevices, so
            // ProcessNetDeviceFounded can reuse devices from the previous completion.
            _openedPortsNum = 0;
            _lstFindData.Clear();
            _lstIdentifyFindData.Clear();
            _lstFoundDevices.Clear();
            _PrecFounDeviceCleared = false;
            if (!incremental)
            {
                NetPrecFoundDevices.Clear();
            }
            _lstConnData.Clear();
            NetFoundDevices.Clear();
            SameIPDevices.Clear();
            _lstPortOpened.Clear();
            // A null list leaves the filter null, which every filter check treats as accepting any
            // model.
            _serchingDevices = null;
            if (devices != null)
            {
                _serchingDevices = devices;
            }
            // Only a positive timeout arms the timer, since System.Timers.Timer rejects an
            // interval of zero or less. With no timer the search ends only through
            // VerifyCompletion.
            _running = true;
            if (timeout > 0)
            {
                _timer.Interval = timeout;
                _timer.Start();
            }
        }

        /// <summary>
        /// Start serial search
        /// </summary>
        /// <param name="br">baud rate</param>
        private void SerialSearch(int br)
        {
            try
            {
                // Holds VerifyCompletion off while the port list is built. The flag is cleared
                // below even when enumeration throws.
                _serialsearching = true;
                String[] Ports = SerialPort.GetPortNames();
                if (Ports != null && Ports.Length > 0)
                {
                    // The cache is refreshed when it is missing, has a different count, or lacks
                    // any reported name. Example: a cache of COM1, COM3 and reported names COM1,
                    // COM4 have equal counts, but COM4 matches no "COM" plus number entry, so the
                    // list is queried again. When the system reports no ports, the old cache is
                    // kept and still probed below.
                    bool newPorts = false;
                    if (_comports == null)
                    {
                        newPorts = true;
                    }
                    else if (_comports.Count != Ports.Length)
                    {
                        newPorts = true;
                    }
                    else
                    {
                        for (int i = 0; i < Ports.Length; i++)
                        {
                            int j = 0;
                            for (; j < _comports.Count; j++)
                            {
                                if ("COM" + _comports[j].COM.ToString() == Ports[i])
                                {
                                    break;
                                }
                            }
                            if (j == _comports.Count)
                            {
                                newPorts = true;
                                break;
                            }
                        }
                    }

                    if (newPorts)
                    {
                        // The timer is paused during the port query. Stopping and starting a
                        // System.Timers.Timer restarts its interval, so the deadline counts again
                        // in full from after the query.
                        bool timerWasOn = _timer.Enabled;
                        _timer.Stop();
                        _comports = COMPortInfo.GetCOMPortsInfo();
                        if (timerWasOn)
                        {
                            _timer.Start();
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceException(error, "Find serial ports");
            }
            _serialsearching = false;
            // Each cached port is opened through a SerialCommMgr only to learn whether it can be
            // opened; OnOpened then starts the actual probe. Open errors are logged per port, so
            // one failing port does not stop the others.
            if (_comports != null)
            {
                foreach (COMPortInfo c in _comports)
                {
                    // Ports whose DeviceID contains the given identifier, or whose description
                    // contains "UPKmini", use LogicPortSerieSilabs44. OnOpened and OnClosed give
                    // such ports two tries, an open command and a DeviceTryConnection event.
                    ConnectionData.LogicPort lp = ConnectionData.LogicPort.LogicPortSerie_1;
                    if (c.DeviceID != null && c.DeviceID.Contains("VID_2860&PID_1003"))
                    {
                        lp = ConnectionData.LogicPort.LogicPortSerieSilabs44;
                    }
                    if (c.Description.Contains("UPKmini"))
                    {
                        lp = ConnectionData.LogicPort.LogicPortSerieSilabs44;
                    }
                    CommMgr comm = new SerialCommMgr("COM" + c.COM.ToString(), br, lp);
                    comm.Opened += new EventHandler(OnOpened);
                    comm.SendMaxTries = 1;
                    try
                    {
                        comm.Close();
                        comm.Open();
                    }
                    catch (Exception ex)
                    {
                        Log.TraceException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Start UPK search
        /// </summary>
        private void UPK300Search()
        {
            // Only the number of Silabs USB devices returned is used. Each is opened by its index,
            // and the resulting Opened event leads to OnOpened as for serial ports.
            string[] devices = SilabsCommMgr.FindSiUSBDevices();

            if (devices != null)
            {
                for (int i = 0; i < devices.Length; i++)
                {
                    SilabsCommMgr comm = new SilabsCommMgr(i);
                    comm.Opened += new EventHandler(OnOpened);
                    comm.SendMaxTries = 1;
                    try
                    {
                        comm.Close();
                        comm.Open();
                    }
                    catch (Exception e)
                    {
                        Log.TraceException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Start ethernet search
        /// </summary>
        /// <param name="subnet">subnet</param>
        /// <param name="port">Port remote and local</param>
        /// <param name="min">min local ip byte</param>
        /// <param name="max">max local ip byte</param>
        private void EthSearch(IPAddress subnet, int port, byte min, byte max)
        {

            if (min > max)
            {
                throw new Exception("Invalid min and max values.");
            }
            byte[] ipbytes = subnet.GetAddressBytes();
            for (int i = min; i <= max; i++)
            {
                ipbytes[3] = (byte)i;
                SerchEthOnIp(new IPAddress(ipbytes), port);
            }
        }
        /// <summary>
        /// Search on IP
        /// </summary>
        /// <param name="ip">ip</param>
        /// <param name="port">Port</param>
        private void SerchEthOnIp(IPAddress ip, int port)
        {
            // Each address gets its own TCP EthCommMgr and a background thread for Open. Slow
            // connects therefore neither block the caller nor keep the process running, and
            // results arrive through OnOpened.
            CommMgr comm = new EthCommMgr(ip, LocalIP, port, EthCommMgr.IpProtocol.Tcp, false);
            comm.Opened += new EventHandler(OnOpened);
            comm.SendMaxTries = 1;
            var t = new Thread(OpenEthPort)
            {
                IsBackground = true
            };
            t.Start(comm);
        }
        /// <summary>
        /// Open Ethernet port
        /// </summary>
        /// <param name="obj">EthCommMgr object to open</param>
        private void OpenEthPort(object obj)
        {
            // Thread entry for SerchEthOnIp. Open failures are logged, so the thread ends without
            // rethrowing.
            EthCommMgr comm = obj as EthCommMgr;
            try
            {
                comm.Open();
            }
            catch (Exception e)
            {
                Log.TraceException(e);
            }
        }
        /// <summary>
        /// Start search on device
        /// </summary>
        /// <param name="model">model</param>
        /// <param name="connData">connection data</param>
        private void InquireDevice(WDevice.Device model, ConnectionData connData)
        {
            // Creates the model-specific device for a model and sets the application protocol on
            // the caller's connData, which is changed in place. Several models share one class;
            // for example, MRK950 and MRK960 both build a Rack. A model without a case leaves dev
            // null and nothing is started.
            IDeviceConnection dev = null;
            switch (model)
            {
                case WDevice.Device.MTK952:
                case WDevice.Device.MTK952A:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MTK952.MTK952();
                    break;
                case WDevice.Device.MPA221:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPA221.MPA221();
                    break;
                case WDevice.Device.MRK980:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProt2;
                    dev = new Devices.MRK980.MRK980();
                    break;
                case WDevice.Device.MFL:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MFL.MFL();
                    break;
                case WDevice.Device.MFLC:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MFLC.MFLC();
                    break;
                case WDevice.Device.MAT288:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MAT2xx.MAT288();
                    break;
                case WDevice.Device.MAT244:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MAT2xx.MAT244();
                    break;
                case WDevice.Device.MRK920_24xx:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR30Iem.MPR30Iem();
                    break;
                case WDevice.Device.MRK920_24xxD:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR30Eng.MPR30Eng();
                    break;
                case WDevice.Device.MPR50Iem:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR50Iem.MPR50Iem();
                    break;
                case WDevice.Device.MPR50Ifb:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR50Ifb.MPR50Ifb();
                    break;
                case WDevice.Device.MPR51Eng:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR51Eng.MPR51Eng();
                    break;
                case WDevice.Device.MPR52Eng:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MPR52Eng.MPR52Eng();
                    break;
                case WDevice.Device.MCR42:
                case WDevice.Device.MCR42Old:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MCR42.MCR42();
                    break;
                case WDevice.Device.MRK960:
                case WDevice.Device.MRK950:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.MRK9x0.Rack();
                    break;
                case WDevice.Device.MTP30:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProt;
                    dev = new Devices.MtpMth.MTP30.MTP30(model);
                    break;
                case WDevice.Device.FAN33:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.FAN33.FAN33();
                    break;
                case WDevice.Device.FRKv4:
                case WDevice.Device.FRKv5:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.FAN33.FRKv5();
                    break;
                case WDevice.Device.BBOX3:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp;
                    dev = new Devices.BBOX3.BBOX3();
                    break;
                case WDevice.Device.MRK920:
                    // Only this model uses the native protocol. It also gets a fixed password,
                    // which OnDeviceConnectionOpened passes to Browse.
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioNative;
                    connData.Psw = "NORBERIO WIRELESS";
                    dev = new Devices.MRK920.MRK920();
                    break;
                case WDevice.Device.SPL2216:
                case WDevice.Device.SPL2208:
                    connData.AppProtocol = ConnectionData.ApplicationProtocol.NorberioProt2;
                    dev = new Devices.SPL22xx.SPL22xx();
                    break;
            }

            if (dev != null)
            {
                // A physical port outside the three known kinds returns without starting anything.
                string sKey = "";
                switch (connData.PhysicalPort)
                {
                    case ConnectionData.PhyPort.PhyPortSerial:
                        sKey = connData.Serial.Name;
                        break;
                    case ConnectionData.PhyPort.PhyPortEth:
                        sKey = connData.Eth.RemoteIP.ToString() + connData.Eth.LocalIP.ToString();
                        break;
                    case ConnectionData.PhyPort.PhyPortSilabs:
                        sKey = connData.Silabs.DeviceIndex.ToString();
                        break;
                    default:
                        return;
                }
                // The first inquiry on a port key wins. The device is entered as Running before
                // its thread starts, so VerifyCompletion cannot complete while it connects, and
                // DeviceTryConnection is raised before Connect runs. Racks also report through
                // RackBuilt.
                if (!_lstConnData.ContainsKey(sKey))
                {
                    _lstConnData.Add(sKey, connData);
                    dev.ConnectionOpened += new EventHandler(OnDeviceConnectionOpened);
                    dev.Timeout += new Protocol.Msg.EventHandler(OnDeviceCommTimeout);
                    dev.BrowseCompleted += new EventHandler(OnDeviceBrowseCompleted);
                    if (dev is WRack)
                    {
                        ((WRack)dev).RackBuilt += new EventHandler(OnRackBuilded);
                    }
                    lock (_lstFindData)
                    {
                        _lstFindData.Add(dev, Status.Running);
                    }
                    if (DeviceTryConnection != null)
                    {
                        DeviceTryConnection(this, new DeviceConnectionTryEventArgs(dev, connData));
                    }
                    // Connect runs on a new thread that, unlike the Ethernet open threads, is not
                    // marked background. A pending Connect can therefore keep the process running
                    // until it returns.
                    Thread Hilo = new Thread(new ParameterizedThreadStart(ConnectThreadWorker));
                    Hilo.Start(new Tuple<object, object>(dev, connData));
                }
            }
        }
        /// <summary>
        /// Unpacks the device and connection data from the tuple built by InquireDevice. Connect
        /// failures are only logged; progress is reported through the device's ConnectionOpened and
        /// Timeout events.
        /// </summary>
        public void ConnectThreadWorker(object parameterObject) //Delegate method for the thread
        {

            Tuple<object, object> parameters = (Tuple<object, object>)parameterObject;

            IDeviceConnection dev = (IDeviceConnection)parameters.Item1;
            ConnectionData connData = (ConnectionData)parameters.Item2;
            try
            {
                dev.Connect(connData);
            }
            catch (Exception e)
            {
                Log.TraceException(e);
            }
        }
        /// <summary>
        /// OnTimer Tick
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void OnTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Cancel runs first, so ports are disconnected and late callbacks are ignored.
            // RaiseCompletedEvent(true) then reports whatever was collected, even if identify
            // browses or connections are still pending.
            Cancel();
            RaiseCompletedEvent(true);
        }
        /// <summary>
        /// OnOpened
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOpened(object sender, EventArgs e)
        {
            // Opened comes from the port managers created by the serial, Silabs and TCP sweeps. If
            // the port opened, it is closed again and probing continues in OnClosed once the port
            // is free. If it did not open and the search is running, a probe starts here directly
            // without claiming a port key. The probe's constructor is told whether the manager's
            // logical port is LogicPortEth_2.
            CommMgr comm = sender as CommMgr;
            if (comm != null)
            {
                if (comm.IsOpen)
                {
                    comm.Closed += new EventHandler(OnClosed);
                    comm.Close();
                }
                else if (_running)
                {
                    _openedPortsNum++;
                    IDeviceConnection dev = new SearchingDevice(comm.LogicPort == ConnectionData.LogicPort.LogicPortEth_2);
                    dev.ConnectionOpened += new EventHandler(OnDeviceConnectionOpened);
                    dev.BrowseCompleted += new EventHandler(OnSerchingDeviceBrowseCompleted);
                    dev.Timeout += new Protocol.Msg.EventHandler(OnDeviceCommTimeout);
                    // Probe connection data: classic transport, application protocol, empty
                    // password, a 5000 ms response timeout, and no open command unless the port
                    // kind below needs one.
                    ConnectionData connData = new ConnectionData
                    {
                        Psw = "",
                        LogicalPort = comm.LogicPort,
                        PhysicalPort = comm.PhysicalPort,
                        AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp,
                        TransProtocol = ConnectionData.TransportProtocol.TransportProtocolClassic,
                        RespTimeout = 5000,
                        SendOpenCmd = false
                    };
                    bool folderPrintLessConn = false;
                    switch (comm.PhysicalPort)
                    {
                        case ConnectionData.PhyPort.PhyPortSerial:
                            SerialCommMgr scomm = comm as SerialCommMgr;
                            connData.Serial.BaudRate = scomm.BaudRate;
                            connData.Serial.Name = scomm.COM;
                            if (comm.LogicPort == ConnectionData.LogicPort.LogicPortSerieSilabs44)
                            {
                                //UPKmini
                                connData.MaxTries = 2;
                                connData.SendOpenCmd = true;
                                folderPrintLessConn = true;
                            }
                            else
                            {
                                connData.MaxTries = 1;
                            }
                            break;
                        case ConnectionData.PhyPort.PhyPortEth:
                            EthCommMgr ecomm = comm as EthCommMgr;
                            connData.Eth.RemoteIP = ecomm.RemoteIP;
                            connData.Eth.LocalIP = ecomm.LocalIP;
                            connData.Eth.IpPort = ecomm.IpRemotePort;
                            connData.Eth.MAC = "";
                            connData.MaxTries = 3;
                            break;
                        case ConnectionData.PhyPort.PhyPortSilabs:
                            folderPrintLessConn = true; //UPK55xx//
                            SilabsCommMgr upkComm = comm as SilabsCommMgr;
                            connData.Silabs.DeviceIndex = upkComm.SiUsbDevIndex;
                            connData.MaxTries = 2;
                            // A Silabs port whose name is not "upk300" skips the generic probe and
                            // is inquired straight away as an MRK960 with three tries. The counter
                            // increment is undone, and the probe created above is dropped.
                            if (upkComm.DeviceName != "upk300")//upk550
                            {
                                connData.MaxTries = 3;
                                InquireDevice(WDevice.Device.MRK960, connData);//Hay que meterlo por tratarse de un puerto UPK
                                _openedPortsNum--;
                                return;
                            }
                            break;
                        default:
                            return;
                    }
                    if (dev != null)
                    {
                        if (dev is WRack)
                        {
                            ((WRack)dev).RackBuilt += new EventHandler(OnRackBuilded);
                        }
                        // Connect runs on the event's thread here, unlike in InquireDevice.
                        // DeviceTryConnection follows only for UPKmini serial and Silabs ports,
                        // and only after Connect has returned.
                        dev.Connect(connData);
                        if (folderPrintLessConn)
                        {
                            if (DeviceTryConnection != null)
                            {
                                DeviceTryConnection(this, new DeviceConnectionTryEventArgs(dev, connData));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnClosed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClosed(object sender, EventArgs e)
        {
            // Continues a probe after the sweep's manager has released the port, and is ignored
            // once the search is no longer running. The handler is removed first, so a later close
            // of the same manager does not start a second probe.
            if (_running)
            {
                CommMgr comm = sender as CommMgr;
                if (comm != null)
                {
                    comm.Closed -= new EventHandler(OnClosed);
                    _openedPortsNum++;
                    IDeviceConnection dev = new SearchingDevice(comm.LogicPort == ConnectionData.LogicPort.LogicPortEth_2);
                    string sKey = "";
                    dev.ConnectionOpened += new EventHandler(OnDeviceConnectionOpened);
                    dev.BrowseCompleted += new EventHandler(OnSerchingDeviceBrowseCompleted);
                    dev.Timeout += new Protocol.Msg.EventHandler(OnDeviceCommTimeout);
                    ConnectionData connData = new ConnectionData
                    {
                        Psw = "",
                        LogicalPort = comm.LogicPort,
                        PhysicalPort = comm.PhysicalPort,
                        AppProtocol = ConnectionData.ApplicationProtocol.NorberioProtApp,
                        TransProtocol = ConnectionData.TransportProtocol.TransportProtocolClassic,
                        RespTimeout = 5000,
                        SendOpenCmd = false
                    };
                    bool printLessConn = false;
                    switch (comm.PhysicalPort)
                    {
                        case ConnectionData.PhyPort.PhyPortSerial:
                            SerialCommMgr scomm = comm as SerialCommMgr;
                            connData.Serial.BaudRate = scomm.BaudRate;
                            connData.Serial.Name = scomm.COM;
                            sKey = connData.Serial.Name;
                            // Claiming the key here stops a second probe of a port that is already
                            // claimed, for example an address that ProcessNetDeviceFounded is
                            // already inquiring. The probe is then abandoned.
                            lock (_lstPortOpened)
                            {
                                if (!_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Add(sKey, null);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            if (comm.LogicPort == ConnectionData.LogicPort.LogicPortSerieSilabs44)
                            {
                                printLessConn = true;
                                connData.MaxTries = 2;
                                connData.SendOpenCmd = true;
                            }
                            else
                            {
                                connData.MaxTries = 1;
                            }
                            break;
                        case ConnectionData.PhyPort.PhyPortEth:
                            EthCommMgr ecomm = comm as EthCommMgr;
                            connData.Eth.RemoteIP = ecomm.RemoteIP;
                            connData.Eth.LocalIP = ecomm.LocalIP;
                            connData.Eth.IpPort = ecomm.IpRemotePort;
                            connData.Eth.MAC = "";
                            connData.MaxTries = 3;
                            sKey = connData.Eth.RemoteIP.ToString() + connData.Eth.LocalIP.ToString();
                            lock (_lstPortOpened)
                            {
                                if (!_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Add(sKey, null);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            break;
                        case ConnectionData.PhyPort.PhyPortSilabs:
                            printLessConn = true;
                            SilabsCommMgr upkComm = comm as SilabsCommMgr;
                            connData.Silabs.DeviceIndex = upkComm.SiUsbDevIndex;
                            connData.MaxTries = 2;
                            sKey = connData.Silabs.DeviceIndex.ToString();
                            lock (_lstPortOpened)
                            {
                                if (!_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Add(sKey, null);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            // Silabs ports other than "upk300" go directly to InquireDevice as
                            // MRK960, with the key already claimed here; the rack handlers release
                            // it later.
                            if (upkComm.DeviceName != "upk300")//upk550
                            {
                                connData.MaxTries = 3;
                                InquireDevice(WDevice.Device.MRK960, connData);//Hay que meterlo por tratarse de un puerto UPK
                                _openedPortsNum--;
                                return;
                            }
                            break;
                        default:
                            return;
                    }
                    if (dev != null)
                    {
                        if (dev is WRack)
                        {
                            ((WRack)dev).RackBuilt += new EventHandler(OnRackBuilded);
                        }
                        dev.Connect(connData);
                        if (printLessConn)
                        {
                            if (DeviceTryConnection != null)
                            {
                                DeviceTryConnection(this, new DeviceConnectionTryEventArgs(dev, connData));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnConnected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceConnectionOpened(object sender, EventArgs e)
        {
            // Shared by probes and model-specific devices: each opened connection is browsed in
            // Normal mode with the connection's password, which is empty for all models but
            // MRK920.
            IDeviceConnection dev = sender as IDeviceConnection;
            if (dev != null)
            {
                dev.Browse(WDevice.BrowsingMode.Normal, dev.ConnectionData.Psw);
            }
        }
        /// <summary>
        /// OnCommTimeout
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceCommTimeout(object sender, Protocol.Msg.MsgEventArgs e)
        {
            // A communication timeout releases the device's port key, so the port can be probed
            // again and VerifyCompletion is not held off by it; the device is then disconnected.
            // Exceptions are logged, and the probe counter is lowered in either case. Only devices
            // tracked in _lstFindData are marked Timeout; probes are not tracked there.
            IDeviceConnection dev = sender as IDeviceConnection;
            if (dev != null)
            {
                try
                {
                    string sKey = "";
                    switch (dev.ConnectionData.PhysicalPort)
                    {
                        case ConnectionData.PhyPort.PhyPortSerial:
                            sKey = dev.ConnectionData.Serial.Name;
                            lock (_lstPortOpened)
                            {
                                if (_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Remove(sKey);
                                }
                            }
                            break;
                        case ConnectionData.PhyPort.PhyPortEth:
                            sKey = dev.ConnectionData.Eth.RemoteIP.ToString() + dev.ConnectionData.Eth.LocalIP.ToString();
                            lock (_lstPortOpened)
                            {
                                if (_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Remove(sKey);
                                }
                            }
                            break;
                        case ConnectionData.PhyPort.PhyPortSilabs:
                            sKey = dev.ConnectionData.Silabs.DeviceIndex.ToString();
                            lock (_lstPortOpened)
                            {
                                if (_lstPortOpened.ContainsKey(sKey))
                                {
                                    _lstPortOpened.Remove(sKey);
                                }
                            }
                            break;
                    }
                    dev.Disconnect();
                }
                catch (Exception error)
                {
                    Log.TraceException(error);
                }
                finally
                {
                    if (_openedPortsNum > 0)
                    {
                        _openedPortsNum--;
                    }
                }
                if (_lstFindData.ContainsKey(dev))
                {
                    _lstFindData[dev] = Status.Timeout;
                }
                // Completion is checked only while the search is running; after Cancel the timer
                // path produces the report.
                if (_running && VerifyCompletion())
                {
                    RaiseCompletedEvent();
                }
            }
        }
        /// <summary>
        /// OnSerchingDeviceBroseCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSerchingDeviceBrowseCompleted(object sender, EventArgs e)
        {
            // A probe has finished browsing. If no model-specific inquiry exists for its port key,
            // the probe is disconnected and OnCloseAfterSerchingDeviceBrowseCompleted continues
            // with the identified model; otherwise the probe is left alone. The port key stays
            // claimed across this handoff. Unknown port kinds return, but the counter is still
            // lowered in finally.
            WDevice dev = sender as WDevice;
            if (dev != null)
            {
                try
                {
                    IDeviceConnection conn = (IDeviceConnection)dev;
                    string sKey = "";
                    switch (conn.ConnectionData.PhysicalPort)
                    {
                        case ConnectionData.PhyPort.PhyPortSerial:
                            sKey = conn.ConnectionData.Serial.Name;
                            break;
                        case ConnectionData.PhyPort.PhyPortEth:
                            sKey = conn.ConnectionData.Eth.RemoteIP.ToString() + conn.ConnectionData.Eth.LocalIP.ToString();
                            break;
                        case ConnectionData.PhyPort.PhyPortSilabs:
                            sKey = conn.ConnectionData.Silabs.DeviceIndex.ToString();
                            break;
                        default:
                            return;
                    }
                    if (!_lstConnData.ContainsKey(sKey))
                    {
                        conn.ConnectionClosed += new EventHandler(OnCloseAfterSerchingDeviceBrowseCompleted);
                        conn.Disconnect();
                    }
                }
                catch (Exception error)
                {
                    Log.TraceException(error);
                }
                finally
                {
                    if (_openedPortsNum > 0)
                    {
                        _openedPortsNum--;
                    }
                }
            }
        }
        /// <summary>
        /// OnCloseAfterSerchingDeviceBroseCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseAfterSerchingDeviceBrowseCompleted(object sender, EventArgs e)
        {
            // Runs once the probe's port is closed, for models that pass the filter. Ethernet
            // devices are also passed to ProcessNetDeviceFounded as a network report built from
            // the probe's connection data, which records the MAC and checks for a shared IP. While
            // the port key is still claimed, as after OnClosed, that call does not inquire again.
            // InquireDevice then starts the model-specific connection with the probe's connection
            // data, even when the network step threw.
            WDevice dev = sender as WDevice;
            if (dev != null)
            {
                if (_serchingDevices == null || _serchingDevices.Count == 0 || _serchingDevices.Contains(dev.DeviceModel))
                {
                    try
                    {
                        ConnectionData connData = ((IDeviceConnection)dev).ConnectionData;
                        if (connData.PhysicalPort == ConnectionData.PhyPort.PhyPortEth)
                        {
                            ProcessNetDeviceFounded(null, new NetDeviceFound(connData.Eth.RemoteIP, connData.Eth.SubnetMask, 
                                                                            connData.Eth.DefGateway, connData.Eth.MAC,connData.Eth.Fw, 
                                                                            connData.Eth.IpPort, "", WDevice.GetDeviceModelName(dev.DeviceModel),
                                                                            false, null, false, false, NetDeviceFound.NetDeviceType.TIBBO, LocalIP));
                        }
                    }
                    catch (Exception error)
                    {
                        Log.TraceException(error);
                    }
                    InquireDevice(dev.DeviceModel, ((IDeviceConnection)dev).ConnectionData);
                }
            }
        }
        /// <summary>
        /// OnBrowseCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceBrowseCompleted(object sender, EventArgs e)
        {
            // With IdentifyCh set, a device not in bootloader mode that has just finished a Normal
            // browse is browsed again in Identify mode and tracked in _lstIdentifyFindData. Its
            // second BrowseCompleted reports Identify and falls through to the finishing steps
            // below.
            if (sender is WDevice)
            {
                WDevice dev = (WDevice)sender;
                bool newDevice = true;
                // Si queremos que ID, se navega en modo ID si no esta en bootlader
                if (IdentifyCh && 
                    !dev.MainProcessor.DeviceData.Who.IsBLRunning &&
                    dev.MainProcessor.BrowseData.Browsed && dev.MainProcessor.BrowseData.Mode == WDevice.BrowsingMode.Normal)
                {
                    newDevice = false;
                    dev.Browse(WDevice.BrowsingMode.Identify, "");
                    lock (_lstIdentifyFindData)
                    {
                        if (!_lstIdentifyFindData.ContainsKey(dev))
                        {
                            _lstIdentifyFindData.Add(dev, Status.Running);
                        }
                    }
                }
                if (newDevice)
                {
                    if (sender is IDeviceConnection)
                    {
                        // The close handler is attached before Disconnect, so the port key is
                        // released when the connection closes. The search handlers are then
                        // removed, so the disconnected device no longer reports.
                        IDeviceConnection conn = (IDeviceConnection)sender;
                        try
                        {
                            conn.ConnectionClosed += new EventHandler(OnDeviceConnectionClosedAfterBrowseCompleted);
                            conn.Disconnect();
                        }
                        catch (Exception error)
                        {
                            Log.TraceException(error);
                        }
                        conn.BrowseCompleted -= new EventHandler(OnDeviceBrowseCompleted);
                        conn.ConnectionOpened -= new EventHandler(OnDeviceConnectionOpened);
                        conn.Timeout -= new Protocol.Msg.EventHandler(OnDeviceCommTimeout);
                    }
                    // Only devices tracked by InquireDevice are listed; anything else returns
                    // here. A device that is also a connection gets Ok later in the close handler,
                    // after its port is released. DeviceFounded fires only when AddNewDevice
                    // accepts the serial.
                    if (_serchingDevices == null || _serchingDevices.Count == 0 || _serchingDevices.Contains(dev.DeviceModel))
                    {
                        if (_lstFindData.ContainsKey(dev))
                        {
                            if (!(sender is IDeviceConnection))
                            {
                                _lstFindData[dev] = Status.Ok;
                            }
                        }
                        else
                        {
                            return;
                        }
                        if (AddNewDevice(dev) && DeviceFounded != null)
                        {
                            DeviceFounded(this, new DeviceFoundEventArgs(dev));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnDeviceConnectionClosedAfterBrowseCompleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeviceConnectionClosedAfterBrowseCompleted(object sender, EventArgs e)
        {
            // Marks the device Ok, releases its port key and removes this handler, then checks for
            // completion. The check runs even for a sender of another type.
            if (sender is WDevice && sender is IDeviceConnection)
            {
                if (_lstFindData.ContainsKey((WDevice)sender))
                {
                    _lstFindData[(WDevice)sender] = Status.Ok;
                }
                IDeviceConnection dev = sender as IDeviceConnection;
                string sKey = "";
                switch (dev.ConnectionData.PhysicalPort)
                {
                    case ConnectionData.PhyPort.PhyPortSerial:
                        sKey = dev.ConnectionData.Serial.Name;
                        lock (_lstPortOpened)
                        {
                            if (_lstPortOpened.ContainsKey(sKey))
                            {
                                _lstPortOpened.Remove(sKey);
                            }
                        }
                        break;
                    case ConnectionData.PhyPort.PhyPortEth:
                        sKey = dev.ConnectionData.Eth.RemoteIP.ToString() + dev.ConnectionData.Eth.LocalIP.ToString();
                        lock (_lstPortOpened)
                        {
                            if (_lstPortOpened.ContainsKey(sKey))
                            {
                                _lstPortOpened.Remove(sKey);
                            }
                        }
                        break;
                    case ConnectionData.PhyPort.PhyPortSilabs:
                        sKey = dev.ConnectionData.Silabs.DeviceIndex.ToString();
                        lock (_lstPortOpened)
                        {
                            if (_lstPortOpened.ContainsKey(sKey))
                            {
                                _lstPortOpened.Remove(sKey);
                            }
                        }
                        break;
                }
                dev.ConnectionClosed -= new EventHandler(OnDeviceConnectionClosedAfterBrowseCompleted);
            }
            if (VerifyCompletion())
            {
                RaiseCompletedEvent();
            }
        }
        /// <summary>
        /// OnRackBuilded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRackBuilded(object sender, EventArgs e)
        {
            // Only racks tracked by InquireDevice are handled. With IdentifyCh set and a rack that
            // finished a Normal browse, the rack is browsed again in Identify mode, unless any of
            // its devices is in bootloader mode, and each of its devices is tracked for
            // identification. Otherwise the rack is marked Ok, disconnected and unsubscribed, each
            // contained device is added, its port key is released and RackFounded is raised;
            // DeviceFounded is not raised for these devices. Completion is checked in every case.
            if (_lstFindData.ContainsKey(sender))
            {
                WRack rack = sender as WRack;
                if (rack != null)
                {
                    bool newDevice = true;
                    // Si queremos que ID, se navega en modo ID si no esta en bootlader
                    if (IdentifyCh && rack.BrowseData.Browsed && 
                        rack.BrowseData.Mode == WDevice.BrowsingMode.Normal)
                    {
                        bool raqueBL = false;
                        foreach (WDevice dev in rack.Devices)
                        {
                            if (dev.MainProcessor.DeviceData.Who.IsBLRunning)
                            {
                                raqueBL = true;
                                break;
                            }
                        }
                        if (!raqueBL)
                        {
                            newDevice = false;
                            rack.Browse(WDevice.BrowsingMode.Identify, "");
                            foreach (WDevice dev in rack.Devices)
                            {
                                lock (_lstIdentifyFindData)
                                {
                                    if (!_lstIdentifyFindData.ContainsKey(dev))
                                    {
                                        _lstIdentifyFindData.Add(dev, Status.Running);
                                    }
                                }
                            }
                        }
                    }
                    if (newDevice)
                    {
                        _lstFindData[sender] = Status.Ok;
                        rack.Disconnect();
                        rack.BrowseCompleted -= new EventHandler(OnDeviceBrowseCompleted);
                        rack.ConnectionOpened -= new EventHandler(OnDeviceConnectionOpened);
                        rack.Timeout -= new Protocol.Msg.EventHandler(OnDeviceCommTimeout);
                        rack.RackBuilt -= new EventHandler(OnRackBuilded);
                        // AddNewDevice drops devices whose serial is already listed, without an
                        // event.
                        foreach (WDevice dev in rack.Devices)
                        {
                            AddNewDevice(dev);
                        }
                        if (sender is IDeviceConnection)
                        {
                            IDeviceConnection conn = sender as IDeviceConnection;
                            string sKey = "";
                            switch (conn.ConnectionData.PhysicalPort)
                            {
                                case ConnectionData.PhyPort.PhyPortSerial:
                                    sKey = conn.ConnectionData.Serial.Name;
                                    lock (_lstPortOpened)
                                    {
                                        if (_lstPortOpened.ContainsKey(sKey))
                                        {
                                            _lstPortOpened.Remove(sKey);
                                        }
                                    }
                                    break;
                                case ConnectionData.PhyPort.PhyPortEth:
                                    sKey = conn.ConnectionData.Eth.RemoteIP.ToString() + conn.ConnectionData.Eth.LocalIP.ToString();
                                    lock (_lstPortOpened)
                                    {
                                        if (_lstPortOpened.ContainsKey(sKey))
                                        {
                                            _lstPortOpened.Remove(sKey);
                                        }
                                    }
                                    break;
                                case ConnectionData.PhyPort.PhyPortSilabs:
                                    sKey = conn.ConnectionData.Silabs.DeviceIndex.ToString();
                                    lock (_lstPortOpened)
                                    {
                                        if (_lstPortOpened.ContainsKey(sKey))
                                        {
                                            _lstPortOpened.Remove(sKey);
                                        }
                                    }
                                    break;
                            }

                        }
                        if (RackFounded != null)
                        {
                            RackFounded(this, new RackFoundEventArgs(rack));
                        }
                    }
                }
            }
            if (VerifyCompletion())
            {
                RaiseCompletedEvent();
            }
        }
        /// <summary>
        /// Indicates all ports are closed.
        /// </summary>
        /// <returns>True if all ports are closed; otherwise false</returns>
        private bool VerifyCompletion()
        {
            // Returns true only when neither network manager is searching, no serial enumeration
            // is in progress, no port key is claimed and no tracked device is Running. A search
            // with no claims and no tracked devices therefore completes at once. Any exception
            // counts as not complete. Identify entries are not checked here; RaiseCompletedEvent
            // handles them.
            try
            {
                if (!_tibboMgr.IsSearching && !_digiMgr.IsSearching)
                {
                    if (_serialsearching)
                    {
                        return false;
                    }
                    lock (_lstPortOpened)
                    {
                        if (_lstPortOpened.Count > 0)
                        {
                            return false;
                        }
                    }
                    foreach (KeyValuePair<object, Status> item in _lstFindData)
                    {
                        if (item.Value == Status.Running)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.TraceException(e);
                Log.Trace("Error Ver Compl: " + e.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Raises discovery completed event
        /// </summary>
        /// <param name="Timeout">True if raised by the search timeout</param>
        private void RaiseCompletedEvent(bool Timeout = false)
        {
            // Works in three steps: list identified devices, rebuild the network cache, then
            // report. The report is raised only when each identify entry has a serial, or when the
            // timer forced the call; otherwise the search stays open for a later call.
            bool done = true;
            try
            {
                lock (_lstIdentifyFindData)
                {
                    foreach (KeyValuePair<object, Status> item in _lstIdentifyFindData)
                    {
                        WDevice device = (WDevice)item.Key;
                        // An identify entry not yet listed is added and announced if it passes the
                        // filter and is tracked in _lstFindData. An untracked one ends this call
                        // with no report, unless the timer forced it. An entry without a serial
                        // keeps done false.
                        if (device != null && device.Serial != null)
                        {
                            lock (_lstFoundDevices)
                            {
                                int numdev = 0;
                                {
                                    numdev = 0;
                                    for (; numdev < _lstFoundDevices.Count; numdev++)
                                    {
                                        if (_lstFoundDevices[numdev].Serial.Value == device.Serial.Value)
                                        {
                                            break;
                                        }
                                    }
                                    if (numdev == _lstFoundDevices.Count)
                                    {
                                        if (_serchingDevices == null || _serchingDevices.Count == 0 || _serchingDevices.Contains(device.DeviceModel))
                                        {
                                            if (_lstFindData.ContainsKey(device))
                                            {
                                                if (!(device is IDeviceConnection))
                                                {
                                                    _lstFindData[device] = Status.Ok;
                                                }
                                                if (AddNewDevice(device) && DeviceFounded != null)
                                                {
                                                    DeviceFounded(this, new DeviceFoundEventArgs(device));
                                                }
                                            }
                                            else if (!Timeout)
                                            {
                                                return;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            done = false;
                        }
                    }
                }
                // The cache is cleared once per search, on the first pass that has any found
                // device, then refilled with the found devices on LogicPortEth_2 that have a MAC.
                // If a search finds nothing, the previous cache survives. Example: devices with
                // MACs A and B found last time and only A found now leave a cache holding only A.
                lock (NetPrecFoundDevices)
                {
                    for (int i = 0; i < _lstFoundDevices.Count; i++)
                    {
                        if(!_PrecFounDeviceCleared)
                        {
                            NetPrecFoundDevices.Clear();
                            _PrecFounDeviceCleared = true;
                        }
                        var connDev = WDevice.GetIConnection(_lstFoundDevices[i]);
                        if (connDev != null &&
                            connDev.ConnectionData != null &&
                            connDev.ConnectionData.LogicalPort == ConnectionData.LogicPort.LogicPortEth_2 &&
                            connDev.ConnectionData.Eth.MAC != null && connDev.ConnectionData.Eth.MAC.Length > 0)
                        {
                            if (!NetPrecFoundDevices.ContainsKey(connDev.ConnectionData.Eth.MAC))
                            {
                                NetPrecFoundDevices.Add(connDev.ConnectionData.Eth.MAC, _lstFoundDevices[i]);
                            }
                        }
                    }
                }
                // The list is copied and cleared before Cancel and the event, so a later call
                // starts empty. The result is Completed whenever anything was found and Timeout
                // otherwise, however the call was reached. A timer-forced report with three
                // devices gives Completed, and a normal completion with none gives Timeout.
                if (done || Timeout)
                {
                    var found = new ObservableCollection<WDevice>(_lstFoundDevices);
                    _lstFoundDevices.Clear();
                    Cancel();
                    if (DiscoveryCompleted != null)
                    {
                        Result resul = found.Count > 0 ? Result.Completed : Result.Timeout;
                        DiscoveryCompleted(this, new DiscoveryCompletedEventArgs(resul, found));
                    }
                }
            }
            catch (Exception error)
            {
                Log.TraceException(error);
                // After an exception, a report is still produced when the timer forced the call,
                // using whatever the list holds.
                if (Timeout)
                {
                    var found = new ObservableCollection<WDevice>(_lstFoundDevices);
                    _lstFoundDevices.Clear();
                    Cancel();
                    if (DiscoveryCompleted != null)
                    {
                        Result resul = found.Count > 0 ? Result.Completed : Result.Timeout;
                        DiscoveryCompleted(this, new DiscoveryCompletedEventArgs(resul, found));
                    }
                }
            }
        }
        /// <summary>
        /// Adds a new device.
        /// </summary>
        /// <param name="device">device to add</param>
        /// <returns>True if device are added</returns>
        private bool AddNewDevice(WDevice device)
        {
            // Rejects a device whose Serial.Value equals that of a listed device, and logs it. The
            // same unit reached over two ports is therefore listed once, with its first
            // connection. The check and the add happen under one lock.
            lock (_lstFoundDevices)
            {
                foreach (WDevice item in _lstFoundDevices)
                {
                    if (item.Serial.Value == device.Serial.Value)
                    {
                        Norberio.Common.Log.Trace(String.Format("Founded two devices with same serial number: {0}", item.Serial.Value));
                        return false;
                    }
                }
                _lstFoundDevices.Add(device);
            }
            return true;
        }
        #endregion
    }
    #endregion
} //Namespace Norberio
