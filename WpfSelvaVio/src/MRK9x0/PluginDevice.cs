/*
 * Sets up the MRK9x0 receiver plug-in with the minimum firmware version that PluginMgr gives for
 * its model. It hands out the connection panel that PluginEntry builds under "IConnection".
 * GetPropertyDict reads properties back from that panel once IsCtrlValid accepts it.
 */
using System.Collections.Generic;
using System.Windows.Controls;

using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Plug-in of the MRK950/MRK960 receiver modules: the grid row is the one PluginEntry builds
    /// for "IConnection".
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        private readonly PluginEntry _entry = new PluginEntry();

        public PluginDevice()
            : this(WDevice.Device.MRK9x0)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
        { }

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null device passes this check and still gets a panel, while a non-null device of
            // another type gets null.
            if (Device != null && !(Device is SeldeVo.MRK9x0.MRK9x0))
                return null;

            return (UserControl)_entry.GetInterfaceObject("IConnection", Device);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
