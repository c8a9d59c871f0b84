/*
 * Plugin entry for the MFL model. The parameterless constructor chooses the MFL model, and the
 * base gets that model's minimum firmware version from PluginMgr. GetInterfaceObject builds the
 * connection-list control that receives this version.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Plugin entry for the MFL optical link.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(WDevice.Device.MFL) { }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "RF Distribution") { }

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.None)
        {
            // A null Device passes this check and gives an Offline control; a unit of another
            // model gives null.
            if (Device != null && Device.DeviceModel != WDevice.Device.MFL)
                return null;

            return new MFL_ConnListCtrl((SeldeVo.MFL.MFL)Device, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // null for a control that IsCtrlValid rejects.
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetPropertyDict() : null;
        }
    }
}
