/*
 * Plugs the MCR54 receiver into the plugin layer: it builds a connection-list control for a unit,
 * and later reads that control's properties back as a dictionary.
 */
using System.Collections.Generic;

using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54
{
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MCR54)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null device still gets a control; only a device of another model is refused.
            if (Device != null && Device.DeviceModel != WDevice.Device.MCR54)
                return null;

            return new MCR54_ConnListCtrl(Device as SeldeVo.MCR54.MCR54, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            // A control that fails IsCtrlValid yields null instead of a dictionary.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
