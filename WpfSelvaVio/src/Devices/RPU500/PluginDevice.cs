using System;
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.RPU500
{
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        #region Constructor

        /// <summary>
        /// The parameterless constructor always uses the RPU500 model.
        /// </summary>
        public PluginDevice() : this(WDevice.Device.RPU500)
        {

        }

        #endregion

        /// <summary>
        /// The minimum firmware version for the model is looked up here. It is passed into each
        /// list control as _minVersion.
        /// </summary>
        public PluginDevice(WDevice.Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        {
        }

        #region IPluginDevice methods

        /// <summary>
        /// Return the UI to display the device and its channels in a list view
        /// </summary>
        /// <param name="Device"></param>
        /// <returns></returns>
        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.Unknown)
        {
            // Only a null Device or an RPU500 gets a control. Any other model returns null.
            if (Device != null && (Device.DeviceModel != WDevice.Device.RPU500))
            {
                return null;
            }

            return new RPU500_ConnListCtrl((SeldeVo.RPU500.Rpu500)Device, _minVersion);
        }

        /// <summary>
        /// Return a dict containing columns names and their values from our Interface
        /// </summary>
        /// <returns>Dict</returns>
        public Dictionary<string, Object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // Returns null when IsCtrlValid rejects the control.
            if (IsCtrlValid(IterfaceCtrl))
            {
                return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            }

            return null;
        }

        #endregion

    }
}
