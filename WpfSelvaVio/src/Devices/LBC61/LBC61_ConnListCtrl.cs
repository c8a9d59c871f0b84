/*
 * Connection-list control of the LBC61 charger, together with the plug-in class that creates it.
 * The control follows the same pattern as the other list controls: it binds to a connected unit or
 * an offline one, polls status, marshals DataChanged to the UI thread and builds the settings
 * window once. It also shows Ch1_Name, which is read from the charger's NAME parameter while
 * online and re-notified when the base handler doesn't handle a data change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using SeldeVo;
using Brarolio.Core.DataList;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.LBC61
{
    /// <summary>
    /// Connection-list control of the LBC61 charger: the charger's name and its settings window
    /// (name, one page per MTP61 slot, information).
    /// </summary>
    public class LBC61_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "LBC61";
        private SeldeVo.LBC61.Proc _proc;
        /// <summary>
        /// Holds the name that was last read or set. An offline control shows this value.
        /// </summary>
        private string _ch1_Name = "";

        public LBC61_ConnListCtrl(SeldeVo.LBC61.LBC61 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.LBC61.LBC61();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as SeldeVo.LBC61.Proc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// While online, each read reloads the value from the NAME parameter, which replaces a
        /// value set earlier. The setter only stores the value and notifies; it sends nothing to
        /// the charger.
        /// </summary>
        public string Ch1_Name { get { if (!Offline && _device != null) _ch1_Name = _proc.Parameters[(uint)SeldeVo.LBC61.DataId.UserBasic.UserId.NAME].GetStringValue(); return _ch1_Name; } set { _ch1_Name = value; OnPropertyChanged("Ch1_Name"); } }

        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatusExt();
        }

        protected override void _AttachEvents()
        {
            _proc.DataChanged += On_DeviceDataChanged;
        }

        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
        }

        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // When the base handler returns false, Ch1_Name is notified so that bindings read the
            // name again through its getter.
            if (!this._OnNetv21_DeviceDataChanged(sender, e))
                OnPropertyChanged("Ch1_Name");
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Ch1_Name is read through the getter, so an online charger reports its current NAME
            // value.
            return new Dictionary<string, object> { { "Serial", this.Serial }, { "Ch1_Name", Ch1_Name } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Charger name", TypeName = "Wpf_SelvaVio.Devices.LBC61.Settings.ParamSettings", Level = 0, ChannelsNum = 1 });
                // The slots page has one channel per charging slot, and the window's own
                // ChannelsNum is set to the same SLOT_NUM.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SLOTS", Title = "MTP61 charging slots", TypeName = "Wpf_SelvaVio.Devices.LBC61.Settings.ParamMTP61", Level = 0, ChannelsNum = SeldeVo.LBC61.LBC61.SLOT_NUM });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.LBC61.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });
                _settingsWnd.ChannelsNum = SeldeVo.LBC61.LBC61.SLOT_NUM;

                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }

    /// <summary>
    /// Plug-in entry for the LBC61. It passes the model, the minimum firmware version from
    /// PluginMgr and the text "Charger" to the base.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.LBC61)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Charger")
        { }

        public UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A device of another model gives null. A null device gives an offline control.
            if (Device != null && Device.DeviceModel != WDevice.Device.LBC61)
                return null;

            // The model parameter is not used here.
            return new LBC61_ConnListCtrl(Device as SeldeVo.LBC61.LBC61, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(UserControl IterfaceCtrl)
        {
            // A control that fails IsCtrlValid gives null instead of a dictionary.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
