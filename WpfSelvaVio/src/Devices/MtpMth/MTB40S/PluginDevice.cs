/*
 * Registers the MTB40S model with the plugin layer, taking its minimum firmware version from
 * PluginMgr at construction. GetInterfaceObject builds an Mtb40S_ConnListCtrl for that version,
 * and GetPropertyDict reads settings back from a control that IsCtrlValid accepts.
 */
using Wpf_SelvaVio.Plugin;
using SeldeVo.MtpMth.MTB40S;
using SeldeVo;
using static SeldeVo.WDevice;
using Wpf_SelvaVio;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MtpMth.MTB40S
{
    internal class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(Device.MTB40S)
        {
        }

        public PluginDevice(Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        {
        }

        public UserControl GetInterfaceObject(WDevice Device, Device model = Device.Invalid)
        {
            // A null device passes this check; casting null gives null, and the control then
            // creates its own offline device. Any other model gets null.
            if (Device != null && Device.DeviceModel != WDevice.Device.MTB40S)
                return null;
            return new Mtb40S_ConnListCtrl((SeldeVo.MtpMth.MTB40S.MTB40S)Device, _minVersion);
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
