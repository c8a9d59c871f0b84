/*
 * Shows one SPL22xx in the connection list. It wraps the given device, or a fresh offline one when
 * none is given, and takes the device's main processor. While connected, with no firmware upgrade
 * running, each periodic tick asks that processor for its status. The processor's DataChanged
 * replies are handled on the UI thread. The base NETv21 handler sees each reply first, and replies
 * that carry the system error list refresh the shown errors. The context menu opens a settings
 * window that is built once and then reused. PluginDevice creates the control only for devices of
 * the SPL22xx class.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.SPL22xx
{
    /// <summary>
    /// Connection-list control of the SPL22xx (SPL2216, SPL2208): polled status, its errors and the
    /// settings window of the unit.
    /// </summary>
    public class SPL22xx_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "SPL22xx";
        private SeldeVo.SPL22xx.Proc _proc;

        public SPL22xx_ConnListCtrl(SeldeVo.SPL22xx.SPL22xx device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            // A null device still leaves _device and _proc set, to a new SPL22xx marked Offline,
            // so the members below have an object to work with.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.SPL22xx.SPL22xx();
                this.Offline = true;
            }

            // _AttachEvents and _DetachEvents subscribe through _proc, so it is taken from the
            // device before the device's connection events are attached.
            _proc = _device.MainProcessor as SeldeVo.SPL22xx.Proc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// While disconnected, or while a firmware upgrade runs, no status request is sent at all.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatus();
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
        /// The handler queues itself on the control's dispatcher when called from another thread,
        /// so UpdateErrors always runs on the UI thread.
        /// </summary>
        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // The processor reads the errors when the polled status flags them pending.
            if (!this._OnNetv21_DeviceDataChanged(sender, e)
                && e.Group == (int)Norberio.Protocol.NETv21Msg.Group.System && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.System_Error)
                UpdateErrors(_proc.Errors);
        }

        /// <summary>
        /// Only the serial is exposed, under the key Serial.
        /// </summary>
        public override Dictionary<string, object> GetPropertyDict()
        {
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        /// <summary>
        /// The first click builds the window and its five pages, each named by type name and
        /// channel count. ANTENNA gets one channel per antenna input, and SCAN starts with Channel
        /// -1. Later clicks restore a minimized window or just focus it.
        /// </summary>
        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Unit settings", TypeName = "Wpf_SelvaVio.SPL22xx.Settings.Settings", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "ANTENNA", Title = "Antenna inputs", TypeName = "Wpf_SelvaVio.SPL22xx.Settings.Antenna", Level = 0, ChannelsNum = (int)SeldeVo.SPL22xx.AntennaId.ANTENNA_NUM });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SCAN", Title = "Antenna scan", TypeName = "Wpf_SelvaVio.SPL22xx.Settings.Scan", Level = 0, ChannelsNum = 1, InitParameter = new Settings.ScanInitData { Channel = -1 } });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "VOLTAGES", Title = "Voltages", TypeName = "Wpf_SelvaVio.SPL22xx.Settings.Voltages", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.SPL22xx.Settings.Info", Level = 0, ChannelsNum = 1 });

                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }

    /// <summary>
    /// Plugin entry for the SPL22xx family. The parameterless constructor uses SPL2216, with the
    /// minimum firmware version PluginMgr gives for that model.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.SPL2216)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "RF Distribution")
        { }

        /// <summary>
        /// A null device gives an offline control, a device of another class gives null, and a
        /// SPL22xx gives a control over it.
        /// </summary>
        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // The unit reports SPL2216 or SPL2208 only once its ID is read, so the class is checked.
            if (Device != null && !(Device is SeldeVo.SPL22xx.SPL22xx))
                return null;

            return new SPL22xx_ConnListCtrl(Device as SeldeVo.SPL22xx.SPL22xx, _minVersion);
        }

        /// <summary>
        /// An invalid or foreign control gives null rather than a dictionary.
        /// </summary>
        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
