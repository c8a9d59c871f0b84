/*
 * Exposes the MFLC device to the host plugin framework. It names the category, reports MFLC as the
 * only model and builds an MFLC_ConnListCtrl as the interface control. It then forwards
 * connection, state, XML persistence, channel-frequency, selection and edit-permission calls to
 * that control. Every method that takes a control first checks for non-null and an exact runtime
 * type name of "MFLC_ConnListCtrl", then casts. A failed check yields false, null, -1 or Unknown
 * rather than an exception. The minimum firmware version comes from PluginMgr as a string and is
 * parsed into SeldeVo.Version.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;
using SeldeVo.MFLC;

namespace Wpf_SelvaVio.MFLC
{
    using Wpf_SelvaVio.Data;
    using Wpf_SelvaVio.Plugin;

    internal class PluginDevice : IPluginDevice
    {
        public SeldeVo.Version GetMinFwVersion(WDevice.Device device)
        {
            return SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion( device), false);
        }

        public string GetDeviceCategory()
        {
            return "RF Distribution";
        }

        public List<WDevice.Device> GetDeviceModels()
        {
            return new List<WDevice.Device>
            {
                WDevice.Device.MFLC
            };
        }

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.Unknown)
        {
            // Only a null device or one whose model is MFLC gets past this guard. A null Device
            // reaches the constructor as null, since casting null succeeds. Any other model yields
            // no control.
            if (Device != null && Device.DeviceModel != WDevice.Device.MFLC)
                return null;
            return new MFLC_ConnListCtrl((SeldeVo.MFLC.MFLC)Device);
        }

        public UserControl GetLiveMonitorControl()
        {
            return null;
        }

        public WDevice.Device GetDeviceModel(UserControl Ctrl)
        {
            // The check compares the exact type name, not assignability, so a subclass with a
            // different name is reported as Unknown.
            if (Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)Ctrl).GetDeviceModel();
            return WDevice.Device.Unknown;
        }

        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetContextMenu();
            return null;
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            return null;
        }

        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if(Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);
                return true;
            }
            return false;
        }

        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if(Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)Ctrl).Disconnect(FromUser, true);
                return true;
            }
            return false;
        }

        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)Ctrl).SetState((MFLC_ConnListCtrl.DeviceConnectionState)State);
                return true;
            }
            return false;
        }

        public bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler, TxRxLiveEventHandler HideHandler)
        {
            if(Ctrl != null && Ctrl.GetType().Name== "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
                ((MFLC_ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
                return true;
            }
            return false;
        }

        public bool WriteToXml(UserControl Ctrl, XElement Device)
        {
            // Both the control and the XML element must be non-null. Device here is the XElement
            // to fill, not a WDevice.
            if((Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl") && Device != null)
            {
                ((MFLC_ConnListCtrl)Ctrl).WriteToXml(Device);
                return true;
            }
            return false;
        }

        public bool ReadFromXml(UserControl Ctrl, XElement Device)
        {
            // Reading has the same guard as writing, so a missing element returns false without
            // touching the control.
            if ((Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl") && Device != null)
            {
                ((MFLC_ConnListCtrl)Ctrl).ReadFromXml(Device);
                return true;
            }
            return false;
        }

        public WDevice GetDevice(UserControl Ctrl)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)Ctrl).OwnDevice;
            return null;
        }

        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetCtrlID(Ctrl);
            // -1 stands for a control that failed the check. Callers should test for it before
            // using the value as an ID.
            return -1;
        }

        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetCtrlFromID(CtrlID);
            return null;
        }

        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            // As with GetCtrlID, -1 marks a failed check and must not be used as a channel count.
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetChannelsNumber();
            return -1;
        }

        public Dictionary<string, double> GetChannelFreqCap(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetChannelFreqCap(NumCh);
            return null;
        }

        public double GetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh)
        {
            // A failed check returns -1 as the frequency, so callers should compare against it
            // before treating the value as a tuned frequency.
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
                return ((MFLC_ConnListCtrl)IterfaceCtrl).GetChannelTunedFreq(NumCh);
            return -1;
        }

        public bool SetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh, double Freq)
        {
            // The short-circuit returns the control's own success flag only when the guard passes,
            // and false otherwise.
            return IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl" && ((MFLC_ConnListCtrl)IterfaceCtrl).SetChannelTunedFreq(NumCh, Freq);
        }

        public MenuItem GetToolMenu()
        {
            return null;
        }

        public bool SetSelected(UserControl IterfaceCtrl, bool Selected)
        {
            if(IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)IterfaceCtrl).SetSelected(Selected);
                return true;
            }
            return false;
        }

        public bool SetEnableModifyParam(UserControl IterfaceCtrl, bool EnModifyParam)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)IterfaceCtrl).ParamChange = EnModifyParam;
                return true;
            }
            return false;
        }

        public bool SetManagedDevice(UserControl IterfaceCtrl, ManagedDevice managedDevice)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MFLC_ConnListCtrl")
            {
                ((MFLC_ConnListCtrl)IterfaceCtrl).ManagedDevice = managedDevice;
                return true;
            }

            return false;
        }
    }
}
