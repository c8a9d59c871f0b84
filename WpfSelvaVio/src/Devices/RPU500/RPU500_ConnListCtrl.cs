/*
 * Connection-list control for the RPU500. It wraps the given device, or a new empty one marked
 * offline when none is given, and polls extended status on each periodic tick while connected and
 * no firmware upgrade runs. Processor data changes are moved to the UI thread and passed to the
 * base handler. The settings window has eight pages; it is built on the first request and
 * afterwards restored from minimized or focused.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.RPU500
{
    /// <summary>
    /// Connection-list control of the RPU500: polled status and the settings window of the unit.
    /// </summary>
    public class RPU500_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Name prefix handed to the base constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "RPU500";
        /// <summary>
        /// Taken with an as cast, so it is null when the main processor is not an RPU500 processor.
        /// </summary>
        private SeldeVo.RPU500.Proc _proc;

        public RPU500_ConnListCtrl(SeldeVo.RPU500.Rpu500 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            // A null device gives an offline placeholder, so _proc and the connection events still
            // have an object.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.RPU500.Rpu500();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as SeldeVo.RPU500.Proc;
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
        /// Calls from other threads are re-queued on the dispatcher and return; the queued call
        /// then runs the base handler on the UI thread.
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
            // The first request builds the window and its page descriptors; each page type is
            // named by a string.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "NAME", Title = "Unit name", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamName", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "TX STATUS", Title = "Transmitter status", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamTxStatus", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamRf", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RECEIVER", Title = "Receiver settings", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamReceiver", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "BUTTONS", Title = "Buttons", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamButtons", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SETTINGS", Title = "Miscellaneous settings", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamSettings", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Diagnostic", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamDiagnostic", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.RPU500.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });

                // Opens the window at 600 by 600.
                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
