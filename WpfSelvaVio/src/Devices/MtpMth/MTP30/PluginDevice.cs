/*
 * Registers the MTP30 family with the plugin layer, taking its minimum firmware version from
 * PluginMgr at construction. GetInterfaceObject builds one Mtp30_ConnListCtrl type for four model
 * values, and GetPropertyDict reads settings back from a control that IsCtrlValid accepts.
 */
using Wpf_SelvaVio.Plugin;
using SeldeVo.MtpMth.MTP30;
using SeldeVo;
using static SeldeVo.WDevice;
using Wpf_SelvaVio;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.MtpMth.MTP30
{
    internal class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(Device.MTP30)
        {
        }

        public PluginDevice(Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        {
        }

        public UserControl GetInterfaceObject(WDevice Device, Device model = Device.Invalid)
        {
            // Four models pass this check: MTP30, MTP30HF, MTP30S and MTP30SHF, plus null, which
            // the control turns into an offline MTP30.
            if (Device != null && Device.DeviceModel != WDevice.Device.MTP30 && Device.DeviceModel != WDevice.Device.MTP30HF
                && Device.DeviceModel != WDevice.Device.MTP30S && Device.DeviceModel != WDevice.Device.MTP30SHF)
                return null;             
            // Each accepted device must be an instance of the MTP30 class, or this cast throws
            // InvalidCastException.
            return new Mtp30_ConnListCtrl((SeldeVo.MtpMth.MTP30.MTP30)Device, _minVersion);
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
