using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// The frequency-scan side of the plug-ins: a model folder that can scan holds a class named
    /// PluginScanDevice in its plug-in namespace; its members are called late-bound by the scan window.
    /// </summary>
    public static partial class PluginMgr
    {
        private const string PLUGIN_SCAN_CLASS = "PluginScanDevice";

        private static readonly Dictionary<WDevice.Device, object> _scanInterfaces = new Dictionary<WDevice.Device, object>();

        /// <summary>
        /// The scan plug-in of a model; null for a model that cannot scan in this build.
        /// </summary>
        public static dynamic GetScanControlInterface(WDevice.Device model)
        {
            lock (_scanInterfaces)
            {
                if (!_scanInterfaces.TryGetValue(model, out object scanInterface))
                {
                    Type type = GetScanPluginType(model);
                    scanInterface = type != null ? Activator.CreateInstance(type, true) : null;
                    _scanInterfaces[model] = scanInterface;
                }
                return scanInterface;
            }
        }

        /// <summary>
        /// The models that have a scan plug-in.
        /// </summary>
        public static List<WDevice.Device> GetFreqScanDevices()
        {
            return _pluginNamespaces.Keys.Where(model => GetScanPluginType(model) != null).ToList();
        }

        /// <summary>
        /// The models that have a plug-in, and so can take frequencies from the program.
        /// </summary>
        public static List<WDevice.Device> GetTunableDevices()
        {
            return _pluginNamespaces.Keys.Where(model => GetPluginType(_pluginNamespaces[model]) != null).ToList();
        }

        /// <summary>
        /// The tunable models of which a device is connected now.
        /// </summary>
        public static List<WDevice.Device> GetOnlineDevices()
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (!type.IsInterface && typeof(IPluginDeviceDataExchange).IsAssignableFrom(type))
                {
                    IPluginDeviceDataExchange exchange = (IPluginDeviceDataExchange)Activator.CreateInstance(type, true);
                    List<WDevice> connected = exchange.GetConnectedDevices(GetTunableDevices());
                    return connected == null ? new List<WDevice.Device>() : connected.Select(device => device.DeviceModel).Distinct().ToList();
                }
            }
            return new List<WDevice.Device>();
        }

        private static Type GetScanPluginType(WDevice.Device model)
        {
            return _pluginNamespaces.TryGetValue(model, out string ns)
                ? Assembly.GetExecutingAssembly().GetType(ns + "." + PLUGIN_SCAN_CLASS)
                : null;
        }
    }
}
