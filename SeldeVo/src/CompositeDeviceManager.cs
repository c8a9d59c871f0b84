/*
 * Keeps a process-wide registry of composite parent devices, keyed by USB instance ID or by
 * "ip:port" text, and links child devices to them. ScanUsbAsync must finish first, because it
 * rebuilds the hub list that USB parent and child registration search. Parents enter the
 * concurrent dictionary through the two Register*ParentAsync methods. A child then finds its
 * parent by key, is added to the parent's Children under a lock on the parent object, and gets its
 * ID, parent and port set. UnRegisterChild undoes that link, and the register methods do their
 * work on the thread pool.
 */
using Log.Core;
using Microsoft.Extensions.Logging;
using NativeUsbLib;
using Serilog.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Norberio.Common;
using Norberio.Physical;
using static Norberio.Physical.DeviceHelpers;

namespace SeldeVo
{
    public static class CompositeDeviceManager
    {
        /// <summary>
        /// Registered parents keyed by CompositeParentDeviceID, which is either a USB instance ID
        /// or "ip:port". Registering a parent under a key already present replaces the older entry.
        /// </summary>
        private static ConcurrentDictionary<string, ICompositeParentDevice> 
            _compositeDevices = new ConcurrentDictionary<string, ICompositeParentDevice>();

        private static UsbBus _usbBus;
        /// <summary>
        /// Hubs from the latest scan that have a device with the fixed vendor and product IDs among
        /// their direct children. USB registration searches only these hubs.
        /// </summary>
        private static List<UsbHub> _hubs = new List<UsbHub>();
        private static object _locker = new object();

        /// <summary>
        /// Replaces the bus snapshot and rebuilds _hubs from scratch, so hubs that are no longer
        /// attached drop out. Await this before any USB registration, since those methods read
        /// _hubs as it stands.
        /// </summary>
        public static Task ScanUsbAsync()
        {
            return Task.Run(() =>
            {
                _usbBus = new UsbBus();
                _hubs.Clear();

                foreach (var controller in _usbBus.Controller)
                {
                    foreach (var hub in controller.Hubs)
                    {
                        AddHub(hub, _hubs);
                    }
                }
            });
        }

        /// <summary>
        /// Adds hub to hubs when one of its direct children has the fixed vendor and product IDs,
        /// skipping a DevicePath already listed. It then recurses into every child hub whether or
        /// not this hub matched. An exception is logged and ends only the walk of this hub's
        /// subtree.
        /// </summary>
        private static void AddHub(UsbHub hub, List<UsbHub> hubs)
        {
            try
            {
                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                    LogEvents.Discovery.DISCOVERY, "Found USB HUB: {Path:l}.", hub.DevicePath);

                // Children without a descriptor are skipped by the null-conditional, and the
                // product check is reached only after the vendor matched.
                var target = hub.ChildDevices.FirstOrDefault(x => 
                    x.DeviceDescriptor?.idVendor == 0x2860 && 
                    x.DeviceDescriptor.idProduct == 0x100E);

                if (target is UsbDevice usb)
                {
                    Norberio.Common.Log.Trace($"   LBC61 device {usb.ComPort} is attached to hub: {hub.DevicePath}.");

                    if (hubs.FirstOrDefault(x => x.DevicePath == hub.DevicePath) == null)
                    {
                        hubs.Add(hub);
                        Norberio.Common.Log.Trace($"Added to handled list USB HUB: {hub.DevicePath}.");
                        for (int i = 0; i < hub.ChildDevices.Count; i++)
                        {
                            var child = hub.ChildDevices[i];
                            Norberio.Common.Log.Trace($"   HUB Child[{i}]: {child.DeviceDescription}, {child.InstanceId}, {child.FriendlyName}.");
                        }
                    }
                    else
                    {
                        Norberio.Common.Log.Trace($"Hub {hub.DevicePath} already added to list.");
                    }
                }

                foreach (var child in hub.ChildDevices)
                {
                    // Nested hubs are walked depth-first, so a match behind a chain of hubs is
                    // still found.
                    if (child.IsHub) AddHub(child as UsbHub, hubs);
                }
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex, $"Error adding USB HUB");
            }
        }

        /// <summary>
        /// Returns the entry under the exact key when present. Otherwise, and only if port is
        /// positive, it looks for an "ip:port" key with the same IP whose port is 1 to 4 below the
        /// requested one. For a requested port 5003, a key on the same IP with port 5000 matches
        /// (diff 3), but 4998 does not (diff 5). The compared port is parsed from
        /// parentSystemDeviceID, and port only switches this search on.
        /// </summary>
        private static ICompositeParentDevice FindCompositeDeviceByParentId(string parentSystemDeviceID, int port = -1)
        {
            if (_compositeDevices.ContainsKey(parentSystemDeviceID)) return _compositeDevices[parentSystemDeviceID];
            if (port > 0)
            {
                // With no match, FirstOrDefault yields a default pair whose Value is null, so null
                // is returned without the trace message below.
                return _compositeDevices.FirstOrDefault(x => 
                {
                    try
                    {
                        // Text with more than one colon splits into more than two parts and never
                        // matches here. Parse failures also count as no match.
                        var keyString = x.Key.Split(':');
                        var parentString = parentSystemDeviceID.Split(':');

                        if (keyString.Length == parentString.Length && keyString.Length == 2)
                        {
                            if (!IPAddress.TryParse(keyString[0], out var keyIP) ||
                                !IPAddress.TryParse(parentString[0], out var parentIP))
                                return false;
                            if (!Equals(keyIP, parentIP)) return false;

                            if (!int.TryParse(keyString[1], out int keyPort) ||
                                !int.TryParse(parentString[1], out int parentPort))
                                return false;
                            
                            int diff = parentPort - keyPort;

                            return diff >= 1 && diff <= 4;
                        }
                    }
                    catch { }

                    return false;
                }).Value;
            }

            Norberio.Common.Log.Trace($"NOT found USB parent device by ParentSystemDeviceID: {parentSystemDeviceID}.");
            return null;
        }

        /// <summary>
        /// Requires both the child ID and the ID of the parent the child points to, so a listed
        /// child linked to another parent does not count.
        /// </summary>
        private static ICompositeChildDevice FindChildDeviceByParentId(ICompositeParentDevice compositeDevice, string ParentDeviceID, string usbDeviceId)
        {
            return compositeDevice.Children.FirstOrDefault(x => 
                x.CompositeChildDeviceID == usbDeviceId && x.ParentDevice?.CompositeParentDeviceID == ParentDeviceID);
        }

        /// <summary>
        /// Drops any existing entry under deviceId first. It then registers the device only if some
        /// scanned hub has a direct child with that InstanceId; otherwise the old entry stays
        /// removed and nothing is added. The second removal covers an entry added meanwhile, and
        /// the loop stops at the first successful TryAdd.
        /// </summary>
        public static Task RegisterUsbParentAsync(ICompositeParentDevice device, string deviceId)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (_compositeDevices.ContainsKey(deviceId)) _compositeDevices.TryRemove(deviceId, out var dev);

                    foreach (var hub in _hubs)
                    {
                        if (hub.ChildDevices.FirstOrDefault(x => x.InstanceId == deviceId) != null)
                        {
                            device.CompositeParentDeviceID = deviceId;

                            if (_compositeDevices.ContainsKey(deviceId)) 
                                _compositeDevices.TryRemove(deviceId, out var dev);
                            if (_compositeDevices.TryAdd(deviceId, device)) break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, $"Failed to register USB parent: deviceId={deviceId}.");
                }
            });
        }

        /// <summary>
        /// Builds the key from the parsed IP and port, replaces any parent already under it, and
        /// sets the device's ID to that key. An unparseable socketId leaves the registry unchanged.
        /// </summary>
        public static Task RegisterEthParentAsync(ICompositeParentDevice device, string socketId)
        {
            return Task.Run(() =>
            {
                var socketParameters = GetSocketParameters(socketId);

                try
                {
                    if (socketParameters != null)
                    {
                        var deviceId = $"{socketParameters.Item1}:{socketParameters.Item2}";

                        if (_compositeDevices.ContainsKey(deviceId))
                            _compositeDevices.TryRemove(deviceId, out var dev);

                        device.CompositeParentDeviceID = deviceId;

                        Console.WriteLine($"Adding composite parent: {deviceId}.");
                        _compositeDevices.TryAdd(deviceId, device);
                        Console.WriteLine($"Added composite parent: {deviceId}.");
                    }
                }
                catch (Exception ex)
                {
                    Norberio.Common.Log.TraceException(ex, $"Failed to register EHT parent device: IP={socketParameters.Item1}; Port={socketParameters.Item2}.");
                }
            });
        }

        /// <summary>
        /// Finds the first scanned hub that holds the child's own USB parent device. For each PID
        /// in device.ParentPid, it looks for a sibling on that hub with that product ID whose
        /// InstanceId is a registered parent. On the first hit, the child is added to that parent's
        /// Children unless already listed, and its ID, parent and port are set even when it was
        /// already listed. A null comPortInfo returns at once.
        /// </summary>
        public static Task RegisterUsbChildAsync(ICompositeChildDevice device, ComPortInfo comPortInfo)
        {
            return Task.Run(() =>
            {
                if (comPortInfo == null) return;

                foreach (var hub in _hubs)
                {
                    var usbDevice = hub.ChildDevices.FirstOrDefault(x => x.InstanceId == comPortInfo.ParentDeviceId);

                    if (usbDevice != null)
                    {
                        foreach (var vid in device.ParentPid)
                        {
                            var look = hub.ChildDevices.FirstOrDefault(x => x.DeviceDescriptor?.idProduct == vid);

                            if (look != null)
                            {
                                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery, 
                                    LogEvents.Discovery.DISCOVERY, "Found USB parent: {Path:l}.", ((UsbDevice)look).ComPort);

                                var parent = FindCompositeDeviceByParentId(look.InstanceId);

                                // A sibling that was never registered as a parent is skipped, and
                                // the next PID is tried.
                                if (parent == null) continue;

                                if (FindChildDeviceByParentId(parent, look.InstanceId, comPortInfo.PnPDeviceId) == null)
                                {
                                    // Locking the parent object matches UnRegisterChild, so adds
                                    // and removes on one parent's Children do not interleave.
                                    lock (parent)
                                    {
                                        parent.Children.Add(device);
                                        LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                                            LogEvents.Discovery.DISCOVERY, "Added child: {Child:l}.", ((WDevice)device).DeviceModel);
                                    }
                                }

                                device.CompositeChildDeviceID = comPortInfo.PnPDeviceId;
                                device.ParentDevice = parent;
                                // The zero-based index of the child's USB parent device within the
                                // hub's ChildDevices list.
                                device.PortNumber = hub.ChildDevices.IndexOf(usbDevice);

                                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                                    LogEvents.Discovery.DISCOVERY, "Found USB child device. Parent HUB DevicePath = {Path:l}. USB ID = {ID:l}.", hub.DevicePath, comPortInfo.PnPDeviceId);

                                return;
                            }

                            LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                                LogEvents.Discovery.DISCOVERY, "NOT Found USB HUB for device = {ID:l}.", comPortInfo.PnPDeviceId);
                        }

                        // Stops after the first hub holding the parent device, even when no PID
                        // matched there.
                        break;
                    }
                }

                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                    LogEvents.Discovery.DISCOVERY, "NOT Found USB HUB for device = {ID:l}.", comPortInfo.PnPDeviceId);
            });
        }

        /// <summary>
        /// Looks the parent up by the socket's "ip:port", falling back to the 1-to-4 port window.
        /// So a child on port 5003 can attach to a parent registered at port 5000 on the same IP.
        /// The child is added and its fields set under the parent's lock only when no child with
        /// this socketId whose parent ID equals deviceId is already listed. PortNumber becomes the
        /// socket port itself.
        /// </summary>
        public static Task RegisterEthChildAsync(ICompositeChildDevice device, string socketId)
        {
            return Task.Run(() =>
            {
                try
                {
                    var socketParameters = GetSocketParameters(socketId);

                    if (socketParameters != null)
                    {
                        var deviceId = $"{socketParameters.Item1}:{socketParameters.Item2}";
                        var parent = FindCompositeDeviceByParentId(deviceId, socketParameters.Item2);

                        if (parent != null)
                        {
                            if (FindChildDeviceByParentId(parent, deviceId, socketId) == null)
                            {
                                lock (parent)
                                {
                                    device.CompositeChildDeviceID = socketId;
                                    device.ParentDevice = parent;
                                    parent.Children.Add(device);
                                    device.PortNumber = socketParameters.Item2;
                                }

                                LogWrapper.LogMessage(LogEventLevel.Debug, LogDomains.ID.Discovery,
                                    LogEvents.Discovery.COMPOSITE, "Found ETH child device. Parent ID = {Parent}. Child ID = {Child}.",
                                    parent, socketId);
                            }
                            else
                            {
                                LogWrapper.LogMessage(LogEventLevel.Verbose, LogDomains.ID.Discovery,
                                    LogEvents.Discovery.COMPOSITE, "Found ETH child device ({Child})" +
                                    $"already registered on parent ({{parentId}}).",
                                    socketId, parent);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(LogEventLevel.Error, LogDomains.ID.Discovery,
                        LogEvents.Discovery.COMPOSITE, ex,
                        "Error registering ETH child device: {socketId}.", socketId);
                }
            });
        }

        /// <summary>
        /// Detaches the child under the same parent lock used when adding it. It resets the child
        /// to the unregistered state: empty ID, no parent and port -1. A child without a parent is
        /// left untouched.
        /// </summary>
        public static void UnRegisterChild(ICompositeChildDevice device)
        {
            if (device.ParentDevice != null)
            {
                lock (device.ParentDevice)
                {
                    device.ParentDevice.Children.Remove(device);
                    device.CompositeChildDeviceID = "";
                    device.ParentDevice = null;
                    device.PortNumber = -1;
                }
            }
        }

        /// <summary>
        /// Parses "ip:port" text and returns null when either part fails to parse. A null socketId
        /// or one without a colon throws inside the try, which is logged before null is returned.
        /// Parts after the second are ignored.
        /// </summary>
        private static Tuple<IPAddress, int> GetSocketParameters(string socketId)
        {
            try
            {
                var id = socketId.Split(':');
                if (IPAddress.TryParse(id[0], out var ip) && int.TryParse(id[1], out var port))
                    return new Tuple<IPAddress, int>(ip, port);
            }
            catch (Exception ex)
            {
                Norberio.Common.Log.TraceException(ex, $"Error Getting ETH parameters on: {socketId}.");
            }

            return null;
        }
    }
}
