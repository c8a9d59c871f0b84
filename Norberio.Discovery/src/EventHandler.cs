/*
 * Defines the argument classes and handler delegates for discovery events: a finished search,
 * network device data, a single found device, found racks, and a duplicated IP address. Most
 * argument classes just carry what their constructor receives. IpDuplicatedEventArgs can also
 * parse its current and earlier addresses from one delimited string.
 */
using System;
using System.Collections.Generic;

using Log.Core;
using SeldeVo;
using Norberio.Protocol;
using Norberio.Physical.Net;

namespace Norberio.Discovery
{
    public class DiscoveryCompletedEventArgs : EventArgs
    {
        public DiscoveryCompletedEventArgs(List<SearchingDevice> foundDevices)
        {
            // Copies the list, so later changes to the caller's list do not change the event's
            // list. The other argument classes here keep the caller's list object itself.
            FoundDevices = new List<SearchingDevice>(foundDevices);
        }

        public List<SearchingDevice> FoundDevices { get; set; }
    }

    public class TibboDiscoveryCompletedEventArgs : EventArgs
    {
        public TibboDiscoveryCompletedEventArgs(List<NetDeviceData> foundNetDeviceData)
        {
            FoundedNetDeviceData = foundNetDeviceData;
        }
        public List<NetDeviceData> FoundedNetDeviceData { get; set; }
    }

    public class DeviceFoundEventArgs : EventArgs
    {
        public DeviceFoundEventArgs(SearchingDevice device)
        {
            NewDevice = device;
        }

        public SearchingDevice NewDevice { get; set; }
    }
    public class RackFoundEventArgs : EventArgs
    {
        public RackFoundEventArgs(List<Rack> racks)
        {
            Racks = racks;
        }
        public List<Rack> Racks { get; set; }
    }
    /// <summary>
    /// Holds one current address, which may be null, and a list of earlier addresses, all as uint
    /// values.
    /// </summary>
    public class IpDuplicatedEventArgs : EventArgs
    {
        private List<uint> _earlier;
        private uint? _current;

        public IpDuplicatedEventArgs(uint? current, List<uint> earlier)
        {
            _earlier = earlier;
            _current = current;
        }
        /// <summary>
        /// Text containing XML_DELIM is split on that delimiter's first character. Token 0 is
        /// decoded as Current, and token 1 is split on EARLIER_DELIM's first character into
        /// Earlier. Any further tokens are ignored. For example, with delimiters d and e, "AdBeC"
        /// gives Current A and Earlier [B, C]. Text without XML_DELIM is decoded whole as Current,
        /// leaving Earlier empty.
        /// </summary>
        public IpDuplicatedEventArgs(string ips) :
            this(null, new List<uint>())
        {
            if (ips.Contains(Ethernet.Constants.XML_DELIM))
            {
                string[] tokens = ips.Split(Ethernet.Constants.XML_DELIM[0]);
                if (tokens.Length > 1)
                {
                    _current = Tools.Data.DecodeIpAddress(tokens[0]);
                    foreach(string s in tokens[1].Split(Ethernet.Constants.EARLIER_DELIM[0]))
                    {
                        _earlier.Add(Tools.Data.DecodeIpAddress(s));
                    }
                }
            }
            else
            {
                _current = Tools.Data.DecodeIpAddress(ips);
            }
        }
        
        public List<uint> Earlier
        {
            get { return _earlier; }
        }
        public uint? Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Builds "current = X", then appends " earlier = Y" for each earlier address in list
        /// order.
        /// </summary>
        public override string ToString()
        {
            string r = "current = " + Tools.Data.Ip2Str(_current);
            for (int i = 0; i < _earlier.Count; i++)
            {
                r += (" earlier = " + Tools.Data.Ip2Str(_earlier[i]));
            }
            return r;
        }
    }

    /// <summary>
    /// Each handler takes the raising object and its argument class.
    /// </summary>
    public delegate void TibboDiscoveryCompletedEventHandler(object sender, TibboDiscoveryCompletedEventArgs e);
    public delegate void DiscoveryCompletedEventHandler(object sender, DiscoveryCompletedEventArgs e);
    public delegate void DeviceFoundedEventHandler(object sender, DeviceFoundEventArgs e);
    public delegate void NewNetDeviceDiscoveredEventHandler(object sender, NetDeviceFoundEventArgs e);
    public delegate void RackFoundedEventHandler(object sender, RackFoundEventArgs e);
    public delegate void IpDuplicatedEventHandler(object sender, IpDuplicatedEventArgs e);
    public delegate void DeviceConnectionTryEventHandler(object sender, DeviceConnectionTryEventArgs e);
}
