/*
 * Gives the plugin manager an MRK980 connection-list control, created with the minimum firmware
 * version PluginMgr reports for the model. Other models get null. The property dictionary comes
 * only from controls that pass IsCtrlValid.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK980
{
    /// <summary>
    /// Plugin entry for the MRK980 receiver.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(WDevice.Device.MRK980) { }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver") { }

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.None)
        {
            // A null Device passes this check, and the control then builds its own offline
            // placeholder device.
            if (Device != null && Device.DeviceModel != WDevice.Device.MRK980)
                return null;

            return new MRK980_ConnListCtrl((SeldeVo.MRK980.MRK980)Device, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetPropertyDict() : null;
        }
    }
}
