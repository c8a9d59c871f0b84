/*
 * Registers MPR60Iem support with the plugin system: PluginDevice creates the list row for a unit
 * and reads that row's properties, and PluginScanDevice limits scanning to the MPR60Iem model.
 */
namespace Wpf_SelvaVio.Devices.MPR60Iem {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Norberio.Common;
    using SeldeVo;
    using SeldeVo.MPR60Iem;
    using Wpf_SelvaVio.Devices.MPR60Iem;
    using Wpf_SelvaVio.Plugin;

    class PluginDevice : PluginDeviceBase, IPluginDevice {
        public PluginDevice()
            : this(WDevice.Device.MPR60Iem)
        { }
        /// <summary>
        /// The minimum firmware version is looked up for the model and kept by the base class,
        /// which passes it on to each row.
        /// </summary>
        public PluginDevice(WDevice.Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver") {
        }
        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.Unknown) {
            // A device of another model gets no control. A null device passes this check, and its
            // row is built as a placeholder unit marked offline.
            if ((Device != null) && (Device.DeviceModel != WDevice.Device.MPR60Iem))
                return null;
            return new MPR60Iem_ConnListCtrl((MPR60Iem)Device, _minVersion);

        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl) {
            // Only controls accepted by IsCtrlValid are asked for their properties; any other
            // control yields null.
            if (IsCtrlValid(IterfaceCtrl)) {
                return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            } else {
                return null;
            }
        }

    }

    public class PluginScanDevice : PluginScanBase
    {
        public PluginScanDevice()
            : base(new List<WDevice.Device>() { WDevice.Device.MPR60Iem })
        {
        }

    }
}
