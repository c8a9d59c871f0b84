/*
 * Resolves a device model to its plug-in object by reflection: the model is looked up in a fixed
 * table of namespaces, the class PluginDevice is sought in that namespace of the running assembly,
 * and an instance is created and cached. Lookups by model and by namespace keep separate caches,
 * each under its own lock, so the same class can back one object per model and another per
 * namespace. Misses are cached as null, so reflection runs at most once per key. The other partial
 * files reuse the namespace table to find their own scan and configuration classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Finds the plug-in of a device model: each model folder of the program holds a class named
    /// PluginDevice in its own namespace. One plug-in object is kept per model and per namespace.
    /// </summary>
    public static partial class PluginMgr
    {
        /// <summary>
        /// Appended to a namespace of _pluginNamespaces to form the full type name, e.g.
        /// "Wpf_SelvaVio.MCR42" gives "Wpf_SelvaVio.MCR42.PluginDevice".
        /// </summary>
        private const string PLUGIN_CLASS = "PluginDevice";
        /// <summary>
        /// Lowest firmware version; GetMinimumFwVersion gives it for every model, as this version of
        /// the program holds no per-model minimum.
        /// </summary>
        private const string LOWEST_FW_VERSION = "0.0";

        /// <summary>
        /// Model to the namespace of its plug-in.
        /// </summary>
        private static readonly Dictionary<WDevice.Device, string> _pluginNamespaces = new Dictionary<WDevice.Device, string>()
        {
            { WDevice.Device.MRK920, "Wpf_SelvaVio.MRK920" },
            { WDevice.Device.MRK980, "Wpf_SelvaVio.MRK980" },
            { WDevice.Device.MFLC, "Wpf_SelvaVio.MFLC" },
            { WDevice.Device.MFL, "Wpf_SelvaVio.MFL" },
            { WDevice.Device.MPA221, "Wpf_SelvaVio.MPA221" },
            { WDevice.Device.MPR30Eng, "Wpf_SelvaVio.MPR30_ENG" },
            { WDevice.Device.MPR51Eng, "Wpf_SelvaVio.MPR51_ENG" },
            { WDevice.Device.MPR50Ifb, "Wpf_SelvaVio.MPR50_IFB" },
            { WDevice.Device.WMPR52, "Wpf_SelvaVio.MPR52_ENG" },
            { WDevice.Device.MPR52Eng, "Wpf_SelvaVio.MPR52_ENG" },
            { WDevice.Device.MAT244, "Wpf_SelvaVio.MAT244" },
            { WDevice.Device.MAT288, "Wpf_SelvaVio.MAT288" },
            { WDevice.Device.MTP30, "Wpf_SelvaVio.Devices.MtpMth.MTP30" },
            { WDevice.Device.MTP30HF, "Wpf_SelvaVio.Devices.MtpMth.MTP30" },
            { WDevice.Device.MTP30S, "Wpf_SelvaVio.Devices.MtpMth.MTP30" },
            { WDevice.Device.MTP30SHF, "Wpf_SelvaVio.Devices.MtpMth.MTP30" },
            { WDevice.Device.MTH400, "Wpf_SelvaVio.Devices.MtpMth.MTH400" },
            { WDevice.Device.MTP40S, "Wpf_SelvaVio.Devices.MtpMth.MTP40S" },
            { WDevice.Device.MTB40S, "Wpf_SelvaVio.Devices.MtpMth.MTB40S" },
            { WDevice.Device.MTP41S, "Wpf_SelvaVio.Devices.MtpMth.MTP41S" },
            { WDevice.Device.MTH410, "Wpf_SelvaVio.Devices.MtpMth.MTH410" },
            { WDevice.Device.MCR54, "Wpf_SelvaVio.MCR54" },
            { WDevice.Device.MCR54_Dual, "Wpf_SelvaVio.Devices.MCR54_Dual" },
            { WDevice.Device.BFLx2, "Wpf_SelvaVio.Devices.BFLx2" },
            { WDevice.Device.BFLx2LD, "Wpf_SelvaVio.Devices.BFLx2" },
            { WDevice.Device.BFLx2FD, "Wpf_SelvaVio.Devices.BFLx2" },
            { WDevice.Device.RPU500, "Wpf_SelvaVio.Devices.RPU500" },
            { WDevice.Device.MPR60Iem, "Wpf_SelvaVio.Devices.MPR60Iem" },
            { WDevice.Device.MRK16, "Wpf_SelvaVio.Devices.MRK16" },
            { WDevice.Device.MTH610, "Wpf_SelvaVio.Devices.MTH610" },
            { WDevice.Device.TREMOLO, "Wpf_SelvaVio.Devices.MTP61" },
            { WDevice.Device.LBC61, "Wpf_SelvaVio.Devices.LBC61" },
            { WDevice.Device.MTP60, "Wpf_SelvaVio.Devices.MTP60" },
            { WDevice.Device.SPL2216, "Wpf_SelvaVio.SPL22xx" },
            { WDevice.Device.SPL2208, "Wpf_SelvaVio.SPL22xx" },
            { WDevice.Device.MATF, "Wpf_SelvaVio.Devices.MATF" },
            { WDevice.Device.MCR42, "Wpf_SelvaVio.MCR42" },
            { WDevice.Device.MCR4206, "Wpf_SelvaVio.MCR42" },
            { WDevice.Device.MTK952, "Wpf_SelvaVio.MTK" },
            { WDevice.Device.MTK952_PLUS, "Wpf_SelvaVio.MTK" },
            { WDevice.Device.MTK982, "Wpf_SelvaVio.MTK" },
            { WDevice.Device.MRK9x0, "Wpf_SelvaVio.MRK9x0" },
            { WDevice.Device.MRK950, "Wpf_SelvaVio.MRK9x0" },
            { WDevice.Device.MRK960, "Wpf_SelvaVio.MRK9x0" },
        };

        /// <summary>
        /// One entry per model asked for, including null for models without a plug-in; models
        /// sharing a namespace (the four MTP30 variants) each get their own object here.
        /// </summary>
        private static readonly Dictionary<WDevice.Device, object> _devicesByModel = new Dictionary<WDevice.Device, object>();
        /// <summary>
        /// Keyed by namespace string only, so it never shares objects with _devicesByModel even for
        /// the same class.
        /// </summary>
        private static readonly Dictionary<string, object> _devicesByNamespace = new Dictionary<string, object>();

        /// <summary>
        /// The plug-in of a model, created with the model when its class takes one; null for a
        /// model without a plug-in in this build.
        /// </summary>
        public static object GetDevice(WDevice.Device model)
        {
            lock (_devicesByModel)
            {
                // A cached null also returns here, so a model known to lack a plug-in is not
                // looked up again.
                if (_devicesByModel.TryGetValue(model, out object plugin))
                    return plugin;

                // A model missing from the table skips creation and is cached as null below.
                if (_pluginNamespaces.TryGetValue(model, out string ns))
                {
                    Type type = GetPluginType(ns);
                    if (type != null)
                    {
                        // GetConstructor finds only a public constructor taking exactly one
                        // WDevice.Device; with it, a class shared by several models learns which
                        // one it serves. Otherwise the parameterless constructor is used, public
                        // or not.
                        plugin = type.GetConstructor(new[] { typeof(WDevice.Device) }) != null
                            ? Activator.CreateInstance(type, model)
                            : Activator.CreateInstance(type, true);
                    }
                }

                // Stored even when null, so failed lookups are remembered too.
                _devicesByModel[model] = plugin;
                return plugin;
            }
        }

        /// <summary>
        /// The plug-in held by a namespace, as the namespace of a device control names it; null
        /// when that namespace holds none.
        /// </summary>
        public static object GetDevice(string pluginNamespace)
        {
            lock (_devicesByNamespace)
            {
                if (!_devicesByNamespace.TryGetValue(pluginNamespace, out object plugin))
                {
                    // Unlike the per-model path, the model is not known here, so the class must
                    // have a parameterless constructor, public or not.
                    Type type = GetPluginType(pluginNamespace);
                    plugin = type != null ? Activator.CreateInstance(type, true) : null;
                    _devicesByNamespace[pluginNamespace] = plugin;
                }
                return plugin;
            }
        }

        /// <summary>
        /// Every model gets the same value, so IsDeviceFwUpdateSuggested compares each device
        /// against "0.0".
        /// </summary>
        public static string GetMinimumFwVersion(WDevice.Device model)
        {
            return LOWEST_FW_VERSION;
        }

        private static Type GetPluginType(string pluginNamespace)
        {
            // Only the executing assembly is searched; a missing class gives null.
            Type type = Assembly.GetExecutingAssembly().GetType(pluginNamespace + "." + PLUGIN_CLASS);
            // A class of the right name that does not implement IPluginDevice is treated as
            // absent, which both GetDevice overloads and GetTunableDevices rely on.
            return type != null && typeof(IPluginDevice).IsAssignableFrom(type) ? type : null;
        }
    }
}
