using System.Collections.Generic;
using System.Windows.Controls;

using SeldeVo;
using Wpf_SelvaVio.Plugin;

using Device = SeldeVo.MTH610.MTH610;

namespace Wpf_SelvaVio.Devices.MTH610
{

	/// <summary>
	/// This class is used to recognize the plugin. Its method wrap the others class methods.
	/// </summary>
	class PluginDevice : PluginDeviceBase, IPluginDevice
	{
		#region CONSTRUCTORS
		public PluginDevice():
			this(WDevice.Device.MTH610)
		{
		}

		public PluginDevice(WDevice.Device device) :

			base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
		{
		}
		#endregion

		#region IPluginDevice Members
		/// <summary>
		/// Returns null for other models. A null Device still gets a control, which then runs
		/// offline on an empty MTH610.
		/// </summary>
		public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.NONE)
		{
			if ((Device != null) && (Device.DeviceModel != WDevice.Device.MTH610))
				return null;

			return (new MTH610_ConnListCtrl(Device as Device, _minVersion));
		}
		public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
		{
			// check the user control is the one created by this plugin
			if (IsCtrlValid(IterfaceCtrl))
				return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();

			return null;
		}
		#endregion
	}
}
