/*
 * Answers plugin queries about which devices of the requested models are present and in a given
 * state. Each method walks the main window's DeviceMap, keeps entries whose key's DeviceModel
 * equals any entry of ListModels, and applies its own filter: the port state of the device
 * connection, or a "Streaming" or "Monitored" flag read from the first control in the entry's
 * "MainList". For the flag-based and connected queries, the returned WDevice comes from the plugin
 * object that Plugin.PluginMgr.GetDevice gives for the model, not from the map key. All methods
 * cast Application.Current.MainWindow to MainWindow, so they need that window to exist.
 */
using System;
using System.Collections.Generic;

using System.Windows;

using SeldeVo;
using System.ComponentModel;
using System.Windows.Controls;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Holds no state of its own; every call reads the main window's DeviceMap and, for upgrades,
    /// the DevicesManager discovered list afresh.
    /// </summary>
    class PluginDeviceDataExchange : IPluginDeviceDataExchange
    {
        /// <summary>
        /// Has no try block, so an exception while reading DeviceMap reaches the caller, unlike the
        /// methods below, which return null instead.
        /// </summary>
        public List<WDevice> GetMonitoredListDevices(List<WDevice.Device> ListModels)
        {
            List<WDevice> listMonDevices = new List<WDevice>();

            MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
            // The inner loop does not stop at the first match, so a model listed twice in
            // ListModels adds the same device twice; an empty ListModels gives an empty list.
            foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
            {
                for (int i = 0; i < ListModels.Count; i++)
                {
                    if (pair.Key.DeviceModel == ListModels[i])
                    {
                        listMonDevices.Add(pair.Key);
                    }
                }
            }

            return listMonDevices;
        }

        /// <summary>
        /// Returns map devices whose connection exists and whose port is not open; any failure in
        /// the scan is logged and the method returns null rather than a partial list.
        /// </summary>
        public List<WDevice> GetConnectableDevices(List<WDevice.Device> ListModels)
        {
            List<WDevice> listConnDevices = new List<WDevice>();

            try
            {
                MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
                {
                    for (int i = 0; i < ListModels.Count; i++)
                    {
                        if (pair.Key.DeviceModel == ListModels[i])
                        {
                            // The connection is looked up from the map key itself; a device with
                            // no connection is left out.
                            IDeviceConnection deviceConn = WDevice.GetIConnection(pair.Key);
                            if ((deviceConn != null) && (!deviceConn.IsPortOpened))
                            {
                                listConnDevices.Add(pair.Key);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteStringToLog(ex, "GetConnectableDevices");
                return null;
            }
            return listConnDevices;
        }

        /// <summary>
        /// Errors inside one matching entry are logged, handed to ExceptionHandler.Handle, and
        /// skipped, so the scan goes on; only failures outside that inner block make the method
        /// return null.
        /// </summary>
        public List<WDevice> GetStreamingDevices(List<WDevice.Device> ListModels)
        {

            List<WDevice> listStreamingDevices = new List<WDevice>();

            try
            {
                MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
                {
                    for (int i = 0; i < ListModels.Count; i++)
                    {
                        if (pair.Key.DeviceModel == ListModels[i])
                        {
                            try
                            {
                                // Throws when the entry has no "MainList" key or that list is
                                // empty; both cases land in the inner catch and the entry is
                                // dropped.
                                UserControl control = pair.Value["MainList"][0];
                                if (control != null)
                                {
                                    // The result is bound at run time, so if the returned object
                                    // lacks a GetDevice method taking the control, the call at the
                                    // add step throws and is caught below.
                                    dynamic currYear = Plugin.PluginMgr.GetDevice(pair.Key.DeviceModel);

                                    if (currYear != null)
                                    {
                                        // The flag is read by name through TypeDescriptor, so any
                                        // control type that exposes a "Streaming" property works;
                                        // a control without it is skipped because property is
                                        // null.
                                        PropertyDescriptor property = TypeDescriptor.GetProperties(control)["Streaming"];
                                        // The cast to bool throws if the property value is null,
                                        // which the inner catch absorbs.
                                        if ((property != null) && (bool)property.GetValue(control))
                                        {
                                            // Whatever the plugin object returns is added as is;
                                            // it is not compared with the map key.
                                            WDevice wd = currYear.GetDevice(control);
                                            listStreamingDevices.Add(wd);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "GetStreamingDevices");
                                ExceptionHandler.Handle(ex, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteStringToLog(ex, "GetStreamingDevices");
                return null;
            }

            return listStreamingDevices;
        }

        /// <summary>
        /// Same flow as GetStreamingDevices, but keeps entries whose control reports "Monitored" as
        /// true.
        /// </summary>
        public List<WDevice> GetMonitoredDevices(List<WDevice.Device> ListModels)
        {
            List<WDevice> listMonitorDevices = new List<WDevice>();

            try
            {
                MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
                {
                    for (int i = 0; i < ListModels.Count; i++)
                    {
                        if (pair.Key.DeviceModel == ListModels[i])
                        {
                            try
                            {
                                UserControl control = pair.Value["MainList"][0];
                                if (control != null)
                                {
                                    dynamic currYear = Plugin.PluginMgr.GetDevice(pair.Key.DeviceModel);

                                    if (currYear != null)
                                    {
                                        PropertyDescriptor property = TypeDescriptor.GetProperties(control)["Monitored"];
                                        if ((property != null) && (bool)property.GetValue(control))
                                        {
                                            WDevice wd = currYear.GetDevice(control);
                                            listMonitorDevices.Add(wd);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "GetMonitoredDevices");
                                ExceptionHandler.Handle(ex, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteStringToLog(ex, "GetMonitoredDevices");
                return null;
            }

            return listMonitorDevices;
        }

        /// <summary>
        /// Collects two groups: map entries whose control has a "Monitored" property set to false,
        /// then discovered devices of the requested models that are not connected or that use an
        /// Ethernet port.
        /// </summary>
        public List<WDevice> GetUpgradableDevices(List<WDevice.Device> ListModels)
        {
            List<WDevice> listUpgradeDevices = new List<WDevice>();

            try
            {
                MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
                foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
                {
                    for (int i = 0; i < ListModels.Count; i++)
                    {
                        if (pair.Key.DeviceModel == ListModels[i])
                        {
                            try
                            {
                                UserControl control = pair.Value["MainList"][0];
                                if (control != null)
                                {
                                    dynamic currYear = Plugin.PluginMgr.GetDevice(pair.Key.DeviceModel);

                                    if (currYear != null)
                                    {
                                        PropertyDescriptor property = TypeDescriptor.GetProperties(control)["Monitored"];
                                        // A control lacking the "Monitored" property is skipped
                                        // here too, so only controls that expose it and report
                                        // false qualify.
                                        if ((property != null) && !(bool)property.GetValue(control))
                                        {
                                            WDevice wd = currYear.GetDevice(control);
                                            listUpgradeDevices.Add(wd);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteStringToLog(ex, "GetUpgradableDevices");
                                ExceptionHandler.Handle(ex, true);
                            }
                        }
                    }
                }
                // Used only as a set of devices already examined; the values are always null.
                Dictionary<WDevice, object> discov4Find = new Dictionary<WDevice, object>();
                // Discovered devices are not checked against those already added from DeviceMap,
                // so a device can appear in both groups.
                foreach (ManagedDevice dev in DevicesManager.Instance.DiscoveredDevices.Items)
                {
                    if (dev.Device != null)
                    {
                        for (int i = 0; i < ListModels.Count; i++)
                        {
                                if (dev.Device.DeviceModel == ListModels[i])
                                {
                                    // Guards against handling a device twice, whether it appears
                                    // twice among the discovered items or its model is listed
                                    // twice in ListModels.
                                    if (!discov4Find.ContainsKey(dev.Device))
                                    {
                                        IDeviceConnection deviceConn = WDevice.GetIConnection(dev.Device);
                                        if (deviceConn != null)
                                        {
                                            // An open port still allows an upgrade when its
                                            // logical port is Ethernet; for example, a device
                                            // reached over an open Ethernet link is added, while
                                            // one on an open port of any other kind is not.
                                            if ((!deviceConn.IsPortOpened) || (deviceConn.ConnectionData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.Ethernet))
                                            {
                                                listUpgradeDevices.Add(dev.Device);
                                            }
                                        }
                                        // The device is marked as examined even when it has no
                                        // connection, so later matches for it are ignored.
                                        discov4Find.Add(dev.Device, null);
                                    }

                                }
                            
                        }
                    }
                }
            }
            catch (Exception ex) {
                // A failure in either the map scan or the discovered scan throws away both groups
                // and returns null.
                Log.WriteStringToLog(ex, "GetUpgradableDevices");
                return null;
            }

            return listUpgradeDevices;
        }

        /// <summary>
        /// Returns devices whose connection, resolved from the plugin-supplied WDevice, exists and
        /// has an open port.
        /// </summary>
        public List<WDevice> GetConnectedDevices(List<WDevice.Device> ListModels)
        {
            List<WDevice> listConnDevices = new List<WDevice>();
            try
            {
                MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
                // Only this method locks DeviceMap while iterating; the other queries walk it
                // without the lock, so the lock only holds off other code that locks the same
                // object.
                lock (mainwin.DeviceMap)
                {
                    foreach (KeyValuePair<WDevice, Dictionary<string, List<UserControl>>> pair in mainwin.DeviceMap)
                    {
                        for (int i = 0; i < ListModels.Count; i++)
                        {
                            if (pair.Key.DeviceModel == ListModels[i])
                            {
                                try
                                {
                                    UserControl control = pair.Value["MainList"][0];
                                    if (control != null)
                                    {
                                        dynamic currYear = Plugin.PluginMgr.GetDevice(pair.Key.DeviceModel);

                                        if (currYear != null)
                                        {
                                            WDevice wd = currYear.GetDevice(control);
                                            // Unlike GetConnectableDevices, the connection is
                                            // taken from wd returned by the plugin, not from the
                                            // map key.
                                            IDeviceConnection conne = WDevice.GetIConnection(wd);
                                            if ((conne != null) && conne.IsPortOpened)
                                            {
                                                listConnDevices.Add(wd);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteStringToLog(ex, "GetConnectedDevices");
                                    ExceptionHandler.Handle(ex, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Reached for failures outside the per-entry block, such as the main window cast
                // or the map changing during enumeration; the method then returns null.
                Log.WriteStringToLog(ex, "GetConnectedDevices");
                return null;
            }

            return listConnDevices;
        }
    }
}
