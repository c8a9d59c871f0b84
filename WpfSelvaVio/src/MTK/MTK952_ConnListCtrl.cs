/*
 * Shows one MTK952-family transmitter as a row of the connection list and opens its settings
 * window. The constructor binds the given unit, or an offline placeholder, and caches its FSProc
 * processor. The ConnListCtrl overrides then browse the unit, poll its extended status, and
 * forward the processor's data-changed events to the base handler on the UI thread. PluginDevice
 * builds these rows for the MTK952, MTK952_PLUS and MTK982 models and reads their property
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MTK
{
    /// <summary>
    /// Connection-list control of the MTK952 / MTK952_PLUS / MTK982: polled status and the settings window of the unit.
    /// </summary>
    public class MTK952_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MTK952";
        private SeldeVo.MTK952.FSProc _proc;

        public MTK952_ConnListCtrl(SeldeVo.MTK952.MTK952 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            // A null device gives a placeholder MTK952 and marks the row offline.
            // GetInterfaceObject passes null when no unit is given or when the unit is not an
            // MTK952 object.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MTK952.MTK952();
                this.Offline = true;
            }

            // This is read only once, here; Periodic and the event attach and detach methods all
            // use this cached processor.
            _proc = _device.MainProcessor as SeldeVo.MTK952.FSProc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// The row's unit is read whole as the row connects (FSProc's Self browse: modes, presets,
        /// transmitter settings), for its settings pages and configuration plug-in.
        /// </summary>
        protected override void InitAllChild()
        {
            IDeviceConnection connection = (IDeviceConnection)_device;
            connection.Browse(WDevice.BrowsingMode.Self, connection.ConnectionData.Psw);
        }

        protected override void Periodic()
        {
            // No status poll is sent while the row is disconnected or while a firmware upgrade
            // runs.
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatusEx();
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
            // The event may arrive off the UI thread, so the handler re-posts itself to the
            // dispatcher and returns; the base handler then runs once, on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv21_DeviceDataChanged(sender, e);
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The window is built once and kept in _settingsWnd; later clicks only restore it from
            // minimized or bring it to focus.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                // PRESET has a single channel, while the pages below take FSProc.TX.Count
                // channels, the range of the ChIndex that MTKDeviceSettings casts to FSProc.TX.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "PRESET", Title = "Preset settings", TypeName = "Wpf_SelvaVio.MTK.Settings.NewSettings.ParamPreset", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "MODE", Title = "Modulation parameters", TypeName = "Wpf_SelvaVio.MTK.Settings.ModParam", Level = 0, ChannelsNum = (int)SeldeVo.MTK952.FSProc.TX.Count });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "AUDIO", Title = "Audio input settings", TypeName = "Wpf_SelvaVio.MTK.Settings.Audio", Level = 0, ChannelsNum = (int)SeldeVo.MTK952.FSProc.TX.Count });
                // Level 1 with ParentHeader AUDIO places the equalizer page under the audio page.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "EQUALIZER", Title = "Audio response", TypeName = "Wpf_SelvaVio.MTK.Settings.AudioResp", Level = 1, ParentHeader = "AUDIO", ChannelsNum = (int)SeldeVo.MTK952.FSProc.TX.Count });

                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }

    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MTK952)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null Device passes this check and yields an offline row; a unit of any other model
            // gets no control.
            if (Device != null && Device.DeviceModel != WDevice.Device.MTK952 && Device.DeviceModel != WDevice.Device.MTK952_PLUS && Device.DeviceModel != WDevice.Device.MTK982)
                return null;

            return new MTK952_ConnListCtrl(Device as SeldeVo.MTK952.MTK952, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
