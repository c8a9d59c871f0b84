/*
 * Connection-list control and plugin entry for the MTP60. The control wraps the given device, or
 * an offline placeholder when none is given, polls extended status on each periodic tick while
 * connected and no firmware upgrade runs, and passes processor data changes to the base handler on
 * the UI thread. Its settings window holds two pages and is built once, then restored or focused.
 * PluginDevice creates the control for an MTP60 device or for no device, and returns null for
 * other models.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTP60
{
    /// <summary>
    /// Connection-list control of the MTP60: polled status and the settings window of the unit.
    /// </summary>
    public class MTP60_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MTP60";
        private SeldeVo.MTP60.Proc _proc;

        public MTP60_ConnListCtrl(SeldeVo.MTP60.MTP60 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                // With no device an empty MTP60 is created and the control is marked offline.
                _device = new SeldeVo.MTP60.MTP60();
                this.Offline = true;
            }

            // The as cast leaves _proc null if the main processor is not an MTP60 processor.
            _proc = _device.MainProcessor as SeldeVo.MTP60.Proc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// No status request is sent while disconnected or during a firmware upgrade.
        /// </summary>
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

        /// <summary>
        /// Marshals to the UI thread: calls from other threads are re-queued on the dispatcher and
        /// return at once.
        /// </summary>
        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv21_DeviceDataChanged(sender, e);
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Only the serial is exported.
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.Devices.MTP60.Settings.ParamRf", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Miscellaneous settings", TypeName = "Wpf_SelvaVio.Devices.MTP60.Settings.ParamSettings", Level = 0, ChannelsNum = 1 });

                // Opens the newly built window at 600 by 600.
                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }

    /// <summary>
    /// The parameterless constructor selects the MTP60 model; the minimum firmware version is
    /// looked up for whichever model is passed.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MTP60)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Transmitter")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null Device is let through, and the control then builds its own offline
            // placeholder; any other model gets null.
            if (Device != null && Device.DeviceModel != WDevice.Device.MTP60)
                return null;

            return new MTP60_ConnListCtrl(Device as SeldeVo.MTP60.MTP60, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            // Returns null when IsCtrlValid rejects the control.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
