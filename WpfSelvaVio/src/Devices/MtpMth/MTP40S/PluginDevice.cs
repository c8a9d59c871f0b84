/*
 * Registers the MTP40S model with the plugin layer, taking its minimum firmware version from
 * PluginMgr at construction. GetInterfaceObject builds an Mtp40S_ConnListCtrl for that version,
 * and GetPropertyDict reads settings back from a control that IsCtrlValid accepts.
 */
using Wpf_SelvaVio.Plugin;
using SeldeVo.MtpMth.MTP40S;
using SeldeVo;
using static SeldeVo.WDevice;
using Wpf_SelvaVio;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MtpMth.MTP40S
{
    internal class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(Device.MTP40S)
        {
        }

        public PluginDevice(Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        {
        }

        public UserControl GetInterfaceObject(WDevice Device, Device model = Device.Invalid)
        {
            // A null device passes this check; casting null gives null, and the control then
            // creates its own offline device. Any other model gets null.
            if (Device != null && Device.DeviceModel != WDevice.Device.MTP40S)
                return null;
            return new Mtp40S_ConnListCtrl((SeldeVo.MtpMth.MTP40S.MTP40S)Device, _minVersion);
        }

        public System.Collections.Generic.Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // The cast to ConnListCtrl runs only after IsCtrlValid accepts the control; otherwise
            // null is returned.
            if (IsCtrlValid(IterfaceCtrl))
                return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            else
                return null;
        }
    }
}
