using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norberio.Discovery;
using Norberio.Physical;
using SeldeVo;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// The steps of the discovery that DevicesManager joins to 001's DeviceSearcher and that hold no
    /// screen: each unit the network modules report is inquired by its product, the serial ports and
    /// UPK300s are searched after the network, and once the searches are done the composite units
    /// browsed join their parents.
    /// </summary>
    public static class DeviceDiscovery
    {
        /// <summary>
        /// Inquires each unit the searcher's network modules report as the model its product string
        /// names (GetNetDevice); a product it maps to DC (unknown, or a model to avoid) is not
        /// inquired. The browsed unit comes back through the searcher's DeviceBrowsed.
        /// </summary>
        public static void InquireNetDevices(DeviceSearcher searcher)
        {
            searcher.NetDeviceFound += (s, e) =>
            {
                WDevice.Device model = searcher.GetNetDevice(e.Device.Product);
                if (model != WDevice.Device.DC)
                    searcher.InquireEthDevice(model, e.Device);
            };
        }

        /// <summary>
        /// After the searcher's network search its serial ports, then its UPK300s (Silabs USB) are
        /// searched, one search at a time (each starts from the DiscoveryCompleted of the one before),
        /// while <paramref name="searching"/> holds; after the last, <paramref name="done"/> runs. A
        /// search that can't run here (no WMI port list, no Silabs library) ends at once, or is
        /// cancelled, which raises no DiscoveryCompleted: then the next follows at once.
        /// </summary>
        public static void SearchSerialAndUsbAfterNet(DeviceSearcher searcher, Func<bool> searching, Func<Task> done)
        {
            searcher.DiscoveryCompleted += async (s, e) => await SearchAfter(searcher, searcher.SearchMode, searching, done);
        }

        private static async Task SearchAfter(DeviceSearcher searcher, SearchMode finished, Func<bool> searching, Func<Task> done)
        {
            if (finished == SearchMode.Eth)
                searcher.SearchOnSerialPorts();
            else if (finished == SearchMode.Serial)
                searcher.SearchOnUpk300(0);
            else
            {
                await done();
                return;
            }
            if (!searcher.IsRunning && searching())
                await SearchAfter(searcher, searcher.SearchMode, searching, done);
        }

        /// <summary>
        /// The CheckingCompositeDevices stage: scans the USB hubs, registers the composite parents
        /// among the devices (LBC61, MRK16) that are not registered yet, by their network socket or
        /// by the USB device their serial port belongs to, then joins each child unit that has no
        /// parent yet (MTP61, MCR54 Dual): on the network by its socket (its port follows its
        /// parent's), on a serial port by the USB hub the port hangs off.
        /// </summary>
        public static async Task RegisterCompositeDevicesAsync(IEnumerable<WDevice> devices)
        {
            List<WDevice> list = devices.ToList();
            await CompositeDeviceManager.ScanUsbAsync();
            foreach (WDevice device in list.Where(d => d is ICompositeParentDevice parent && string.IsNullOrEmpty(parent.CompositeParentDeviceID)))
            {
                ConnectionData connData = WDevice.GetIConnection(device)?.ConnectionData;
                if (connData?.LogicalPort == ConnectionData.LogicPort.Ethernet)
                    await CompositeDeviceManager.RegisterEthParentAsync((ICompositeParentDevice)device, SocketId(connData));
                else if (connData?.PhysicalPort == ConnectionData.PhyPort.Serial)
                    await CompositeDeviceManager.RegisterUsbParentAsync((ICompositeParentDevice)device, (await DeviceHelpers.GetDeviceIDFromCOMPortNameAsync(connData.Serial.Name))?.ParentDeviceId);
            }

            foreach (WDevice device in list.Where(d => d is ICompositeChildDevice child && child.ParentDevice == null))
            {
                ConnectionData connData = WDevice.GetIConnection(device)?.ConnectionData;
                try
                {
                    if (connData?.LogicalPort == ConnectionData.LogicPort.Ethernet)
                        await CompositeDeviceManager.RegisterEthChildAsync((ICompositeChildDevice)device, SocketId(connData));
                    else if (connData?.PhysicalPort == ConnectionData.PhyPort.Serial)
                        await CompositeDeviceManager.RegisterUsbChildAsync((ICompositeChildDevice)device, await DeviceHelpers.GetDeviceIDFromCOMPortNameAsync(connData.Serial.Name));
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex, "RegisterCompositeDevicesAsync");
                }
            }
        }

        /// <summary>
        /// "ip:port", the socket id CompositeDeviceManager keys network units by.
        /// </summary>
        private static string SocketId(ConnectionData connData)
        {
            return $"{connData.Eth.RemoteIP}:{connData.Eth.IpPort}";
        }
    }
}
