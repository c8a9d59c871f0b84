/*
 * Connection-list control of the BFLx2 family. The constructor binds it to a connected unit, or to
 * a new unit object of the given model that is marked Offline. While connected, Periodic asks for
 * the extended status unless a firmware upgrade is running. The processor's DataChanged events are
 * moved to the UI thread and passed to the base handler. The settings window is built on the first
 * Properties request and reused after that.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.BFLx2
{
    /// <summary>
    /// Connection-list control of the BFLx2 optical links (BFLx2, BFLx2LD, BFLx2FD): polled status
    /// and the settings window of the unit.
    /// </summary>
    public class BFLx2_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// The name prefix passed to the base constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "BFLx2";
        /// <summary>
        /// Taken from the unit's MainProcessor in the constructor; polling and event wiring go
        /// through it.
        /// </summary>
        private SeldeVo.BFLx2.Proc _proc;

        /// <summary>
        /// The model is used only when no device is given.
        /// </summary>
        public BFLx2_ConnListCtrl(SeldeVo.BFLx2.BFLx2 device, SeldeVo.Version minVersion, WDevice.Device model)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                // A new BFLx2 of the requested model lets the list show a unit that isn't present.
                // Offline marks the control as such.
                _device = new SeldeVo.BFLx2.BFLx2(model);
                this.Offline = true;
            }

            // This runs after both branches, so _device is always set here.
            _proc = _device.MainProcessor as SeldeVo.BFLx2.Proc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        protected override void Periodic()
        {
            // No poll is sent while disconnected or while a firmware upgrade runs.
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
            // DataChanged can come from a non-UI thread. BeginInvoke queues the same call on the
            // dispatcher without waiting, and this pass returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // The handler's result is not used here, unlike in the LBC61 control.
            this._OnNetv21_DeviceDataChanged(sender, e);
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Only the serial number is reported.
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The first request builds the window. Later requests restore it if it is minimized,
            // or otherwise focus it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                // Each page is created by its TypeName string, and ChannelsNum gives the number of
                // channels per page.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Unit settings", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.ParamSettings", Level = 0, ChannelsNum = 1 });
                // The scan page gets a ScanInitData whose Channel is -1.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SCAN", Title = "Antenna scan", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.Scan", Level = 0, ChannelsNum = 1, InitParameter = new Plugin.AntennaDiscovery.ScanInitData { Channel = -1 } });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "REMOTE CONTROL", Title = "Remote LoRa control", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.ParamRemoteLoraControl", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });
                // Apply and Revert are disabled, so this page and its child page are read-only.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Supplies and temperatures", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.ParamDiagnostic", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                // Level 1 with ParentHeader nests this page under DIAGNOSTIC. Its channel count is
                // read from _proc.Channels when the window is built.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "OPTICAL CHANNELS", Title = "Optical channels diagnostic", TypeName = "Wpf_SelvaVio.Devices.BFLx2.Settings.ParamOptChDiagnostic", Level = 1, ParentHeader = "DIAGNOSTIC", ChannelsNum = _proc.Channels.Count, EnableApply = false, EnableRevert = false });

                // The window opens at 600 by 600.
                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
