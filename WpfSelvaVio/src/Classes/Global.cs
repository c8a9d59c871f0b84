/*
 * Static helpers that read an adapter's IPv4 settings (addresses, masks, the first gateway and the
 * first DHCP server) and pick which adapter to use. GetSelectedNetworkInterface looks for adapters
 * whose description is a key in the settings dictionary. If none matches, it falls back on
 * GetIPAddressFromNetIf to find any running adapter that has an IPv4 address. A missing gateway or
 * DHCP server comes back as an empty string, not as null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

namespace Wpf_SelvaVio.Classes {
    public class Global {
        public const double ONE_MHZ = 1000000.0;
        /// <summary>
        /// Read once, when the class is first used, from the name of the executing assembly. It is
        /// static but not readonly, so any code may assign it.
        /// </summary>
        public static string MSG_BOX_TITLE = Assembly.GetExecutingAssembly().GetName().Name;
        
        /// <summary>
        /// Walks the adapter's unicast addresses in order and keeps only the IPv4 ones. An adapter
        /// with only IPv6 addresses yields an empty list, not null.
        /// </summary>
        public static List<IPAddress> GetIPAddressFromNetIf(NetworkInterface netIf) {
            List<IPAddress> lstIPAdd = new List<IPAddress>();
            foreach (UnicastIPAddressInformation ip in netIf.GetIPProperties().UnicastAddresses) {
                if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                    lstIPAdd.Add(ip.Address);
                }
            }
            return lstIPAdd;
        }
        /// <summary>
        /// Uses the same filter and order as GetIPAddressFromNetIf, so entry i here is the mask of
        /// entry i there.
        /// </summary>
        public static List<IPAddress> GetSubNetMaskFromNetIf(NetworkInterface netIf) {
            List<IPAddress> lstIPAdd = new List<IPAddress>();
            foreach (UnicastIPAddressInformation ip in netIf.GetIPProperties().UnicastAddresses) {
                if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
                    lstIPAdd.Add(ip.IPv4Mask);
                }
            }
            return lstIPAdd;
        }

        public static string GetDefaultGatewayFromNetIf(NetworkInterface netIf) {
            IPInterfaceProperties adapterProperties = netIf.GetIPProperties();

            // Only the first gateway is returned; any others are ignored.
            if (adapterProperties.GatewayAddresses.Count > 0)
                return adapterProperties.GatewayAddresses[0].Address.ToString();
            return "";
        }
        public static string GetDhcpServerFromNetIf(NetworkInterface netIf) {
            IPInterfaceProperties adapterProperties = netIf.GetIPProperties();
            if (adapterProperties.DhcpServerAddresses.Count > 0)
                return adapterProperties.DhcpServerAddresses[0].ToString();
            return "";
        }

        /// <summary>
        /// The adapter discovery searches on: the first running one the settings name (netsIFDescr
        /// holds adapter descriptions), else the machine's first running, non-loopback adapter with
        /// an IPv4 address; null if there is none. Linux reports the loopback's status as Unknown, so
        /// a loopback the settings name counts as running.
        /// </summary>
        public static NetworkInterface GetSelectedNetworkInterface(Dictionary<string, string> netsIFDescr) {
            NetworkInterface[] netIfs = NetworkInterface.GetAllNetworkInterfaces();
            // A null dictionary makes the first search match nothing, so the fallback decides.
            // Descriptions are matched exactly, with the dictionary's default case-sensitive
            // string comparison.
            return netIfs.FirstOrDefault(n => (n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                                              && netsIFDescr != null && netsIFDescr.ContainsKey(n.Description))
                   ?? netIfs.FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                                 && GetIPAddressFromNetIf(n).Count > 0);
        }
    }
}
