/*
 * Finds and identifies devices over serial ports, Silabs USB adapters, Ethernet broadcast, a fixed
 * IP address or bridge devices, and reports them through events. A search method resets the shared
 * tracking state, marks the searcher running and opens ports. A port that opens is closed again at
 * once, and a SearchingDevice probe then connects to it and browses it. InquireDevice then builds
 * the connection class for the reported model, connects it on its own thread, browses it read-only
 * and raises DeviceBrowsed after closing it; racks instead take a two-pass route that ends in
 * RackFounded. Ethernet broadcast finders only raise NetDeviceFound, and GetNetDevice with
 * InquireEthDevice turn such a find into an inquiry. DiscoveryCompleted is raised when
 * CheckCompletion finds the finders idle and the port and browsing lists empty, a check the rack
 * paths hold back until _racksBuilding falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Log.Core;
using Serilog.Events;
using Norberio.Common;
using SeldeVo;
using SeldeVo.MtpMth;
using Norberio.Digi;
using Norberio.Physical;
using Norberio.Physical.Net;
using static Norberio.Protocol.Msg;
using Norberio.Tibbo;
using Norberio.Transport;
using static SeldeVo.WDevice;
using static SeldeVo.WDevice.Device;
using Rack = SeldeVo.MRK9x0.Rack;
using COMPortInfo = Norberio.Physical.DeviceHelpers.ComPortInfo;

namespace Norberio.Discovery
{
    using Log = Norberio.Common.Log;

    /// <summary>
    /// Runs one search at a time, guarded by IsRunning; the static UniqueID counter gives each
    /// instance a distinct _id, which ToString puts into the trace lines.
    /// </summary>
    public class DeviceSearcher
    {
        /// <summary>
        /// Default response time for the probes built in OnClosed, and for Silabs devices that are
        /// not "upk300"; every branch that reaches a probe Connect sets its own value, and
        /// InquireDevice replaces it with 1000.
        /// </summary>
        private const int BROADCATS_SEARCH_TIMEOUT_MS = 500;

        /// <summary>
        /// Both finders are created only by InitEthSearch, so they stay null until an Ethernet
        /// search runs; DetachEvents sets them back to null.
        /// </summary>
        private TibboMgr _tibboMgr;
        private DigiMgr _digiMgr;
        /// <summary>
        /// Guards only _isRunning; VerifyCompletion takes its own lock on this instead.
        /// </summary>
        private object _locker;
        private bool _isRunning;
        /// <summary>
        /// Number of racks handed to InquireDevice that have not yet been reported, timed out or
        /// found in their bootloader; InitSearch sets it back to zero.
        /// </summary>
        private int _racksBuilding;

        /// <summary>
        /// UniqueId of each port whose probe or device is still in progress; OnClosed adds it, and
        /// a timeout, a close after browse, an avoided model or a rack in its bootloader removes
        /// it. Completion waits while the list is not empty.
        /// </summary>
        private ThreadSafeList<string> _lstPortOpened;
        /// <summary>
        /// Holds "mac:port" keys so that a device reported again by either finder raises
        /// NetDeviceFound only once per search.
        /// </summary>
        private ThreadSafeList<string> _netDevicesFound;
        /// <summary>
        /// Connections being browsed right now; Cancel disconnects each one, and VerifyCompletion
        /// waits until the list is empty.
        /// </summary>
        private ThreadSafeList<IDeviceConnection> _browsingDevices;
        /// <summary>
        /// Shared by all instances and bumped by each constructor; the first searcher gets _id 0,
        /// the next 1.
        /// </summary>
        private static int UniqueID;
        private int _id;



        /// <summary>
        /// Creates the tracking lists and sets the baud rate, but not the Ethernet finders, which
        /// wait for the first Ethernet search.
        /// </summary>
        public DeviceSearcher()
        {
            Name = "NoName";
            _locker = new object();
            _lstPortOpened = new ThreadSafeList<string>(true);
            _netDevicesFound = new ThreadSafeList<string>(true);
            _browsingDevices = new ThreadSafeList<IDeviceConnection>(true);
            
            SearchOnFixedIp = false;

            // Only sets SerialBr to 115200, so a caller that needs another rate must set SerialBr
            // after construction and before SearchOnSerialPorts.
            InitSerialSearch();
            _id = UniqueID++;
        }

        /// <summary>
        /// Builds both finders and hooks their events. It is called when either one is null, so a
        /// single missing finder causes both to be replaced.
        /// </summary>
        private void InitEthSearch()
        {
            _tibboMgr = new TibboMgr();
            InitNetDevFinder(_tibboMgr);
            _digiMgr = new DigiMgr();
            InitNetDevFinder(_digiMgr);
        }

        private void InitSerialSearch()
        {
            SerialBr = 115200;
        }

        /// <summary>
        /// Both finders share the same two handlers; OnNetSearchFinished checks both finders'
        /// IsSearching, so it acts only after the last one finishes.
        /// </summary>
        private void InitNetDevFinder(NetDevFinder netDevFinder)
        {
            netDevFinder.DeviceFoundEvent += OnNetDeviceFound;
            netDevFinder.SearchFinished += OnNetSearchFinished;
        }

        #region SupportedDevice
        /// <summary>
        /// Maps the product string a network device reports to its model. The lookup is exact and
        /// case-sensitive; "SPLxx" and "SPL2216" both give SPL2216, and "MTK952A" gives MTK952B.
        /// </summary>
        private static Dictionary<string, SeldeVo.WDevice.Device> SupportedEthDevices =
            new Dictionary<string, SeldeVo.WDevice.Device>()
            {
                {"MRK950", MRK950},
                {"MRK960", MRK960},
                {"MRK980", MRK980},
                {"MRK16", MRK16},
                {"MTK952", MTK952},
                {"MTK952A", MTK952B},
                {"MTK982", MTK982},
                {"MFL", MFL},
                {"MFLC", MFLC},
                {"MAT288", MAT288},
                {"MAT244", MAT244},
                {"MATF", MATF},
                {"MPA221", MPA221},
                {"MRK920", MRK920},
                {"SPLxx", SPL2216},
                {"SPL2216", SPL2216},
                {"SPL2208", SPL2208},
                {"MCR54",   MCR54},
                {"MCR54-D", MCR54_Dual},
                {"LBC61",   LBC61},
                {"MTP61",   MTP61},
                {"MTH610",  MTH610},
                {"BFLx2",  BFLX2},
                {"BFLT2",  BFLT},
                {"BFLR2",  BFLR},
                {"PFL-x",  PFLX},
                {"PFL-T",  PFLT},
                {"PFL-R",  PFLR},
            };
        #endregion




        /// <summary>
        /// Returns the model for a known product that is not listed in DevicesToAvoid, and DC in
        /// every other case. For example, "MRK960" gives MRK960 when DevicesToAvoid is null, but DC
        /// when that list holds MRK960; "XYZ" gives DC. A null product throws from ContainsKey.
        /// </summary>
        public Device GetNetDevice(string product)
        {
            if (SupportedEthDevices.ContainsKey(product))
            {
                Device m = SupportedEthDevices[product];

                if (DevicesToAvoid != null)
                {
                    if (!DevicesToAvoid.Contains(m))
                    {
                        return m;
                    }
                }
                else
                {
                    return m;
                }
            }
            return DC;
        }

        #region Events

        /// <summary>
        /// Raised by OnDiscoveryCompleted after IsRunning is cleared. It is not raised by Cancel,
        /// or by a bridge search in which no probe started.
        /// </summary>
        public event System.EventHandler DiscoveryCompleted;
        /// <summary>
        /// Raised once per MAC and port pair in a search, straight from the finder callback thread,
        /// with no marshalling.
        /// </summary>
        public event EventHandler<NetDeviceFoundEventArgs> NetDeviceFound;
        /// <summary>
        /// Raised for each non-rack device after its full read-only browse, from
        /// OnDeviceConnectionClosedAfterBrowseCompleted.
        /// </summary>
        public event EventHandler<DeviceFoundEventArgs> DeviceBrowsed;
        /// <summary>
        /// Raised for a rack after its full read, unless one of its devices was running its
        /// bootloader after the status read.
        /// </summary>
        public event EventHandler<RackFoundEventArgs> RackFounded;

        #endregion

        #region properties

        #region private set
        /// <summary>
        /// Every search method overwrites this with its own label, and the label shows up in
        /// ToString and the completion log.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Both Ethernet search methods throw when this is null; it is the source address of the
        /// fixed-IP link and of InquireEthDevice connections.
        /// </summary>
        public IPAddress LocalIP { get; set; }
        public IPAddress SubnetMask { get; set; }
        /// <summary>
        /// Baud rate for every serial port opened by SearchSerial; it is copied into each probe's
        /// ConnectionData in OnClosed.
        /// </summary>
        public int SerialBr { get; set; }
        /// <summary>
        /// Set by each search path, and logged when discovery completes.
        /// </summary>
        public SearchMode SearchMode { get; private set; }
        /// <summary>
        /// Becomes true when SerchEthOnIp starts a fixed-IP search.
        /// </summary>
        public bool SearchOnFixedIp { get; private set; }
        /// <summary>
        /// Models to skip. A null list skips nothing. GetNetDevice maps these models to DC, and a
        /// probe that reports one is dropped without an inquiry.
        /// </summary>
        public List<Device> DevicesToAvoid { get; set; }
        #endregion
        #endregion

        #region SearchMethods

        /// <summary>
        /// Stops the finders and every connection still being browsed, then clears IsRunning
        /// without raising DiscoveryCompleted. Each disconnect has its own try, so one failure
        /// still lets the rest run. _lstPortOpened and _racksBuilding stay as they are until the
        /// next InitSearch.
        /// </summary>
        public void Cancel()
        {
            if (_tibboMgr != null)
            {
                try
                {
                    _tibboMgr.Disconnect();
                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
            }

            if (_digiMgr != null)
            {
                try
                {
                    _digiMgr.Disconnect();
                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
            }

            // Handlers are removed before Disconnect so that events raised by the disconnect do
            // not come back into this searcher's handlers.
            foreach (IDeviceConnection item in _browsingDevices)
            {
                try
                {
                    item.ConnectionOpened -= OnDeviceConnectionOpened;
                    item.Timeout -= OnDeviceCommTimeout;
                    item.BrowseCompleted -= OnDeviceBrowseCompleted;
                    if (item is WRack)
                    {
                        ((WRack)item).RackBuilt -= OnRackBuilded;
                    }
                    item.Disconnect();
                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
            }
            // Cleared after the loop, so every entry gets its Disconnect before the list empties.
            _browsingDevices.Clear();

            IsRunning = false;
        }

        /// <summary>
        /// Cancels the search, then unhooks and drops both finders. The finally blocks null them
        /// even when Disconnect throws, so the next Ethernet search builds fresh ones through
        /// InitEthSearch.
        /// </summary>
        public void DetachEvents()
        {
            Cancel();

            if (_tibboMgr != null)
            {
                try
                {
                    _tibboMgr.DeviceFoundEvent -= OnNetDeviceFound;
                    _tibboMgr.SearchFinished -= OnNetSearchFinished;
                    _tibboMgr.Disconnect();

                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
                finally
                {
                    _tibboMgr = null;
                }
            }

            if (_digiMgr != null)
            {
                try
                {
                    _digiMgr.DeviceFoundEvent -= OnNetDeviceFound;
                    _digiMgr.SearchFinished -= OnNetSearchFinished;
                    _digiMgr.Disconnect();

                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
                finally
                {
                    _digiMgr = null;
                }
            }
        }

        /// <summary>
        /// Throws when a search is running; otherwise any exception is logged and followed by
        /// Cancel. SearchSerial is async void, so its own exceptions are not caught here; this
        /// catch covers InitSearch and SearchStarted.
        /// </summary>
        public void SearchOnSerialPorts()
        {
            if (IsRunning)
            {
                throw new Exception("Device search already running.");
            }
            try
            {
                Name = "Serial";

                InitSearch();
                // IsRunning must be true before any port opens, because OnClosed starts a probe
                // only while the searcher is running.
                SearchStarted();
                SearchSerial();
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
                Cancel();
            }
        }

        /// <summary>
        /// Same order as the serial search: reset, mark running, then open the Silabs devices whose
        /// callbacks rely on IsRunning.
        /// </summary>
        public void SearchOnUpk300(int timeout)
        {
            if (IsRunning)
            {
                throw new Exception("Device search already running.");
            }

            try
            {
                Name = "UPK300";

                InitSearch();
                SearchStarted();
                Upk300Search();
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
                Cancel();
            }
        }

        /// <summary>
        /// Has no try/catch, so errors from the finders reach the caller. Found devices only raise
        /// NetDeviceFound here; when both finders finish and no rack is building,
        /// OnNetSearchFinished runs the completion check.
        /// </summary>
        public void SearchEthBroadcast(int timeout)
        {
            if (IsRunning)
            {
                throw new Exception("Device search already running.");
            }

            if (LocalIP == null)
            {
                throw new Exception("Local IP not assigned.");
            }

            // The finders are created on first use and kept for later broadcast searches until
            // DetachEvents drops them.
            if (_tibboMgr == null || _digiMgr == null)
            {
                InitEthSearch();
            }

            Name = "EthBroadcast";
            InitSearch();
            SearchMode = SearchMode.Eth;
            _tibboMgr.Search(timeout, LocalIP);
            _digiMgr.Search(timeout, LocalIP);
            SearchStarted();
        }

        /// <summary>
        /// Probes one UDP endpoint. The port opens on a background thread, and OnOpened and
        /// OnClosed then start the probe; exceptions are logged without calling Cancel.
        /// </summary>
        public void FindDevicesOnEthPort(IPAddress ipAddress, int port)
        {
            if (IsRunning)
            {
                throw new Exception("Device search already running.");
            }

            if (LocalIP == null)
            {
                throw new Exception("Local IP not assigned.");
            }

            try
            {
                Name = "EthUnicast";

                InitSearch();
                SearchMode = SearchMode.Eth;
                SearchStarted();
                SerchEthOnIp(ipAddress, port);
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
            }
        }






        /// <summary>
        /// Starts one read-only probe through each bridge that has remote discovery enabled and no
        /// remote device in use. IsRunning is set only when at least one probe started; if none
        /// did, the method returns with nothing pending and no completion event.
        /// </summary>
        public void SearchOnBridge(List<IBridgeService> bridges)
        {
            if (IsRunning)
            {
                throw new Exception("Device search already running.");
            }

            if (bridges == null || bridges.Count == 0)
            {
                throw new Exception("Null or empty bridges list.");
            }

            try
            {
                Name = "Bridge";

                InitSearch();
                SearchMode = SearchMode.Bridge;

                bool searchStarted = false;
                foreach (IBridgeService item in bridges)
                {
                    try
                    {
                        // A probe left as RemoteDevice by an earlier search would look like an
                        // occupied bridge, so it is dropped before the occupancy test.
                        if (item.RemoteDevice != null && item.RemoteDevice.GetType() == typeof(SearchingDevice))
                        {
                            item.RemoteDevice = null;
                        }

                        if (item.RemoteDeviceDisconnectRequired)
                        {
                            item.RemoteDevice = null;
                            item.RemoteDeviceDisconnectRequired = false;
                        }

                        // A bridge counts as occupied when its remote device is open or the bridge
                        // reports it connected; such bridges are skipped.
                        bool remoteDeviceOcuppied = false;
                        if (item.RemoteDevice != null)
                        {
                            remoteDeviceOcuppied = item.RemoteDevice.IsOpened || item.RemoteDeviceConnected;
                        }


                        if (item.IsRemoteDiscoveryEnabled && !remoteDeviceOcuppied)
                        {
                            // The probe rides on the bridge's comm manager, with its logical port
                            // set to Netv21Bridge.
                            IDeviceVirtualConnection ds = new SearchingDevice(false) { ConnectionData = new ConnectionData(((IDeviceConnection)item).ConnectionData) { LogicalPort = ConnectionData.LogicPort.Netv21Bridge }, BridgeDevice = (WDevice)item };
                            // VirtualConnect runs over the bridge's own CommMgr; when it returns
                            // false the bridge is skipped and nothing is tracked for it.
                            if (ds.VirtualConnect(((IDeviceConnection)ds).ConnectionData, ((IDeviceConnection)item).DevConnMgr.CommMgr))
                            {
                                // The probe becomes the bridge's RemoteDevice, which is why the
                                // next bridge search clears any SearchingDevice it finds there. It
                                // joins _browsingDevices before Browse, so completion waits for
                                // it.
                                item.RemoteDevice = (WDevice)ds;
                                ((WDevice)ds).MainProcessor.Sender = new Sender(((IDeviceConnection)ds).DevConnMgr.Transport);
                                ((WDevice)ds).BrowseCompleted += OnBridgeDeviceSearcher_BrowseCompleted;
                                ((IDeviceConnection)ds).Timeout += OnDeviceCommTimeout;
                                _browsingDevices.Add((IDeviceConnection)ds);
                                ((IDeviceConnection)ds).Browse(WDevice.BrowsingMode.CompleteReadOnly, ((IDeviceConnection)ds).ConnectionData.Psw);
                                // Set only after a probe was wired and its browse requested; a
                                // bridge whose VirtualConnect failed or threw leaves it unchanged.
                                searchStarted = true;
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        Log.TraceException(ex1, "");
                    }
                }
                // Probes were already started before this point, but their handlers do not test
                // IsRunning, so setting it after the loop affects only callers and the guards.
                if (searchStarted)
                {
                    SearchStarted();
                }
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
            }
        }

        /// <summary>
        /// Unhooks itself so each probe leads to one inquiry, then goes straight to the post-close
        /// step without a disconnect, which keeps the bridge link open. The probe's ConnectionData
        /// keeps LogicalPort Netv21Bridge, so ConnectThreadWorker browses the new device without
        /// calling Connect.
        /// </summary>
        private void OnBridgeDeviceSearcher_BrowseCompleted(object sender, EventArgs e)
        {
            ((SeldeVo.WDevice)sender).BrowseCompleted -= OnBridgeDeviceSearcher_BrowseCompleted;
            OnCloseAfterSerchingDeviceBrowseCompleted(sender, e);
        }

        #region EventMethods

        /// <summary>
        /// Clears the per-search tracking so leftovers from an earlier or cancelled search cannot
        /// hold back completion; IsRunning is left alone.
        /// </summary>
        private void InitSearch()
        {
            _lstPortOpened.Clear();
            _netDevicesFound.Clear();
            _browsingDevices.Clear();
            _racksBuilding = 0;

            Trace.WriteLine($"INIT SEARCHER {this}.");
        }

        /// <summary>
        /// Gives a label such as "Serial - 0", used in trace lines to tell searchers apart.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} - {_id}";
        }

        /// <summary>
        /// Called after the ports or finders are set up in most paths, but always before a probe
        /// can reach OnClosed's IsRunning test.
        /// </summary>
        private void SearchStarted()
        {
            IsRunning = true;
        }

        #region SerialMethods
        /// <summary>
        /// Static cache of port details shared by all searchers, refreshed only when the set of
        /// port names changes.
        /// </summary>
        private static List<COMPortInfo> _comPorts;

        /// <summary>
        /// Refreshes the port cache when needed, then opens each matching port in parallel tasks.
        /// Once all tasks finish, if none opened, completion is raised directly, because no
        /// OnOpened will follow. Otherwise completion comes from the probe chain.
        /// </summary>
        private async void SearchSerial()
        {
            try
            {
                SearchMode = SearchMode.Serial;

                var serialPorts = SerialPort.GetPortNames();
                // When no port names are found, the cache is not touched, and whatever list is
                // already cached is still walked below.
                if (serialPorts != null && serialPorts.Length > 0)
                {
                    var refreshComPorts = false;
                    // The cache is refreshed when it is missing, when the counts differ, or when a
                    // current name has no match. For example, a cache of COM3 and COM4 against
                    // names COM3 and COM5 leaves j equal to Count for COM5, which forces a
                    // refresh; the same names in any order do not.
                    if (_comPorts == null)
                    {
                        refreshComPorts = true;
                    }
                    else if (_comPorts.Count != serialPorts.Length)
                    {
                        refreshComPorts = true;
                    }
                    else
                    {
                        for (int i = 0; i < serialPorts.Length; i++)
                        {
                            int j;
                            for (j = 0; j < _comPorts.Count; j++)
                            {
                                // The cache stores a port number, so the name to compare is built
                                // as "COM" plus that number.
                                if ("COM" + _comPorts[j].COM.ToString() == serialPorts[i])
                                {
                                    break;
                                }
                            }
                            if (j == _comPorts.Count)
                            {
                                refreshComPorts = true;
                                break;
                            }
                        }

                    }
                    if (refreshComPorts)
                    {
                        // Failures here are logged under "Find serial ports" and leave the
                        // previous cache in place.
                        _comPorts = COMPortInfo.GetCOMPortsInfo();
                    }
                }
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "Find serial ports");
            }

            // Counts ports that opened; only its comparison with zero is used.
            var openedPorts = 0;
            var dtmTask = new List<Task>();

            if (_comPorts != null)
            {
                foreach (var comInfo in _comPorts)
                {
                    // Only ports whose DeviceID holds one of these ID fragments are tried; all
                    // others are ignored.
                    if (comInfo.DeviceID.Contains("VID_2860") || comInfo.DeviceID.Contains("VID_0403+PID_6001"))
                    {
                        var lPort = ConnectionData.LogicPort.Serial;
                        // A matching product id or "UPKmini" in the description marks the port as
                        // UPKmini, which later gets a 250 ms timeout and the open command.
                        if (comInfo.DeviceID != null && comInfo.DeviceID.Contains("VID_2860&PID_1003"))
                        {
                            lPort = ConnectionData.LogicPort.UPKmini;
                        }
                        if (comInfo.Description.Contains("UPKmini"))
                        {
                            lPort = ConnectionData.LogicPort.UPKmini;
                        }

                        try
                        {
                            // comInfo and lPort are new for each foreach pass, so each task keeps
                            // its own port and logical port.
                            dtmTask.Add(Task.Run(() =>
                            {
                                var portName = "COM" + comInfo.COM;
                                // Each port gets its own manager at SerialBr with one send try;
                                // OnOpened continues the search once the port reports open.
                                CommMgr netCommsMgr = new SerialCommMgr(portName, SerialBr, lPort);
                                netCommsMgr.Opened += OnOpened;
                                netCommsMgr.SendMaxTries = 1;
                                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "DeviceSearcher: opening serial port {com:l}", portName);
                                netCommsMgr.Close();
                                if (netCommsMgr.Open())
                                {
                                    openedPorts++;
                                }
                                else
                                {
                                    LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "DeviceSearcher: port {com:l} open failed", portName);
                                }
                            }));
                        }
                        catch (Exception ex1)
                        {
                            Log.TraceException(ex1, "");
                        }
                    }
                }
            }

            // Waits for every open attempt, so openedPorts is final before the zero check.
            await Task.WhenAll(dtmTask);

            if (openedPorts == 0)
            {
                // Reached when no port matched, the cache was null, or every Open returned false;
                // IsRunning is cleared and DiscoveryCompleted fires right away.
                OnDiscoveryCompleted();
            }
        }
        #endregion

        #region Upk300Methods
        /// <summary>
        /// Opens each Silabs USB device by its index, continuing through OnOpened as for serial
        /// ports. Completion is raised directly only when the lookup returns null; an empty array
        /// opens nothing and raises nothing here.
        /// </summary>
        private void Upk300Search()
        {
            SearchMode = SearchMode.Upk300;
            string[] upkSerial = SilabsCommMgr.FindSiUSBDevices();
            if (upkSerial != null)
            {
                for (int i = 0; i < upkSerial.Length; i++)
                {
                    var siComm = new SilabsCommMgr(i);
                    siComm.Opened += OnOpened;
                    siComm.SendMaxTries = 1;
                    try
                    {
                        siComm.Close();
                        siComm.Open();
                    }
                    catch (Exception ex1)
                    {
                        Log.TraceException(ex1, "");
                    }
                }
            }
            else
            {
                OnDiscoveryCompleted();
            }
        }
        #endregion

        /// <summary>
        /// Builds the finders if needed, so VerifyCompletion can read their IsSearching, then opens
        /// a UDP link from LocalIP to the given address and port. The open runs on a background
        /// thread, which does not keep the process alive.
        /// </summary>
        private void SerchEthOnIp(IPAddress ip, int port)
        {
            if (_tibboMgr == null || _digiMgr == null)
            {
                InitEthSearch();
            }

            var netCommsMgr = new EthCommMgr(ip, LocalIP, port, EthCommMgr.IpProtocol.Udp, false);
            netCommsMgr.Opened += OnOpened;
            netCommsMgr.SendMaxTries = 1;
            SearchOnFixedIp = true;
            new Thread(OpenEthPort) { IsBackground = true }.Start(netCommsMgr);
        }

        /// <summary>
        /// Thread entry for SerchEthOnIp. The result of Open is not checked; success goes on
        /// through the Opened event, and exceptions are only logged.
        /// </summary>
        private void OpenEthPort(object obj)
        {
            var netCommsMgr = obj as EthCommMgr;

            try
            {
                netCommsMgr.Open();
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
            }
        }
        #endregion

        #region Searchers

        /// <summary>
        /// Ignores senders that are not a NetDevFinder.
        /// </summary>
        private void OnNetDeviceFound(object sender, NetDeviceFoundEventArgs e)
        {
            var netDevFinder = sender as NetDevFinder;
            if (netDevFinder != null)
            {
                ProcessNetDeviceFounded(netDevFinder, e.Device);
            }
        }

        /// <summary>
        /// Each finder raises this when it stops; the return keeps waiting until both are idle.
        /// While racks are still building, the last rack runs the check instead.
        /// </summary>
        private void OnNetSearchFinished(object sender, EventArgs e)
        {
            try
            {
                if (_tibboMgr.IsSearching || _digiMgr.IsSearching)
                {
                    return;
                }

                if (_racksBuilding == 0)
                {
                    CheckCompletion();
                }
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
            }
        }

        private void OnTibboMgr_ConnectionBrowseEnd(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the de-duplication key; for example, MAC "M1" on port 5000 gives "M1:5000", so
        /// one MAC on two ports counts as two devices.
        /// </summary>
        private static string GetNetDeviceUniqueId(string mac, int port)
        {
            return $"{mac}:{port}";
        }

        /// <summary>
        /// NetDeviceFound is raised only when adding the key succeeds, which keeps duplicate
        /// reports from either finder out.
        /// </summary>
        private void ProcessNetDeviceFounded(NetDevFinder netFinder, NetDeviceFound device)
        {
            if (_netDevicesFound.Add(GetNetDeviceUniqueId(device.MAC, device.Port)))
            {
                if (NetDeviceFound != null)
                {
                    NetDeviceFound.Invoke(this, new NetDeviceFoundEventArgs(device));
                }
            }
        }

        /// <summary>
        /// Turns a broadcast result into an inquiry with the given model. The 1000 ms and single
        /// try set here are replaced by InquireDevice with 1000 ms and 3 tries. It does not check
        /// IsRunning and adds nothing to _lstPortOpened.
        /// </summary>
        public void InquireEthDevice(Device model, NetDeviceFound netDevice)
        {
            ConnectionData connectionData = new ConnectionData()
            {
                PhysicalPort = ConnectionData.PhyPort.Ethernet,
                Psw = "",
                RespTimeout = 1000,
                MaxTries = 1,
                SendOpenCmd = false             //IP Device does not need that flag to true
            };

            connectionData.Eth.RemoteIP = netDevice.IP;
            connectionData.Eth.LocalIP = LocalIP;
            connectionData.Eth.IpPort = netDevice.Port;
            connectionData.Eth.MAC = netDevice.MAC;
            connectionData.Eth.SubnetMask = netDevice.NetMask;
            connectionData.Eth.DefGateway = netDevice.DefGateway;
            connectionData.Eth.Fw = netDevice.Fw;

            connectionData.LogicalPort = ConnectionData.LogicPort.Ethernet;
            
            InquireDevice(model, connectionData);
        }

        public void InquireComDevice(Device model, int com)
        {
            return;
        }

        public void InquireSilabsDevice(Device model, int index)
        {
            return;
        }

        /// <summary>
        /// Chooses the connection class and application protocol for the model, wires the handlers,
        /// and connects on a new foreground thread. A model with no case, such as DC, leaves
        /// deviceConnection null, so nothing is started or tracked. blPassword, when not empty,
        /// puts the MTP/MTH models into their bootloader.
        /// </summary>
        private void InquireDevice(Device model, ConnectionData connectionData,
            Sender sender = null, WDevice bridge = null, string blPassword = "")
        {
            IDeviceConnection deviceConnection = null;

            LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "DeviceSearcher: found device {Model}", model);

            switch (model)
            {
                // MTK952 and MTK952B share a class with NETv2, while MTK982 uses the same class
                // with NETv21, so only the protocol differs.
                case MTK952:
                case MTK952B:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MTK952.MTK952();
                    break;
                case MTK982:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MTK952.MTK952();
                    break;
                case MPA221:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPA221.MPA221();
                    break;
                case MRK980:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MRK980.MRK980();
                    break;
                case MRK16:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MRK16.MRK16();
                    break;
                
                case MFL:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MFL.MFL();
                    break;
                case MFLC:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MFLC.MFLC();
                    break;
                case MAT288:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MAT2xx.MAT288();
                    break;
                case MAT244:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MAT2xx.MAT244();
                    break;
                case MATF:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MATF.MATF();
                    break;

                // MPR30IEM
                case MPR30IEM:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR30Iem.MPR30Iem();
                    break;
                // MPR30ENG
                case MPR30ENG:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR30Eng.MPR30Eng();
                    break;
                // MPR50IEM
                case MPR50IEM:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR50Iem.MPR50Iem();
                    break;
                // MPR50IFB
                case MPR50IFB:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR50Ifb.MPR50Ifb();
                    break;
                // MPR51ENG
                case MPR51ENG:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR51Eng.MPR51Eng();
                    break;
                // MPR52ENG
                case MPR52ENG:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MPR52Eng.MPR52Eng();
                    break;
                // MPR60IEM
                case MPR60IEM:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MPR60Iem.MPR60Iem();
                    break;

                // MCR42
                case MCR4206:
                // Both MCR42 variants use the same class and NETv2.
                case MCR42:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.MCR42.MCR42();
                    break;

                // MCR54
                case MCR54:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MCR54.MCR54();
                    break;

                // MCR54-D
                case MCR54_Dual:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MCR54_Dual.MCR54_Dual();
                    break;

                // RPU500
                case RPU500:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.RPU500.Rpu500();
                    break;
                // MTP60
                case MTP60:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MTP60.MTP60();
                    break;

                // MTP61
                case MTP61:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MTP61.MTP61();
                    break;

                // MTH610
                case MTH610:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.MTH610.MTH610();
                    break;

                // BFLx2
                case BFLX2:
                // The three BFL variants share one class, which gets the model to tell them apart;
                // the PFL variants below do the same.
                case BFLR:
                case BFLT:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.BFLx2.BFLx2(model);
                    break;

                // PFL
                case PFLX:
                case PFLR:
                case PFLT:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.PFL.PFL(model);
                    break;

                // MRK9x0
                case MRK950:
                // Both rack models are built as Rack, which is a WRack, so they take the RackBuilt
                // route and count in _racksBuilding.
                case MRK960:
                    {
                        connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                        deviceConnection = new Rack();
                        break;
                    }

                case MTP30:
                case MTP30HF:
                case MTP30S:
                case MTP30SHF:
                    // In the MTP/MTH group the class is built first because its Password property
                    // supplies connectionData.Psw; the protocol stays Undef for the device to
                    // settle.
                    deviceConnection = new SeldeVo.MtpMth.MTP30.MTP30(model);
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    break;

                case MTP40:
                    deviceConnection = new SeldeVo.MtpMth.MTP40S.MTP40S();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    // blPassword is passed only when the probe saw the bootloader running, so the
                    // real connection is opened in bootloader mode with the password the probe
                    // last used.
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }
                    break;

                case MTH400:
                    deviceConnection = new SeldeVo.MtpMth.MTH400.MTH400();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }
                    break;

                case MTH410:
                    deviceConnection = new SeldeVo.MtpMth.MTH410.MTH410();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }

                    break;

                case MTP51:
                    deviceConnection = new SeldeVo.MtpMth.MTP51.MTP51();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }
                    break;

                case MTB40S:
                    deviceConnection = new SeldeVo.MtpMth.MTB40S.MTB40S();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }
                    break;

                case MTP41:
                    deviceConnection = new SeldeVo.MtpMth.MTP41S.MTP41S();
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.Undef;
                    connectionData.Psw = ((MtpMthDevice)deviceConnection).Password;
                    if (!string.IsNullOrEmpty(blPassword))
                    {
                        ((WDevice)deviceConnection).MainProcessor.ForceOnBootolaoder(blPassword);
                    }
                    break;

                // FAN33
                case FAN33:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.FAN33.FAN33();
                    break;
                case FRKv6:
                // FRKv6 and FRKv5 both use the FRKv5 class.
                case FRKv5:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    deviceConnection = new SeldeVo.FAN33.FRKv5();
                    break;
                case BBOX3:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.BBOX3.BBOX3();
                    break;

                // LBC61
                case LBC61:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.LBC61.LBC61();
                    break;

                // MRK920
                case MRK920:
                    // MRK920 uses the OldMRK protocol and sets its own Psw, replacing the one the
                    // caller passed.
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.OldMRK;
                    connectionData.Psw = "<DEVICE_PASSWORD>";
                    deviceConnection = new SeldeVo.MRK920.MRK920();
                    break;
                case SPL2216:
                case SPL2208:
                    connectionData.AppProtocol = ConnectionData.ApplicationProtocol.NETv21;
                    deviceConnection = new SeldeVo.SPL22xx.SPL22xx();
                    break;
            }

            if (deviceConnection != null)
            {
                deviceConnection.ConnectionOpened += OnDeviceConnectionOpened;
                deviceConnection.Timeout += OnDeviceCommTimeout;
                deviceConnection.BrowseCompleted += OnDeviceBrowseCompleted;
                if (deviceConnection is WRack)
                {
                    ((WRack)deviceConnection).RackBuilt += OnRackBuilded;
                    // Every rack adds to _racksBuilding. The count drops in OnRackFounded, on a
                    // rack timeout or when a rack runs its bootloader; while it is above zero,
                    // timeouts and net-search ends do not reach CheckCompletion.
                    _racksBuilding++;
                }

                // These values replace the caller's for every known model; for example, a probe's
                // 250 ms single-try serial settings become 3 tries at 1000 ms for the real device.
                connectionData.MaxTries = 3;
                connectionData.RespTimeout = 1000;
                // Each inquiry gets its own thread, so a slow connect does not hold up the
                // callback that found the device.
                Thread ConnectThread = new Thread(ConnectThreadWorker);
                ConnectThread.Start(new ConnectionThreadParam() { Device = deviceConnection, ConnectionData = connectionData, Sender = sender, Bridge = bridge });
            }
        }

        /// <summary>
        /// Thread entry that opens a CommMgr passed as object; a false result from Open is only
        /// traced, and exceptions are logged.
        /// </summary>
        private void OpenCommunicationPort(object obj)
        {
            var port = obj as CommMgr;
            if (port != null)
            {
                try
                {
                    if (!port.Open())
                    {
                        Log.Trace("Inquire device: communication port already opened");
                    }
                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
            }
        }

        /// <summary>
        /// The open only proves the port exists. The port is then closed, with OnClosed hooked
        /// first, so the probe is started once the port has closed.
        /// </summary>
        private void OnOpened(object sender, EventArgs e)
        {
            var port = sender as CommMgr;
            if (port != null && port.IsOpen)
            {
                port.Opened -= OnOpened;
                port.Closed += OnClosed;
                port.Close();
            }
        }

        /// <summary>
        /// Starts a probe on a port that has just closed, but only while the search runs; otherwise
        /// the port keeps its Closed handler and nothing happens. The probe uses NETv2 with
        /// settings chosen by physical port: plain serial 1 try at 100 ms, UPKmini 1 try at 250 ms
        /// with the open command, Ethernet 2 tries at 200 ms, and upk300 2 tries at 350 ms.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {

            var port = sender as CommMgr;
            if (port != null)
            {
                Trace.WriteLine($"{this}: OnClosed from {port}.");
                if (IsRunning)
                {
                    port.Closed -= OnClosed;

                    // The flag is true only for an Ethernet logical port.
                    IDeviceConnection deviceConnection = new SearchingDevice(port.LogicPort == ConnectionData.LogicPort.Ethernet);

                    deviceConnection.ConnectionOpened += OnDeviceConnectionOpened;
                    deviceConnection.BrowseCompleted += OnSerchingDeviceBrowseCompleted;
                    deviceConnection.Timeout += OnDeviceCommTimeout;

                    ConnectionData conndata = new ConnectionData();
                    conndata.Psw = "";
                    conndata.LogicalPort = port.LogicPort;
                    conndata.PhysicalPort = port.PhysicalPort;
                    conndata.AppProtocol = ConnectionData.ApplicationProtocol.NETv2;
                    conndata.TransProtocol = ConnectionData.TransportProtocol.NETV2;
                    conndata.RespTimeout = BROADCATS_SEARCH_TIMEOUT_MS;
                    conndata.SendOpenCmd = false;
                    switch (port.PhysicalPort)
                    {
                        case ConnectionData.PhyPort.Serial:
                            SerialCommMgr serialcomm = port as SerialCommMgr;
                            conndata.Serial.BaudRate = serialcomm.BaudRate;
                            conndata.Serial.Name = serialcomm.COM;
                            // The port is recorded before Connect, so completion cannot fire
                            // between the open check and the probe.
                            _lstPortOpened.Add(conndata.UniqueId);
                            if (port.LogicPort == ConnectionData.LogicPort.UPKmini)
                            {
                                conndata.MaxTries = 1;
                                conndata.RespTimeout = 250;
                                conndata.SendOpenCmd = true;
                            }
                            else
                            {
                                conndata.MaxTries = 1;
                                conndata.RespTimeout = 100;
                            }
                            break;
                        case ConnectionData.PhyPort.Ethernet:
                            {
                                EthCommMgr ethComm = port as EthCommMgr;
                                conndata.Eth.RemoteIP = ethComm.RemoteIP;
                                conndata.Eth.LocalIP = ethComm.LocalIP;
                                conndata.Eth.IpPort = ethComm.IpRemotePort;
                                conndata.Eth.MAC = "";
                                conndata.MaxTries = 2;
                                conndata.RespTimeout = 200;
                            }
                            _lstPortOpened.Add(conndata.UniqueId);
                            break;
                        case ConnectionData.PhyPort.SiUSB:
                            SilabsCommMgr silabsComm = port as SilabsCommMgr;
                            conndata.Silabs.DeviceIndex = silabsComm.SiUsbDevIndex;
                            conndata.MaxTries = 2;
                            conndata.RespTimeout = 350;
                            _lstPortOpened.Add(conndata.UniqueId);
                            // A Silabs device not named "upk300" skips the probe and is inquired
                            // straight away as an MRK960 rack with 3 tries.
                            if (silabsComm.DeviceName != "upk300")
                            {
                                conndata.MaxTries = 3;
                                conndata.RespTimeout = BROADCATS_SEARCH_TIMEOUT_MS;
                                InquireDevice(MRK960, conndata);
                                return;
                            }
                            break;
                        // Other physical ports return without connecting or tracking anything.
                        default:
                            return;
                    }
                    if (deviceConnection != null)
                    {
                        if (deviceConnection is WRack)
                        {
                            ((WRack)deviceConnection).RackBuilt += OnRackBuilded;
                        }

                        // The probe continues through OnDeviceConnectionOpened, then
                        // OnSerchingDeviceBrowseCompleted or OnDeviceCommTimeout.
                        deviceConnection.Connect(conndata);
                    }
                }
            }
        }

        /// <summary>
        /// After a probe has read the device, it is disconnected, and the inquiry starts only from
        /// the close handler, so the real connection opens after the probe has let go of the port.
        /// </summary>
        private void OnSerchingDeviceBrowseCompleted(object sender, EventArgs e)
        {
            WDevice dev = sender as WDevice;

            if (dev != null)
            {
                try
                {
                    ((IDeviceConnection)dev).ConnectionClosed += OnCloseAfterSerchingDeviceBrowseCompleted;
                    ((IDeviceConnection)dev).Disconnect();
                }
                catch (Exception ex1)
                {
                    Log.TraceException(ex1, "");
                }
            }
        }

        /// <summary>
        /// Runs after a probe has closed, or straight away for a bridge probe. An avoided model
        /// ends here, removing its port and probe and running the completion check. Otherwise the
        /// probe leaves _browsingDevices but its port UniqueId stays in _lstPortOpened, so
        /// completion waits for the real device, which reuses the same ConnectionData.
        /// </summary>
        private void OnCloseAfterSerchingDeviceBrowseCompleted(object sender, EventArgs e)
        {
            WDevice dev = sender as WDevice;

            if (dev != null)
            {
                if (DevicesToAvoid != null)
                {
                    if (DevicesToAvoid.Contains(dev.DeviceModel))
                    {
                        // The probe also leaves _browsingDevices, so completion does not wait on
                        // it.
                        _lstPortOpened.Remove(((SeldeVo.IDeviceConnection)dev).ConnectionData.UniqueId);
                        RemoveBrowsingDevice((IDeviceConnection)dev);
                        CheckCompletion();
                        return;
                    }
                }

                // The probe is removed before InquireDevice, which may add the real device to the
                // same list from its worker thread.
                RemoveBrowsingDevice((IDeviceConnection)dev);

                WDevice bridge = null;
                if (dev is IDeviceVirtualConnection)
                {
                    bridge = (((IDeviceVirtualConnection)dev).BridgeDevice as WDevice);
                }
                // The probe's Sender and bridge carry over, so a bridge device talks over the same
                // channel without a new Connect.
                InquireDevice((sender as WDevice).DeviceModel, ((IDeviceConnection)dev).ConnectionData, dev.MainProcessor.Sender, bridge, (dev.MainProcessor.DeviceData.Who.IsBLRunning) ? dev.MainProcessor.LastOpenPassword : "");
            }
        }

        /// <summary>
        /// Bridge connections skip Connect: they take the probe's Sender, become the bridge's
        /// RemoteDevice, join _browsingDevices and browse at once. Other connections wait 50 ms and
        /// then Connect, going on through OnDeviceConnectionOpened. Exceptions are only logged,
        /// which leaves any tracking entries in place.
        /// </summary>
        private void ConnectThreadWorker(object obj)
        {
            try
            {
                ConnectionThreadParam ctp = (ConnectionThreadParam)obj;
                // LogicalPort Netv21Bridge is set only on bridge probes, and their ConnectionData
                // is passed on here, so this picks out bridge devices.
                if (ctp.ConnectionData.LogicalPort == ConnectionData.LogicPort.Netv21Bridge)
                {
                    SeldeVo.WDevice wd = ctp.Device as SeldeVo.WDevice;
                    if (wd != null)
                    {
                        ctp.Device.ConnectionData = ctp.ConnectionData;
                        wd.MainProcessor.Sender = ctp.Sender;

                        if (ctp.Bridge is IBridgeService)
                        {
                            ((IBridgeService)ctp.Bridge).RemoteDevice = wd;
                        }
                        // Added before Browse so completion cannot be seen between the assignment
                        // and the browse.
                        _browsingDevices.Add(ctp.Device);

                        if (wd is IDeviceVirtualConnection)
                        {
                            ((IDeviceVirtualConnection)wd).BridgeDevice = ctp.Bridge;
                        }



                        wd.Browse(WDevice.BrowsingMode.CompleteReadOnly, ctp.ConnectionData.Psw);
                    }
                    return;
                }
                else
                {
                    Thread.Sleep(50);
                    ctp.Device.Connect(ctp.ConnectionData);
                }
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
            }
        }

        /// <summary>
        /// Handles the open once, since the handler removes itself, then tracks the device and
        /// starts a read-only browse with the password held in its ConnectionData.
        /// </summary>
        private void OnDeviceConnectionOpened(object sender, EventArgs e)
        {
            var device = sender as IDeviceConnection;

            if (device != null)
            {
                device.ConnectionOpened -= OnDeviceConnectionOpened;
                _browsingDevices.Add(device);
                device.Browse(WDevice.BrowsingMode.CompleteReadOnly, device.ConnectionData.Psw);
            }
        }

        /// <summary>
        /// Acts only on a successful CompleteReadOnly browse; other modes or failed browses leave
        /// the handlers attached. A bridge device gets a close command and finishes at once, since
        /// its link stays up; any other device is disconnected, and DeviceBrowsed waits for
        /// ConnectionClosed.
        /// </summary>
        private void OnDeviceBrowseCompleted(object sender, EventArgs e)
        {
            if (sender is WDevice)
            {
                WDevice deviceConn = (WDevice)sender;

                if (deviceConn.MainProcessor.BrowseData.Browsed
                    && deviceConn.MainProcessor.BrowseData.Mode == WDevice.BrowsingMode.CompleteReadOnly)
                {
                    if (sender is IDeviceConnection)
                    {
                        IDeviceConnection searchingDevice = sender as IDeviceConnection;

                        try
                        {
                            // Handlers are removed before the close so a late timeout cannot also
                            // run the timeout cleanup for a device that has just been read.
                            searchingDevice.BrowseCompleted -= OnDeviceBrowseCompleted;
                            searchingDevice.ConnectionOpened -= OnDeviceConnectionOpened;
                            searchingDevice.Timeout -= OnDeviceCommTimeout;
                            if (searchingDevice.ConnectionData.LogicalPort == ConnectionData.LogicPort.Netv21Bridge)
                            {
                                deviceConn.MainProcessor.SendCmd_Close();
                                OnDeviceConnectionClosedAfterBrowseCompleted(sender, e);
                            }
                            else
                            {
                                searchingDevice.ConnectionClosed += OnDeviceConnectionClosedAfterBrowseCompleted;
                                searchingDevice.Disconnect();
                            }
                        }
                        catch (Exception ex1)
                        {
                            Log.TraceException(ex1, "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a probe or device that stopped answering: unhooks it, disconnects it and drops its
        /// tracking entries. A rack also lowers _racksBuilding. For example, with two racks still
        /// building, a probe timeout leaves the count at 2 and skips the check.
        /// </summary>
        private void OnDeviceCommTimeout(object sender, MsgEventArgs e)
        {
            var device = sender as IDeviceConnection;

            if (device != null)
            {
                device.ConnectionOpened -= OnDeviceConnectionOpened;
                device.Timeout -= OnDeviceCommTimeout;
                device.BrowseCompleted -= OnDeviceBrowseCompleted;

                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "DeviceSearcher: timeout searching device on {link:l}", device.ConnectionData.LinkName);
                device.Disconnect();

                _lstPortOpened.Remove(device.ConnectionData.UniqueId);
                RemoveBrowsingDevice(device);

                if (device is WRack)
                {
                    ((WRack)device).RackBuilt -= OnRackBuilded;
                    _racksBuilding--;
                }

                // While racks are still building, a timeout does not end the search; the last
                // rack to finish runs the check instead.
                if (_racksBuilding == 0)
                {
                    CheckCompletion();
                }
            }
        }

        /// <summary>
        /// Drives a rack through its two browse passes; other modes and unbrowsed results are
        /// ignored.
        /// </summary>
        private void OnRackBuilded(object sender, EventArgs e)
        {
            WRack r = sender as WRack;

            if (r != null && r.BrowseData.Browsed)
            {
                switch (r.BrowseData.Mode)
                {
                    // A status read is the first pass of a rack. A full read follows only when no
                    // device in the rack runs its bootloader; otherwise the rack is disconnected
                    // and never reported.
                    case WDevice.BrowsingMode.StatusRead:
                        bool inBootloader = false;
                        foreach (WDevice device in r.Devices)
                        {
                            if (device.MainProcessor.DeviceData.Who.IsBLRunning)
                            {
                                inBootloader = true;
                                break;
                            }
                        }

                        if (inBootloader)
                        {
                            r.Timeout -= OnDeviceCommTimeout;
                            r.RackBuilt -= OnRackBuilded;
                            r.Disconnect();
                            _lstPortOpened.Remove(r.ConnectionData.UniqueId);
                            RemoveBrowsingDevice(r);
                            // The prefix decrement runs the completion check only when this was
                            // the last rack still building, for example 1 to 0.
                            if (--_racksBuilding == 0)
                            {
                                CheckCompletion();
                            }
                            break;
                        }

                        // The second pass is a full read-only browse with an empty password, and
                        // it comes back here with mode CompleteReadOnly.
                        r.Browse(WDevice.BrowsingMode.CompleteReadOnly, "");

                        break;
                    case WDevice.BrowsingMode.CompleteReadOnly:

                        r.Disconnect();
                        r.BrowseCompleted -= OnDeviceBrowseCompleted;
                        r.ConnectionOpened -= OnDeviceConnectionOpened;
                        r.Timeout -= OnDeviceCommTimeout;
                        r.RackBuilt -= OnRackBuilded;

                        RemoveBrowsingDevice(r);
                        // OnRackFounded raises RackFounded and then lowers _racksBuilding, so the
                        // rack is reported before completion can be checked.
                        OnRackFounded(r);

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the close once. DeviceBrowsed is raised while the device is still in
        /// _browsingDevices, so a completion check running on another thread in that window cannot
        /// end the search before the device is reported. The check runs even for senders that are
        /// not WDevice.
        /// </summary>
        private void OnDeviceConnectionClosedAfterBrowseCompleted(object sender, EventArgs e)
        {
            if (sender is IDeviceConnection)
            {
                IDeviceConnection searchingDevice = sender as IDeviceConnection;
                searchingDevice.ConnectionClosed -= OnDeviceConnectionClosedAfterBrowseCompleted;

                if (sender is WDevice)
                {
                    _lstPortOpened.Remove(searchingDevice.ConnectionData.UniqueId);
                    OnDeviceBrowsed((WDevice)sender);
                    RemoveBrowsingDevice(searchingDevice);
                }

                CheckCompletion();
            }
        }

        /// <summary>
        /// Reports whether nothing is pending: finders idle, where a null finder counts as idle, no
        /// recorded port and no device being browsed. It does not look at _racksBuilding; the rack
        /// paths gate their calls on it. Any exception gives false, which keeps the search running.
        /// </summary>
        private bool VerifyCompletion()
        {
            try
            {
                lock (this)
                {
                    if (_tibboMgr != null)
                    {
                        if (_tibboMgr.IsSearching)
                        {
                            return false;
                        }
                    }

                    if (_digiMgr != null)
                    {
                        if (_digiMgr.IsSearching)
                        {
                            return false;
                        }
                    }

                    if (_lstPortOpened.Count > 0)
                    {
                        return false;
                    }

                    if (_browsingDevices.Count > 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex1)
            {
                Log.TraceException(ex1, "");
                Log.Trace("Error Ver Compl: " + ex1.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Several handlers call this as their work ends; only a true result from VerifyCompletion
        /// goes on to OnDiscoveryCompleted.
        /// </summary>
        private void CheckCompletion()
        {
            if (VerifyCompletion())
            {
                OnDiscoveryCompleted();
            }
        }
        #endregion

        #region Event Invocators

        /// <summary>
        /// IsRunning is cleared before the event is raised, so a handler can start a new search
        /// from inside DiscoveryCompleted without hitting the "already running" exception.
        /// </summary>
        private void OnDiscoveryCompleted()
        {
            IsRunning = false;
            LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, LogEvents.Discovery.DISCOVERY, "DeviceSearcher: {mode}.{name:l} - discovery completed", SearchMode, Name);
            if (DiscoveryCompleted != null)
            {
                DiscoveryCompleted.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnNetIfDiscoveryCompleted(Norberio.Physical.Net.NetFoundDevices devices)
        {
        }

        private void OnDeviceBrowsed(WDevice device)
        {
            if (DeviceBrowsed != null)
            {
                DeviceBrowsed.Invoke(this, new DeviceFoundEventArgs(device));
            }
        }

        /// <summary>
        /// Reports the rack, then lowers the building count; with two racks building, the first
        /// report leaves 1 and no check, and the second reaches 0 and runs CheckCompletion.
        /// </summary>
        private void OnRackFounded(WRack rack)
        {
            if (RackFounded != null)
            {
                RackFounded.Invoke(this, new RackFoundEventArgs(rack));
            }
            if (--_racksBuilding == 0)
            {
                CheckCompletion();
            }
        }
        #endregion

        #region Synchro
        /// <summary>
        /// Read by every search method before starting and by OnClosed before starting a probe; it
        /// is set only inside the class, by SearchStarted, Cancel and OnDiscoveryCompleted, and
        /// each change is traced.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_locker)
                {
                    return _isRunning;
                }
            }
            private set
            {
                lock (_locker)
                {
                    _isRunning = value;
                    Trace.WriteLine($"{this}: Running = {value}");
                }
            }
        }
        #endregion

        /// <summary>
        /// Single place where a connection leaves _browsingDevices; an empty browsing list is one
        /// of the completion conditions.
        /// </summary>
        private void RemoveBrowsingDevice(IDeviceConnection device)
        {
            _browsingDevices.Remove(device);
        }
    }
}
#endregion
