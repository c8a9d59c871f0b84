/*
 * Plugin entry point for the MPR30Eng model. It creates the connection list control for a matching
 * device and exposes that control's property dictionary. The constructor resolves the minimum
 * firmware version for the model through PluginMgr.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Norberio.Common;
using SeldeVo;
using SeldeVo.MPR30Eng;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;



namespace Wpf_SelvaVio.MPR30_ENG
{
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {

        #region Constructors

        public PluginDevice() : this(WDevice.Device.MPR30Eng) { }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver") { }

        #endregion

        #region MyRegion

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.NA)
        {
            // A non-null device of another model gets no control. A null device still produces
            // one, which the control treats as offline.
            if (Device != null && Device.DeviceModel != WDevice.Device.MPR30Eng)
                return null;

            return new MPR30Eng_ConnListCtrl((SeldeVo.MPR30Eng.MPR30Eng)Device, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // Returns null when the control fails the base validity check. Otherwise it returns
            // the control's own property dictionary.
            if (IsCtrlValid(IterfaceCtrl))
            {
                ConnListCtrl ctrl = IterfaceCtrl as ConnListCtrl;


                return ctrl.GetPropertyDict();
            }
            return null;
        }

        #endregion
    }
}
