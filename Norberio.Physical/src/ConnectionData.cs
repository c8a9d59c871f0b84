/*
 * Holds the parameters of one device link: its logical and physical port, its transport and
 * application protocol, and a settings object for each medium (serial, Silabs USB, Ethernet). The
 * default constructor creates all three settings objects, so callers can fill in whichever one the
 * chosen physical port needs. The copy constructor builds new settings objects rather than sharing
 * them. Equals, LinkName and UniqueId each pick fields by port type. Equals and UniqueId branch on
 * PhysicalPort, while LinkName branches on LogicalPort.
 */
using System;
using System.Management;
using System.Net;
using System.Net.Sockets;

namespace Norberio.Physical
{
    /// <summary>
    ///  Connection parameters
    /// </summary>
    public class ConnectionData
    {
        /// <summary>
        /// LinkName returns this for a bridge whose physical port is neither serial nor Ethernet.
        /// UniqueId appends it to the serial name, so a bridge on a port gets a different key from
        /// a plain serial link on the same port.
        /// </summary>
        public const string BRIDGE_PORT_ID = "Bridge";
        /// <summary>
        /// Prefix of UniqueId for SiUSB links, followed by the device index; index 2 gives
        /// "SILABS2".
        /// </summary>
        public const string SILABS_PORT_ID = "SILABS";
        #region Classes

        /// <summary>
        /// Logical ports available
        /// </summary>
        public enum LogicPort
        {
            None = 0,
            Serial,
            SiUSB,
            UPK300,
            UPKmini,
            Ethernet,
            Netv21Bridge,
            Bluetooth,
            /// <summary>
            /// BLE takes the value of Bluetooth (7), so the two names are interchangeable and IR
            /// continues at 8, not 9.
            /// </summary>
            BLE = Bluetooth,
            IR,
            XSND_IR

        }

        /// <summary>
        /// Available transport protocols
        /// </summary>
        public enum TransportProtocol
        { None = 0, NETV2, UPK300, UPKmini }

        /// <summary>
        /// Available physical ports
        /// </summary>
        public enum PhyPort
        { None = 0, Serial, SiUSB, Ethernet }

        public enum ApplicationProtocol
        {
            /// <summary>
            /// Undef sits last (5), so a zero value means NETv1; the default constructor sets Undef
            /// explicitly for that reason.
            /// </summary>
            NETv1 = 0,
            NETv2,
            NETv21,
            OldMRK,
            PLS60,
            Undef
        }


        /// <summary>
        /// Ethernet connection parameters
        /// </summary>
        public class EthData
        {
            public IPAddress RemoteIP { get; set; }
            public IPAddress LocalIP { get; set; }
            public IPAddress SubnetMask { get; set; }
            public IPAddress DefGateway { get; set; }

            public bool Dhcp { get; set; }

            public int IpPort { get; set; }

            public string MAC { get; set; }
            public string Fw { get; set; }
            public EthData() { }

            /// <summary>
            /// Copies each property by assignment, so the IPAddress objects are shared with the
            /// source. data must not be null.
            /// </summary>
            public EthData(EthData data)
            {
                RemoteIP = data.RemoteIP;
                LocalIP = data.LocalIP;
                SubnetMask = data.SubnetMask;
                DefGateway = data.DefGateway;
                Dhcp = data.Dhcp;
                IpPort = data.IpPort;
                MAC = data.MAC;
                Fw = data.Fw;


            }
        }


        /// <summary>
        /// Serial connection parameters
        /// </summary>
        public class SerialData
        {
            public string Name { get; set; }
            public int BaudRate { get; set; }

            public SerialData() { }

            /// <summary>
            /// data must not be null; the same holds for the Silabs copy constructor below.
            /// </summary>
            public SerialData(SerialData data)
            {
                BaudRate = data.BaudRate;
                Name = data.Name; 

            }

        }


        /// <summary>
        /// USB connection parameters
        /// </summary>
        public class SilabsData
        {

            public int DeviceIndex { get; set; }

            public SilabsData() { }

            public SilabsData(SilabsData data)
            {
                DeviceIndex = data.DeviceIndex;
            }
        }

        #endregion


        #region properties



        public LogicPort LogicalPort { get; set; }
        public PhyPort PhysicalPort { get; set; }
        public TransportProtocol TransProtocol { get; set; }
        public ApplicationProtocol AppProtocol { get; set; }

        public SerialData Serial { get; set; }
        public SilabsData Silabs { get; set; }
        public EthData Eth { get; set; }

        public int RespTimeout { get; set; }

        public string Psw { get; set; }

        public int MaxTries { get; set; }       

        public bool SendOpenCmd { get; set; }
        #endregion

        public ConnectionData()
        {
            // default constructor inizializzo

            Eth = new EthData();
            Serial = new SerialData();
            Silabs = new SilabsData();
            // Only this timeout gets a non-zero default; MaxTries stays 0, both ports stay None,
            // and Eth.RemoteIP stays null until set.
            RespTimeout = 1000;    
            Eth.LocalIP = IPAddress.Any;
            AppProtocol = ApplicationProtocol.Undef;

        }

        /// <summary>
        /// The sub-objects are rebuilt through their own copy constructors, so replacing a property
        /// of the copy's Eth, Serial or Silabs leaves the source unchanged. data and its three
        /// sub-objects must be non-null.
        /// </summary>
        public ConnectionData(ConnectionData data)
        {

            Eth = new EthData(data.Eth);
            Serial = new SerialData(data.Serial);
            Silabs = new SilabsData(data.Silabs);

            LogicalPort = data.LogicalPort;
            PhysicalPort = data.PhysicalPort;
            TransProtocol = data.TransProtocol;
            AppProtocol = data.AppProtocol;

            Psw = data.Psw;

            MaxTries = data.MaxTries;
            SendOpenCmd = data.SendOpenCmd;
            RespTimeout = data.RespTimeout;
        }

        /// <summary>
        /// Compares the two ports, TransProtocol and SendOpenCmd, then one identifying field of the
        /// active medium. AppProtocol, Psw, RespTimeout, MaxTries and BaudRate are not compared, so
        /// two serial configurations on the same port name with different baud rates are equal.
        /// </summary>
        public override bool Equals(object obj)
        {

            ConnectionData cd = obj as ConnectionData;

            if (cd != null)
            {
                if (LogicalPort != cd.LogicalPort)
                    return false;

                if (PhysicalPort != cd.PhysicalPort)
                    return false;

                if (TransProtocol != cd.TransProtocol)
                    return false;

                if (SendOpenCmd != cd.SendOpenCmd)
                    return false;
                                

                switch (PhysicalPort)
                {
                    case PhyPort.Serial:
                        if (Serial.Name != cd.Serial.Name)
                            return false;
                        break;

                    // Compares addresses by their text form. Both sides need non-null RemoteIP and
                    // LocalIP here.
                    case PhyPort.Ethernet:
                        if (Eth.RemoteIP.ToString() != cd.Eth.RemoteIP.ToString())
                            return false;

                        if (Eth.LocalIP.ToString() != cd.Eth.LocalIP.ToString())
                            return false;

                        if (Eth.IpPort != cd.Eth.IpPort)
                            return false;
                        break;

                    case PhyPort.SiUSB:
                        if (Silabs.DeviceIndex != cd.Silabs.DeviceIndex)
                            return false;
                        break;


                    // PhyPort.None, or any value without a case, returns false.
                    default:
                        return false; // porta fisica non valida                        
                }

                return true;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds a display name from the settings of the logical port. Bluetooth, IR, XSND_IR and
        /// None have no case and yield an empty string. For Ethernet, the remote address and IpPort
        /// are joined by a colon; port 502 ends in ":502". An exception while formatting is logged,
        /// and the empty string is returned.
        /// </summary>
        public string LinkName
        {
            get
            {
                string s = "";
                try
                {
                    switch (LogicalPort)
                    {

                        case LogicPort.Ethernet:
                            s = string.Format("{0}:{1}", Eth.RemoteIP, Eth.IpPort);
                            break;

                        case LogicPort.Serial:
                            s = Serial.Name;
                            break;
                        case LogicPort.SiUSB:
                            s = $"USB [{Silabs.DeviceIndex.ToString()}]";
                            break;
                        // UPK300 is named from the Silabs device index, while UPKmini below uses
                        // the serial port name.
                        case LogicPort.UPK300:
                            s = $"UPK300 [{Silabs.DeviceIndex}]";
                            break;
                        case LogicPort.UPKmini:
                            s = $"UPKmini [{Serial.Name}]";
                            break;

                        // The bridge name depends on the physical medium underneath it.
                        case LogicPort.Netv21Bridge:

                            switch (PhysicalPort)
                            {
                                case PhyPort.Serial:
                                    s = $"Bridge [{Serial.Name}]";
                                    break;
                                case PhyPort.Ethernet:
                                    s = $"Bridge [{Eth.RemoteIP}]";
                                    break;
                                default:
                                    s = BRIDGE_PORT_ID;
                                    break;
                            }
                            break;

                    }

                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, "ConnectionData.PortName");
                }

                return s;
            }
        }

        /// <summary>
        /// Identifies the physical endpoint rather than the logical protocol.
        /// </summary>
        public string UniqueId
        {
            get
            {

                string s = "";
                 switch (PhysicalPort)
                {


                    case PhyPort.Serial:
                        {
                            // A bridge on "COM3" gives "COM3Bridge", distinct from a plain "COM3".
                            s = Serial.Name;
                            if (LogicalPort == LogicPort.Netv21Bridge)
                                s += BRIDGE_PORT_ID;
                            break;
                        }

                    case PhyPort.Ethernet:
                        // Keyed on MAC and port rather than IP, so a device keeps its id when its
                        // address changes. A null MAC leaves just ":" and the port.
                        s = $"{Eth.MAC}:{Eth.IpPort}";
                        break;
                    case PhyPort.SiUSB:
                        s = SILABS_PORT_ID + Silabs.DeviceIndex.ToString();
                        break;

                    case PhyPort.None:
                        s = "none";
                        break;

                }

                return s;
            }
        }
    }
}
