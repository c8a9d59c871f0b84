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
        /// The scan plug-in of a model, the one whose models (GetDeviceModels) name it; null for a
        /// model that cannot scan in this build.
        /// </summary>
        public static dynamic GetScanControlInterface(WDevice.Device model)
        {
            lock (_scanInterfaces)
            {
                if (!_scanInterfaces.TryGetValue(model, out object scanInterface))
                {
                    scanInterface = GetScanPlugins().FirstOrDefault(plugin => plugin.GetDeviceModels().Contains(model));
                    _scanInterfaces[model] = scanInterface;
                }
                return scanInterface;
            }
        }

        /// <summary>
        /// The models a scan plug-in scans: only models whose library holds the scan commands are
        /// named by one.
        /// </summary>
        public static List<WDevice.Device> GetFreqScanDevices()
        {
            return GetScanPlugins().SelectMany(plugin => plugin.GetDeviceModels()).Distinct().ToList();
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

        /// <summary>
        /// One scan plug-in of each plug-in namespace that holds one.
        /// </summary>
        private static IEnumerable<PluginScanBase> GetScanPlugins()
        {
            return _pluginNamespaces.Values.Distinct()
                .Select(ns => Assembly.GetExecutingAssembly().GetType(ns + "." + PLUGIN_SCAN_CLASS))
                .Where(type => type != null && typeof(PluginScanBase).IsAssignableFrom(type))
                .Select(type => (PluginScanBase)Activator.CreateInstance(type, true));
        }
    }
}
