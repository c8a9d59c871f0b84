using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// A model and the family (device category of its plug-in) it is listed under.
    /// </summary>
    public class DeviceFeature
    {
        public WDevice.Device Model { get; private set; }
        public string Family { get; private set; }

        public DeviceFeature(WDevice.Device model, string family)
        {
            Model = model;
            Family = family;
        }
    }

    public static partial class PluginMgr
    {
        private const string CONFIG_PLUGIN_CLASS = "PluginConfigDevice";

        private static readonly Dictionary<WDevice.Device, IPluginConfigDevice> _configByModel = new Dictionary<WDevice.Device, IPluginConfigDevice>();

        /// <summary>
        /// The models with a plug-in in this build: the firmware library lists packages for them.
        /// </summary>
        public static IEnumerable<WDevice.Device> UpgradabledDevice => _pluginNamespaces.Keys;

        /// <summary>
        /// Model and device category (GetDeviceCategory of its plug-in) of every model whose plug-in
        /// tells one.
        /// </summary>
        public static IEnumerable<DeviceFeature> DeviceFeatures
        {
            get
            {
                foreach (WDevice.Device model in _pluginNamespaces.Keys)
                {
                    object plugin = GetDevice(model);
                    MethodInfo category = plugin?.GetType().GetMethod("GetDeviceCategory", Type.EmptyTypes);
                    if (category != null)
                        yield return new DeviceFeature(model, (string)category.Invoke(plugin, null));
                }
            }
        }

        /// <summary>
        /// The configuration-file plug-in of a model (class PluginConfigDevice in the namespace of
        /// its plug-in); null for a model without one.
        /// </summary>
        public static IPluginConfigDevice GetConfigInterface(WDevice.Device model)
        {
            lock (_configByModel)
            {
                if (!_configByModel.TryGetValue(model, out IPluginConfigDevice config))
                {
                    if (_pluginNamespaces.TryGetValue(model, out string ns))
                    {
                        Type type = Assembly.GetExecutingAssembly().GetType(ns + "." + CONFIG_PLUGIN_CLASS);
                        if (type != null && typeof(IPluginConfigDevice).IsAssignableFrom(type))
                            config = (IPluginConfigDevice)Activator.CreateInstance(type, true);
                    }
                    _configByModel[model] = config;
                }
                return config;
            }
        }

        /// <summary>
        /// The models with a configuration-file plug-in. The plug-ins of this version don't tell
        /// which file kind (extFile: configuration or preset) they handle, so the list is the same
        /// for both.
        /// </summary>
        public static List<WDevice.Device> GetConfigurableDevices(string extFile)
        {
            return _pluginNamespaces.Keys.Where(x => GetConfigInterface(x) != null).ToList();
        }
    }
}
