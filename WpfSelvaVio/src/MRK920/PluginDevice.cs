/*
 * Adapts the device plugin interface to the MRK920 receiver, whose management view is an
 * MRK920_ConnListCtrl. GetInterfaceObject creates that control for a device, and the host passes
 * it back into most other methods. Each of those checks that the control's runtime type name is
 * exactly MRK920_ConnListCtrl and forwards the call: connection, state, XML persistence, channel
 * frequencies, selection and editing flags. A null or wrong control yields a sentinel: null for
 * objects, false for commands, -1 for counts, IDs and frequencies, and Device.None for the model.
 * No live monitor control or tool menu is provided.
 */
using System;
using System.Collections.Generic;
using Wpf_SelvaVio.MRK9x0;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.ServiceModel;
using Wpf_SelvaVio;
using Microsoft.Win32;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Data;
using SeldeVo.MRK920;
using System.Xml.Linq;
using static SeldeVo.WDevice;
using SeldeVo;

namespace Wpf_SelvaVio.MRK920
{
    internal class PluginDevice : IPluginDevice
    {

        public SeldeVo.Version GetMinFwVersion(SeldeVo.WDevice.Device device)
        {
            // The minimum firmware version arrives from PluginMgr as a string and is parsed into a
            // Version with CreateFromString.
            return SeldeVo.Version.CreateFromString(Plugin.PluginMgr.GetMinimumFwVersion(device), false);
        }

        public string GetDeviceCategory()
        {
            return "Receiver";
        }
        
        public List<SeldeVo.WDevice.Device> GetDeviceModels()
        {
            // Only MRK920 is listed here, even though the configuration plugin also accepts
            // MRK920LifeDouble.
            return new List<SeldeVo.WDevice.Device>() { SeldeVo.WDevice.Device.MRK920 };
        }

        public UserControl GetInterfaceObject(WDevice Device, SeldeVo.WDevice.Device model = SeldeVo.WDevice.Device.None)
        {
            // A null Device passes this check, and casting null gives null, so the control is then
            // built without a device. A non-null device of another model returns null.
            if (Device != null && Device.DeviceModel != SeldeVo.WDevice.Device.MRK920)
                return null;
            return new MRK920_ConnListCtrl((SeldeVo.MRK920.MRK920)Device);
        }

        public UserControl GetLiveMonitorControl()
        {
            return null;
        }

        public SeldeVo.WDevice.Device GetDeviceModel(UserControl Ctrl)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl" )
                return SeldeVo.WDevice.Device.None;
            return ((MRK920_ConnListCtrl)Ctrl).GetDeviceModel();

        }

        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return null;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetContextMenu();
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return null;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetPropertyDict();
        }

        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);
            return true;
        }

        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)Ctrl).Disconnect(FromUser, true);
            return true;
        }

        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)Ctrl).SetState((MRK920_ConnListCtrl.DeviceConnectionState)State);
            return true;
        }

        public bool InitializeLiveEventHandler(UserControl Ctrl,TxRxLiveEventHandler ShowHandler,TxRxLiveEventHandler HideHandler)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
            ((MRK920_ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
            return true;
        }

        public bool WriteToXml(UserControl Ctrl, XElement Device)
        {
            // Writing and reading both refuse a null XElement before touching the control.
            if ((Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl") || Device == null)
                return false;
            ((MRK920_ConnListCtrl)Ctrl).WriteToXml(Device);
            return true;
        }

        public bool ReadFromXml(UserControl Ctrl, XElement Device)
        {

            if ((Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl") || Device == null)
                return false;
            ((MRK920_ConnListCtrl)Ctrl).ReadFromXml(Device);
            return true;
        }

        public WDevice GetDevice(UserControl Ctrl)
        {
            if (Ctrl == null || Ctrl.GetType().Name != "MRK920_ConnListCtrl")
                return null;
            return ((MRK920_ConnListCtrl)Ctrl).OwnDevice;
        }

        /// <summary>
        /// The interface control maps its child controls to integer IDs, and GetCtrlFromID maps
        /// them back. Here, -1 marks a rejected interface control.
        /// </summary>
        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return -1;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetCtrlID(Ctrl);
        }

        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return null;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetCtrlFromID(CtrlID);
        }

        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return -1;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetChannelsNumber();
        }

        public Dictionary<string, double> GetChannelFreqCap(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return null;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetChannelFreqCap(NumCh);
        }

        /// <summary>
        /// -1 marks a rejected control. Any other value comes from the control's own lookup of
        /// channel NumCh.
        /// </summary>
        public double GetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return -1;
            return ((MRK920_ConnListCtrl)IterfaceCtrl).GetChannelTunedFreq(NumCh); ;
        }

        public bool SetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh, double Freq)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            // Unlike the other setters, this returns the control's own result, so false can come
            // from the type check or from the control itself.
            return ((MRK920_ConnListCtrl)IterfaceCtrl).SetChannelTunedFreq(NumCh, Freq); ;
        }


        public MenuItem GetToolMenu()
        {
            // No tool menu is offered for this device.
            return null;
        }
        private void MenuSettFreqFromList_Click(object sender, RoutedEventArgs e)
        {
        }

        public bool SetSelected(UserControl IterfaceCtrl, bool Selected)
        {            
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)IterfaceCtrl).SetSelected(Selected);
            return true;
        }


        public bool SetEnableModifyParam(UserControl IterfaceCtrl, bool EnModifyParam)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)IterfaceCtrl).ParamChange = EnModifyParam;
            return true;
        }

        public bool SetManagedDevice(UserControl IterfaceCtrl, ManagedDevice managedDevice)
        {
            if (IterfaceCtrl == null || IterfaceCtrl.GetType().Name != "MRK920_ConnListCtrl")
                return false;
            ((MRK920_ConnListCtrl)IterfaceCtrl).ManagedDevice = managedDevice;
            return true;
        }
    }
}
