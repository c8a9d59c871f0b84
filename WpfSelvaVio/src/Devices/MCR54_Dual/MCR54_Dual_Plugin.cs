/*
 * Registers the MCR54_Dual model with the plugin manager. PluginDevice creates the model's
 * connection-list control, passing it the minimum firmware version that PluginMgr gives for the
 * model. It also reads that control's property dictionary. PluginScanDevice declares the same
 * model to the scan base.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo;
using Wpf_SelvaVio.Devices.MCR54_Dual;

namespace Wpf_SelvaVio.Devices.MCR54_Dual
{
  class PluginDevice : PluginDeviceBase, IPluginDevice
  {
    #region --- Public methods ---

    public PluginDevice() : this(WDevice.Device.MCR54_Dual) { }

    public PluginDevice(WDevice.Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
    {
    }

    #endregion
    #region IPluginDevice Members

    public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.Unknown)
    {
      // A null Device passes this check and still gets a control; a device of any other model gets
      // null.
      if (Device != null && Device.DeviceModel != WDevice.Device.MCR54_Dual)
        return null;
      return new MCR54_Dual_ConnListCtrl((SeldeVo.MCR54_Dual.MCR54_Dual)Device, _minVersion);
    }

    public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
    {
      // A control that fails IsCtrlValid gets null instead of a dictionary.
      if (IsCtrlValid(IterfaceCtrl))
      {
        return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();
      }
      return null;
    }
    #endregion
  }

  public class PluginScanDevice : PluginScanBase
  {
    public PluginScanDevice() : base(new List<WDevice.Device>() { WDevice.Device.MCR54_Dual }) { }
  }
}
