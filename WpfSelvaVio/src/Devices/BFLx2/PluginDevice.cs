/*
 * Plug-in entry point for the BFLx2 device family. It builds the connection-list control for a
 * unit and reads that control's properties back. The constructors fix the model, which defaults to
 * BFLx2, and pass that model's minimum firmware version to the base class. GetInterfaceObject
 * turns away units of any other model and uses the stored model when the caller gives none.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo.BFLx2;
using Wpf_SelvaVio.Plugin;
using Device = SeldeVo.WDevice.Device;

namespace Wpf_SelvaVio.Devices.BFLx2
{
    internal class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice() : this(Device.BFLx2) { }

        private readonly Device _model;

        public PluginDevice(Device device) : base(device, PluginMgr.GetMinimumFwVersion(device), "RF Distribution") { _model = device; }

        /// <summary>
        /// Without a model (the grid passes only the unit), a row built without a unit is of this
        /// plug-in's own model (BFLx2, BFLx2LD or BFLx2FD).
        /// </summary>
        public UserControl GetInterfaceObject(SeldeVo.WDevice Device, Device model = SeldeVo.WDevice.Device.None)
        {
            if (model == SeldeVo.WDevice.Device.None)
                model = _model;
            // A null unit passes this check, so a control is still built for it, using the
            // plug-in's own model.
            if (Device != null)
                if (Device.DeviceModel != SeldeVo.WDevice.Device.BFLx2 && Device.DeviceModel != SeldeVo.WDevice.Device.BFLx2LD && Device.DeviceModel != SeldeVo.WDevice.Device.BFLx2FD)
                    return null;

            // _minVersion comes from the base class and is the firmware minimum looked up for this
            // plug-in's model in the constructor.
            return new BFLx2_ConnListCtrl((SeldeVo.BFLx2.BFLx2)Device, _minVersion, model);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // Returns null when the control is not one this plug-in accepts.
            if (IsCtrlValid(IterfaceCtrl))
                return ((ConnListCtrl)IterfaceCtrl).GetPropertyDict();

            return null;
        }
    }
}
