/*
 * Adapts the MPA221 transmitter to the host's device-plugin interface. GetInterfaceObject creates
 * an MPA221_ConnListCtrl around the device, and the host then passes that control back into nearly
 * every other method. Each of those methods checks the control's runtime type name, casts it and
 * forwards the call, covering connection, state, XML persistence, menus, properties, channel
 * frequencies, selection and the managed device. A null or unknown control gives a neutral result:
 * false, null, -1 or WDevice.Device.NULL. The class keeps no state of its own, and all device
 * state lives in the control.
 */
using System.Collections.Generic;
using SeldeVo;
using System.Windows.Controls;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.Plugin;
using System.Windows;
using System.Xml.Linq;

namespace Wpf_SelvaVio.MPA221
{
    class PluginDevice : IPluginDevice
    {
        /// <summary>
        /// Reads the minimum firmware version for the given model from PluginMgr as a string and
        /// parses it with SeldeVo.Version.CreateFromString; the model argument, not the MPA221
        /// constant, selects the entry.
        /// </summary>
        public SeldeVo.Version GetMinFwVersion(WDevice.Device device)
        {
            var frmver = Plugin.PluginMgr.GetMinimumFwVersion(device);
            return SeldeVo.Version.CreateFromString(frmver, false);
        }
        #region IPluginDevice Members

        /// <summary>
        /// The category is a fixed string and does not depend on any device.
        /// </summary>
        public string GetDeviceCategory() { return "Transmitter"; }
        public List<WDevice.Device> GetDeviceModels()
        {
            // A fresh list is built on each call holding the single supported model, so a caller
            // may change it without affecting later calls.
            var list = new List<WDevice.Device>();
            list.Add(WDevice.Device.MPA221);
            return list; ;
        }
        public UserControl GetInterfaceObject(WDevice Device, SeldeVo.WDevice.Device model = WDevice.Device.NULL)
        {
            // Rejects only a non-null device of another model; a null Device passes and the
            // control is constructed with a null reference. The model parameter is not consulted.
            if (Device != null && Device.DeviceModel != WDevice.Device.MPA221)
                return null;

            // The cast to SeldeVo.MPA221.MPA221 relies on the model check above; a device
            // reporting MPA221 whose runtime type is not that class would throw
            // InvalidCastException.
            return new MPA221_ConnListCtrl((SeldeVo.MPA221.MPA221)Device);
        }

        public UserControl GetLiveMonitorControl() { return null; }

        public WDevice.Device GetDeviceModel(UserControl Ctrl)
        {
            // WDevice.Device.NULL is the answer both for a null control and for a control of
            // another type.
            if (Ctrl == null) return WDevice.Device.NULL;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)Ctrl).GetDeviceModel();
            }
            return WDevice.Device.NULL;
        }
        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl == null) return null;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetContextMenu();
            }
            return null;
        }
        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            if (IterfaceCtrl == null) return null;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetPropertyDict();
            }
            return null;
        }
        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);
                return true;
            }
            return false;
        }
        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {

                ((MPA221_ConnListCtrl)Ctrl).Disconnect(FromUser, true);
                return true;
            }
            return false;
        }
        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)Ctrl).SetState((MPA221_ConnListCtrl.DeviceConnectionState)State);
                return true;
            }
            return false;
        }
        public bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler, TxRxLiveEventHandler HideHandler)
        {
            if (Ctrl == null) return false;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
                ((MPA221_ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
                return true;
            }
            return false;
        }
        public bool WriteToXml(UserControl Ctrl, XElement Device)
        {
            // Null and type are tested in one condition; the short-circuit && keeps GetType from
            // being called on null.
            if (Ctrl != null &&
                Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)Ctrl).WriteToXml(Device);
                return true;
            }
            return false;
        }
        public bool ReadFromXml(UserControl Ctrl, XElement Device)
        {
            if (Ctrl != null &&
                Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)Ctrl).ReadFromXml(Device);
                return true;
            }
            return false;
        }
        public SeldeVo.WDevice GetDevice(UserControl Ctrl)
        {
            if (Ctrl == null) return null;
            if (Ctrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                // The device comes from the control's OwnDevice, so the plugin needs no map of
                // controls to devices.
                return ((MPA221_ConnListCtrl)Ctrl).OwnDevice;
            }
            return null;
        }

        #endregion


        #region IPluginDevice Members


        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            // -1 stands for a null or unrecognised interface control; when the control matches,
            // whatever ID it computes for Ctrl is returned unchanged.
            if (IterfaceCtrl == null) return -1;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetCtrlID(Ctrl);
            }
            return -1;
        }

        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            if (IterfaceCtrl == null) return null;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                // CtrlID is resolved through the interface control; null comes back for a null or
                // unrecognised control.
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetCtrlFromID(CtrlID);
            }
            return null;
        }


        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            // -1 marks an unrecognised control, so a channel count of 0 from the control stays
            // distinguishable from that case.
            if (IterfaceCtrl == null) return -1;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetChannelsNumber();
            }
            return -1;
        }

        public Dictionary<string, double> GetChannelFreqCap(UserControl IterfaceCtrl, int NumCh)
        {
            if (IterfaceCtrl == null) return null;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetChannelFreqCap(NumCh);
            }
            return null;
        }


        public double GetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh)
        {
            // -1 is the not-recognised value here, so callers should not treat a returned -1 as a
            // frequency.
            if (IterfaceCtrl == null) return -1;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                return ((MPA221_ConnListCtrl)IterfaceCtrl).GetChannelTunedFreq(NumCh);
            }
            return -1;
        }


        public bool SetChannelTunedFreq(UserControl IterfaceCtrl, int NumCh, double Freq)
        {
            if (IterfaceCtrl == null) return false;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                // Unlike Connect, the control's own bool result is passed through, so false can
                // mean either an unknown control or a false from the control.
                return ((MPA221_ConnListCtrl)IterfaceCtrl).SetChannelTunedFreq(NumCh, Freq);
            }
            return false;
        }
        #endregion

        public MenuItem GetToolMenu()
        {
            return null;
        }

        public bool SetSelected(UserControl IterfaceCtrl, bool Selected)
        {
            if (IterfaceCtrl == null) return false;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)IterfaceCtrl).SetSelected(Selected);
                return true;
            }
            return false;
        }

        #region IPluginDevice Members


        public bool SetEnableModifyParam(System.Windows.Controls.UserControl IterfaceCtrl, bool EnModifyParam)
        {
            if (IterfaceCtrl == null) return false;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)IterfaceCtrl).ParamChange = EnModifyParam;
                return true;

            }
            return false;
        }

        #endregion
        #region IPluginDevice Members


        public bool SetManagedDevice(System.Windows.Controls.UserControl IterfaceCtrl, ManagedDevice managedDevice)
        {
            if (IterfaceCtrl == null) return false;
            if (IterfaceCtrl.GetType().Name == "MPA221_ConnListCtrl")
            {
                ((MPA221_ConnListCtrl)(IterfaceCtrl)).ManagedDevice = managedDevice;
                return true;
            }
            return false;
        }

        #endregion
    }
}
