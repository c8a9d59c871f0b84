/*
 * Presents the MAT244 model to the plugin host as an RF Distribution device whose interface is a
 * MAT244_ConnListCtrl. GetInterfaceObject creates that control, and most other methods take it
 * back as a UserControl, check that its runtime type is named MAT244_ConnListCtrl, cast it and
 * forward to the control's own member. When the check fails, each forwarding method returns a
 * fixed fallback instead: false, null, -1 or WDevice.Device.Unknown. The class holds no fields, so
 * all state between calls lives in the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;
using SeldeVo.MAT2xx;
using Wpf_SelvaVio.Data;

namespace Wpf_SelvaVio.MAT244
{
    class PluginDevice : IPluginDevice
    {
        /// <summary>
        /// Asks the plugin manager for the minimum firmware version string of the given model, then
        /// parses it into a SeldeVo.Version.
        /// </summary>
        public SeldeVo.Version GetMinFwVersion(WDevice.Device device)
        {
            return SeldeVo.Version.CreateFromString(Wpf_SelvaVio.Plugin.PluginMgr.GetMinimumFwVersion(device), false);
        }

        /// <summary>
        /// 获取设备类型名称。
        /// </summary>
        /// <returns></returns>
        public string GetDeviceCategory()
        {
            return "RF Distribution";
        }

        /// <summary>
        /// 获取设备型号列表。
        /// </summary>
        /// <returns></returns>
        public List<WDevice.Device> GetDeviceModels()
        {
            // Only MAT244 is listed, so this plugin handles that single model.
            return new List<WDevice.Device> { WDevice.Device.MAT244 };
        }

        /// <summary>
        /// 获取设备界面控件对象。
        /// </summary>
        /// <param name="Device"></param>
        /// <returns></returns>
        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.Unknown)
        {
            // A device of any other model gets no control. A null Device passes this test, and
            // because casting null leaves it null, the constructor receives null.
            if (Device != null && Device.DeviceModel != WDevice.Device.MAT244) return null;

            return new MAT244_ConnListCtrl((SeldeVo.MAT2xx.MAT244)Device);
        }

        /// <summary>
        /// 获取设备Live界面控件列表。
        /// </summary>
        /// <returns></returns>
        public UserControl GetLiveMonitorControl()
        {
            return null;
        }

        /// <summary>
        /// 获取界面控件对应的设备类型。
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <returns></returns>
        public WDevice.Device GetDeviceModel(UserControl Ctrl)
        {
            // The simple-name comparison means a subclass of MAT244_ConnListCtrl is not recognised
            // and gets Unknown.
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)Ctrl).GetDeviceModel();
            }

            return WDevice.Device.Unknown;
        }

        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetContextMenu();
            }
            return null;
        }

        /// <summary>
        /// 获取设备属性列表。
        /// </summary>
        /// <param name="IterfaceCtrl"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            }

            return null;
        }

        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes on the caller's FromUser flag, with the control's second argument fixed at true.
        /// </summary>
        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)Ctrl).Disconnect(FromUser, true);

                return true;
            }
            return false;
        }

        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            // The int is cast to DeviceConnectionState without a range check, because C# enum
            // casts accept any integer; a value such as 7 reaches SetState even when no enum
            // member has it.
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)Ctrl).SetState((MAT244_ConnListCtrl.DeviceConnectionState)State);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both handlers are added with +=. Calling this again subscribes them a second time, so
        /// each show or hide event then runs them once per registration.
        /// </summary>
        public bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler, TxRxLiveEventHandler HideHandler)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
                ((MAT244_ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
                return true;
            }
            return false;
        }

        public bool WriteToXml(UserControl Ctrl, XElement Device)
        {
            // Besides the control check, a null XElement also returns false without touching the
            // control; ReadFromXml below uses the same guard.
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl" && Device != null)
            {
                ((MAT244_ConnListCtrl)Ctrl).WriteToXml(Device);
                return true;
            }
            return false;
        }

        public bool ReadFromXml(UserControl Ctrl, XElement Device)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl" && Device != null)
            {
                ((MAT244_ConnListCtrl)Ctrl).ReadFromXml(Device);
                return true;
            }
            return false;
        }

        public WDevice GetDevice(UserControl Ctrl)
        {
            if (Ctrl != null && Ctrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                // The device comes from the control's OwnDevice property rather than from anything
                // stored in this class.
                return ((MAT244_ConnListCtrl)Ctrl).OwnDevice;
            }
            return null;
        }

        /// <summary>
        /// 根据界面控件对象返回对应的通道的ID.
        /// </summary>
        /// <param name="IterfaceCtrl"></param>
        /// <param name="Ctrl"></param>
        /// <returns></returns>
        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            // Maps a child control of the interface to its channel ID; -1 is returned only when
            // the interface control itself is not recognised.
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetCtrlID(Ctrl);
            }

            return -1;
        }

        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetCtrlFromID(CtrlID);
            }

            return null;
        }

        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetChannelsNumber();
            }

            // -1 marks an unrecognised interface.
            return -1;
        }

        public Dictionary<string, double> GetChannelFreqCap(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetChannelFreqCap(NumCh);
            }

            return null;
        }

        public double GetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                return ((MAT244_ConnListCtrl)IterfaceCtrl).GetChannelTunedFreq(NumCh);
            }

            // The float literal -1f widens to the double -1.0, which is the fallback for an
            // unrecognised interface.
            return -1f;
        }

        public bool SetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh, double Freq)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                // Returns the control's own result, so false can mean either an unrecognised
                // interface or a false returned by the control.
                return ((MAT244_ConnListCtrl)IterfaceCtrl).SetChannelTunedFreq(NumCh, Freq);
            }

            return false;
        }

        public MenuItem GetToolMenu()
        {
            return null;
        }

        /// <summary>
        /// 设置界面是否选择。
        /// </summary>
        /// <param name="IterfaceCtrl"></param>
        /// <param name="Selected"></param>
        /// <returns></returns>
        public bool SetSelected(UserControl IterfaceCtrl, bool Selected)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)IterfaceCtrl).SetSelected(Selected);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 设置参数修改使能标志。
        /// </summary>
        /// <param name="IterfaceCtrl"></param>
        /// <param name="EnModifyParam"></param>
        /// <returns></returns>
        public bool SetEnableModifyParam(UserControl IterfaceCtrl, bool EnModifyParam)
        {
            // Turns parameter editing on or off by setting the control's ParamChange property.
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)IterfaceCtrl).ParamChange = EnModifyParam;
                return true;
            }
            return false;
        }

        public bool SetManagedDevice(UserControl IterfaceCtrl, ManagedDevice managedDevice)
        {
            if (IterfaceCtrl != null && IterfaceCtrl.GetType().Name == "MAT244_ConnListCtrl")
            {
                ((MAT244_ConnListCtrl)IterfaceCtrl).ManagedDevice = managedDevice;
                return true;
            }
            return false;
        }
    }
}
