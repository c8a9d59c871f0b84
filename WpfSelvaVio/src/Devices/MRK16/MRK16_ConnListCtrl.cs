/*
 * Connection-list entry for an MRK16 unit. It wraps the given device, or makes a new empty one
 * marked offline when none is given, and hooks the main processor's data-changed event. Those
 * events can come from any thread, so the handler re-posts itself to the UI dispatcher before
 * handing the event to the base handler. The settings window has nine pages; it is built on first
 * request and reused after that, with later requests restoring it from minimized or focusing it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16
{
    /// <summary>
    /// Connection-list control of the MRK16: polled status and the settings window of the unit.
    /// </summary>
    public class MRK16_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Name prefix handed to the base constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MRK16";
        /// <summary>
        /// Receiver slots: the PTT routing ids run RX_1..RX_4 (one per slot of four receivers).
        /// </summary>
        private const int SLOTS_NUM = 4;
        /// <summary>
        /// Main processor, taken with an as cast, so it is null when MainProcessor is not an MRK16
        /// processor.
        /// </summary>
        private SeldeVo.MRK16.Proc _proc;

        public MRK16_ConnListCtrl(SeldeVo.MRK16.MRK16 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            // A null device gives an offline placeholder, so _proc and the connection events still
            // have an object to work on.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MRK16.MRK16();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as SeldeVo.MRK16.Proc;
            // Connection events are attached for both real and placeholder devices.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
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
        /// Runs on the UI thread only: a call from another thread queues the same call on the
        /// dispatcher and returns, and the queued call then passes the check.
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
            // Only the serial is exported for this unit.
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // On the first request the window is created and all pages are described; the
            // descriptors name each page type as a string.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "NAME", Title = "Unit name", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamName", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Radio frequency settings", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamRfCommon", Level = 0, ChannelsNum = 1 });
                // The ANTENNAS page gets one channel per antenna id, as counted by Antenna_Num,
                // while AUDIO gets SLOTS_NUM, that is 4, channels.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "ANTENNAS", Title = "Antenna inputs", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamRf", Level = 0, ChannelsNum = (int)SeldeVo.MRK16.AntennaId.Antenna_Num });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "AUDIO", Title = "Audio settings", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamAudio", Level = 0, ChannelsNum = SLOTS_NUM });
                // The scan page is created with an init parameter whose Channel is -1.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "SCAN", Title = "Scan", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.Scan", Level = 0, ChannelsNum = 1, InitParameter = new Plugin.AntennaDiscovery.ScanInitData { Channel = -1 } });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "EXPANSION", Title = "Expansion board", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamExp2Board", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "VOLTAGES", Title = "Voltages", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamVolt", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "TEMPERATURES", Title = "Temperatures", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamTemp", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.MRK16.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });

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
