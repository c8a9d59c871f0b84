/*
 * Plugs the MRK16 receiver into the plugin framework. It is built with the minimum firmware
 * version that PluginMgr reports for the model and with the label "Receiver". It hands out a
 * connection-list control for an MRK16 device and reads that control's properties back as a
 * dictionary.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MRK16;
using static SeldeVo.WDevice;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16
{
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(SeldeVo.WDevice.Device.MRK16)
        {
        }

        public PluginDevice(SeldeVo.WDevice.Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
        {
        }

        public UserControl GetInterfaceObject(SeldeVo.WDevice Device, SeldeVo.WDevice.Device model = (SeldeVo.WDevice.Device)0)
        {
            // A device of any other model gets no control. A null device passes this check and
            // reaches the constructor as null.
            if (Device != null && Device.DeviceModel != SeldeVo.WDevice.Device.MRK16)
                return null;

            return new MRK16_ConnListCtrl((SeldeVo.MRK16.MRK16)Device, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IsCtrlValid(IterfaceCtrl))
            {
                return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            }
            return null;
        }
    }
}
