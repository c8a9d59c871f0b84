/*
 * Connection-list entry for one MRK980 receiver. Without a device it builds a placeholder MRK980
 * and marks itself offline. Periodic polls the extended status only while connected and while no
 * firmware upgrade runs. Data changes are moved to the UI thread and handed to the base handler.
 * The Properties menu item opens a single settings window, or brings back the one already open.
 */
using System;
using System.Windows;

using SeldeVo;
using SeldeVo.MRK980;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK980
{
    /// <summary>
    /// Connection-list control of the MRK980 receiver: polled status and the settings window of
    /// the unit.
    /// </summary>
    public class MRK980_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MRK980";
        private Proc _proc;

        public MRK980_ConnListCtrl(SeldeVo.MRK980.MRK980 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                // The placeholder gives _proc and the event attachment a processor to work with
                // even when no device was passed.
                _device = new SeldeVo.MRK980.MRK980();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as Proc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatusExt();
        }

        /// <summary>
        /// The handlers added here must match those removed in _DetachEvents, or the processor
        /// would keep calling a detached control.
        /// </summary>
        protected override void _AttachEvents()
        {
            _proc.DataChanged += On_DeviceDataChanged;
            _proc.ErrorResponse += On_ErrorResponse;
        }

        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
            _proc.ErrorResponse -= On_ErrorResponse;
        }

        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // The call re-enters on the dispatcher, so the base handler always runs on the UI
                // thread.
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv21_DeviceDataChanged(sender, e);
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // Only one settings window exists at a time. Later clicks restore it if minimized, or
            // otherwise focus it.
            if (_settingsWnd == null)
            {
                // One LOG page column per receiver (the window adds the page for the status logger).
                _settingsWnd = new DeviceSettingsWnd { Device = _device, ChannelsNum = _device.MainProcessor.Channels.Count };

                // The DC page has a single channel column and level 0, independent of the receiver
                // count above.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DC", Title = "Battery voltage and low voltage alarm", TypeName = "Wpf_SelvaVio.MRK980.Settings.ParamDc", Level = 0, ChannelsNum = 1 });

                ShowParamWnd(600, 500);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
