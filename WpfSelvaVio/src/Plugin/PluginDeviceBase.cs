using System.Windows.Controls;
using System.Xml.Linq;
using SeldeVo;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Base of the plug-ins of the models whose grid row is a ConnListCtrl. A model's PluginDevice
    /// adds GetInterfaceObject (it builds its row) and GetPropertyDict; the other IPluginDevice
    /// members are here. A control that is no ConnListCtrl of this plug-in's model gives false,
    /// null, -1 or Unknown.
    /// </summary>
    public abstract class PluginDeviceBase
    {
        protected readonly SeldeVo.Version _minVersion;
        private readonly string _category;

        /// <summary>
        /// minVersion is the lowest firmware version the screens support, as PluginMgr gives it;
        /// category is the device kind shown by the program ("Receiver", "Transmitter" ...).
        /// </summary>
        protected PluginDeviceBase(WDevice.Device model, string minVersion, string category)
        {
            _minVersion = SeldeVo.Version.CreateFromString(minVersion, false);
            _category = category;
        }

        public string GetDeviceCategory()
        {
            return _category;
        }

        public SeldeVo.Version GetMinFwVersion(WDevice.Device model)
        {
            return _minVersion;
        }

        /// <summary>
        /// True for a row of this plug-in: a ConnListCtrl in the plug-in's namespace.
        /// </summary>
        protected bool IsCtrlValid(UserControl ctrl)
        {
            return ctrl is ConnListCtrl && ctrl.GetType().Namespace == GetType().Namespace;
        }

        public WDevice.Device GetDeviceModel(UserControl Ctrl)
        {
            return IsCtrlValid(Ctrl) ? ((ConnListCtrl)Ctrl).GetDeviceModel() : WDevice.Device.Unknown;
        }

        public WDevice GetDevice(UserControl Ctrl)
        {
            return IsCtrlValid(Ctrl) ? ((ConnListCtrl)Ctrl).OwnDevice : null;
        }

        public bool SetSelected(UserControl Ctrl, bool Selected)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).SetSelected(Selected);
            return true;
        }

        public bool SetEnableModifyParam(UserControl Ctrl, bool EnModifyParam)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).ParamChange = EnModifyParam;
            return true;
        }

        public bool Connect(UserControl Ctrl, bool ConnectAllChild, bool FromUser)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).Connect(ConnectAllChild, FromUser);
            return true;
        }

        public bool Disconnect(UserControl Ctrl, bool FromUser)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).Disconnect(FromUser, true);
            return true;
        }

        public bool SetStateConnection(UserControl Ctrl, int State)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).SetState(State);
            return true;
        }

        /// <summary>
        /// Both handlers are added on every call, so repeated calls stack subscriptions.
        /// </summary>
        public bool InitializeLiveEventHandler(UserControl Ctrl, TxRxLiveEventHandler ShowHandler, TxRxLiveEventHandler HideHandler)
        {
            if (!IsCtrlValid(Ctrl))
                return false;
            ((ConnListCtrl)Ctrl).ShowCtrlLive += ShowHandler;
            ((ConnListCtrl)Ctrl).HideCtrlLive += HideHandler;
            return true;
        }

        public bool WriteToXml(UserControl Ctrl, XElement Device)
        {
            if (!IsCtrlValid(Ctrl) || Device == null)
                return false;
            ((ConnListCtrl)Ctrl).WriteToXml(Device);
            return true;
        }

        public bool ReadFromXml(UserControl Ctrl, XElement Device)
        {
            if (!IsCtrlValid(Ctrl) || Device == null)
                return false;
            ((ConnListCtrl)Ctrl).ReadFromXml(Device);
            return true;
        }

        public int GetCtrlID(UserControl IterfaceCtrl, UserControl Ctrl)
        {
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetCtrlID(Ctrl) : -1;
        }

        public UserControl GetCtrlFromID(UserControl IterfaceCtrl, int CtrlID)
        {
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetCtrlFromID(CtrlID) : null;
        }

        public int GetChannelsNumber(UserControl IterfaceCtrl)
        {
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetChannelsNumber() : -1;
        }

        public ContextMenu GetContextMenu(UserControl IterfaceCtrl)
        {
            return IsCtrlValid(IterfaceCtrl) ? ((ConnListCtrl)IterfaceCtrl).GetContextMenu() : null;
        }
    }
}
