/*
 * Adapts a MAT288 connection-list control to the host's plugin interface. GetInterfaceObject
 * builds the control, and the host then passes that control back into the other methods. Each of
 * those methods checks that the control is non-null and that its runtime type's simple name is
 * "MAT288_ConnListCtrl", then casts it and forwards the call. Otherwise it returns a neutral
 * value: null, false, -1 or 0. The class has no fields, so all state lives in the control it is
 * given.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using SeldeVo;
using static SeldeVo.WDevice;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT288
{
    internal class PluginDevice : IPluginDevice
    {
        /// <summary>
        /// The minimum firmware version string comes from PluginMgr for the given device and is
        /// parsed into a Version object.
        /// </summary>
        public Version GetMinFwVersion(Device device)
        {
            return Version.CreateFromString(PluginMgr.GetMinimumFwVersion(device));
        }

        public string GetDeviceCategory()
        {
            return "RF Distribution";
        }

        /// <summary>
        /// Builds a new list on every call, holding only MAT288, so a caller may change the list
        /// without affecting later calls.
        /// </summary>
        public List<Device> GetDeviceModels()
        {
            List<Device> deviceList = new List<Device>();
            deviceList.Add(Device.MAT288);
            return deviceList;
        }
        /// <summary>
        /// A null device skips the model check and is passed through the cast as null, so the
        /// control is then built without a device. A device whose model is not MAT288 returns null.
        /// A MAT288 device must be a SeldeVo.MAT2xx.MAT288 object, or the cast throws. The model
        /// parameter is not read.
        /// </summary>
        public UserControl GetInterfaceObject(WDevice Device, Device model = 0)
        {
            if (Device != null)
            {
                if (Device.DeviceModel != WDevice.Device.MAT288)
                    return null;
            }
            return new MAT288_ConnListCtrl((SeldeVo.MAT2xx.MAT288) Device);
        }

        /// <summary>
        /// This device type has no live monitor control, so the host always gets null here.
        /// </summary>
        public UserControl GetLiveMonitorControl()
        {
            return null;
        }

        /// <summary>
        /// The type test compares only the simple type name, ignoring the namespace, so a subclass
        /// with another name fails the test. A failed test returns 0, the default value of the
        /// Device enum.
        /// </summary>
        public Device GetDeviceModel(UserControl Ctrl)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)Ctrl).GetDeviceModel();
            else
                return 0;
        }
        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)IterfaceCtrl).GetContextMenu();
            else
                return null;
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            else
                return null;
        }

        /// <summary>
        /// True means only that the control matched and the call was forwarded, not that the
        /// connection succeeded.
        /// </summary>
        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);
                return true;
            }
            else
                return false;
        }
        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)Ctrl).Disconnect(FromUser);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// The int is cast straight to the control's DeviceConnectionState enum, so callers must
        /// pass that enum's numeric values.
        /// </summary>
        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)Ctrl).SetState((MAT288_ConnListCtrl.DeviceConnectionState)State);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The handlers are added with +=, and nothing here removes them. Calling this twice on the
        /// same control subscribes each handler twice, so every event then runs it twice.
        /// </summary>
        public bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler,
             TxRxLiveEventHandler HideHandler)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
                ((MAT288_ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Besides the control check, the target XElement must be non-null. The control writes its
        /// own settings into that element.
        /// </summary>
        public bool WriteToXml(UserControl Ctrl, System.Xml.Linq.XElement Device)
        {
            if ((Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl") && Device != null)
            {
                ((MAT288_ConnListCtrl)Ctrl).WriteToXml(Device);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// This is the counterpart of WriteToXml: the control loads its settings from the given
        /// element, which must be non-null.
        /// </summary>
        public bool ReadFromXml(UserControl Ctrl, System.Xml.Linq.XElement Device)
        {
            if ((Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl") && Device != null)
            {
                ((MAT288_ConnListCtrl)Ctrl).ReadFromXml(Device);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the control's OwnDevice, the device it was built with in GetInterfaceObject,
        /// which may be null.
        /// </summary>
        public WDevice GetDevice(UserControl Ctrl)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)Ctrl).OwnDevice;
            else
                return null;
        }
        /// <summary>
        /// Maps a child control to an ID within the interface control, and returns -1 when the
        /// interface control does not match. GetCtrlFromID does the reverse lookup.
        /// </summary>
        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).GetCtrlID(Ctrl);
            else
                return -1;
        }
        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).GetCtrlFromID(CtrlID);
            else
                return null;
        }

        /// <summary>
        /// -1 marks a control that does not match, not a channel count.
        /// </summary>
        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).GetChannelsNumber();
            else
                return -1;
        }
        /// <summary>
        /// The frequency-capability dictionary for channel NumCh comes from the control, and this
        /// method returns null when the control does not match.
        /// </summary>
        public Dictionary<string, double> GetChannelFreqCap(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).GetChannelFreqCap(NumCh);
            else
                return null;
        }
        /// <summary>
        /// -1 here means the control did not match; otherwise the value is the control's tuned
        /// frequency for NumCh.
        /// </summary>
        public double GetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).GetChannelTunedFreq(NumCh);
            else
                return -1;
        }

        /// <summary>
        /// Unlike Connect or SetSelected, this passes on the control's own success result, so false
        /// can also come from the control.
        /// </summary>
        public bool SetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh, double Freq)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
                return ((MAT288_ConnListCtrl)(IterfaceCtrl)).SetChannelTunedFreq(NumCh, Freq);
            else
                return false;
        }

        public MenuItem GetToolMenu()
        {
            return null;
        }

        public bool SetSelected(UserControl IterfaceCtrl, bool Selected)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)IterfaceCtrl).SetSelected(Selected);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// The flag is stored in the control's ParamChange property.
        /// </summary>
        public bool SetEnableModifyParam(UserControl IterfaceCtrl, bool EnModifyParam)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)IterfaceCtrl).ParamChange = EnModifyParam;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// The control keeps the given ManagedDevice reference; it is not copied here.
        /// </summary>
        public bool SetManagedDevice(UserControl IterfaceCtrl, Data.ManagedDevice managedDevice)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT288_ConnListCtrl")
            {
                ((MAT288_ConnListCtrl)IterfaceCtrl).ManagedDevice = managedDevice;
                return true;
            }
            else
                return false;
        }
    }
}
