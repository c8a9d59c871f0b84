/*
 * Connection-list control of the MATF and the plug-in class that creates it. When no device is
 * given, the constructor creates a new MATF marked Offline. Periodic polls the extended status
 * while connected and no firmware upgrade runs, and DataChanged events are re-queued on the UI
 * thread before the base handler sees them. The Properties menu builds a settings window once and
 * afterwards only restores or focuses it. The plug-in returns a control only for a MATF or for no
 * device.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MATF
{
    /// <summary>
    /// Connection-list control of the MATF: polled status and the settings window of the unit.
    /// </summary>
    public class MATF_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// The name prefix passed to the base constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MATF";
        /// <summary>
        /// Resolved from MainProcessor in the constructor; Periodic, the event wiring and the
        /// inputs page count use it.
        /// </summary>
        private SeldeVo.MATF.Proc _proc;

        public MATF_ConnListCtrl(SeldeVo.MATF.MATF device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            // A connected MATF is shown live.
            if (device != null)
                _device = device;
            else
            {
                // Without a device, a new MATF object is created and the control is flagged
                // Offline.
                _device = new SeldeVo.MATF.MATF();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as SeldeVo.MATF.Proc;
            // Device connection events are attached once the device is final.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        protected override void Periodic()
        {
            // The status request is skipped while disconnected or during a firmware upgrade.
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
            // Events from other threads are re-posted with BeginInvoke, which doesn't wait, and
            // this pass returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // The base handler's result is discarded.
            this._OnNetv21_DeviceDataChanged(sender, e);
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Only the serial number is reported.
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The first call builds the window. Later calls restore a minimized window or focus
            // it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "NAME", Title = "Name and configuration", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamName", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "CONFIG", Title = "Configuration and alarms", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamConfig", Level = 0, ChannelsNum = 1 });
                // The inputs page gets one channel per entry of _proc.InputSlots at the time the
                // window is built.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INPUTS", Title = "Input slots", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamInput", Level = 0, ChannelsNum = _proc.InputSlots.Count });
                // The scan page uses the shared AntennaDiscovery type, with a ScanInitData whose
                // Channel is -1.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SCAN", Title = "Antenna scan", TypeName = "Wpf_SelvaVio.Plugin.AntennaDiscovery.AntennaDiscovery", Level = 0, ChannelsNum = 1, InitParameter = new Plugin.AntennaDiscovery.ScanInitData { Channel = -1 } });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "PANEL", Title = "Front panel settings", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamPanel", Level = 0, ChannelsNum = 1 });
                // Diagnostic and information pages have Apply and Revert disabled, so they are
                // read-only.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Supplies, temperatures and fans", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamDiagnostic", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device and boards information", TypeName = "Wpf_SelvaVio.Devices.MATF.Settings.ParamInfo", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });

                // The window opens at 600 by 600.
                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }

    /// <summary>
    /// Plug-in entry for the MATF. It passes the model, the minimum firmware version from PluginMgr
    /// and the text "RF Distribution" to the base.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MATF)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "RF Distribution")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A device of another model gives null. A null device gives an offline control.
            if (Device != null && Device.DeviceModel != WDevice.Device.MATF)
                return null;

            // The model parameter is not used.
            return new MATF_ConnListCtrl(Device as SeldeVo.MATF.MATF, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            // A control that fails IsCtrlValid gives null.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
