/*
 * Keeps a MAT244 antenna matrix on the connection list and opens its settings window. The
 * constructor wraps the given device, or a new offline one, and takes its main processor as a
 * TIProc. Periodic polls extended status through that processor. Its DataChanged replies are moved
 * to the UI thread and go first to the shared NETv2 handler; an ERRORS reply the handler leaves is
 * shown as the unit's errors.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MAT2xx;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT244
{
    /// <summary>
    /// Connection-list control of the MAT244: polled status and the settings window of the unit.
    /// </summary>
    public class MAT244_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MAT244";
        /// <summary>
        /// The device's main processor as a TIProc; Periodic sends through it, and _AttachEvents
        /// and _DetachEvents subscribe to its DataChanged and ErrorResponse events.
        /// </summary>
        private TIProc _proc;

        /// <summary>
        /// The values PluginDevice.SetStateConnection passes (the base ConnectionState).
        /// </summary>
        public enum DeviceConnectionState
        {
            Disconnected = 0,
            Connected = 1,
        }

        public MAT244_ConnListCtrl(SeldeVo.MAT2xx.MAT244 device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MAT244), false), "")
        {
            // A null device is replaced by a new MAT244, and the control is marked Offline.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MAT2xx.MAT244();
                this.Offline = true;
            }

            // Set before the connection events are attached, because the event overrides and
            // Periodic use it.
            _proc = _device.MainProcessor as TIProc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public void SetState(DeviceConnectionState state)
        {
            // Hands the base the enum's integer value: Disconnected is 0, Connected is 1.
            SetState((int)state);
        }

        /// <summary>
        /// An antenna matrix has no tuned radio channel: no capabilities, -1 and false.
        /// </summary>
        public Dictionary<string, double> GetChannelFreqCap(int numCh)
        {
            return null;
        }

        public double GetChannelTunedFreq(int numCh)
        {
            return -1;
        }

        public bool SetChannelTunedFreq(int numCh, double freq)
        {
            return false;
        }

        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatusExt();
        }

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
            // A reply may arrive off the UI thread; the handler queues itself on the Dispatcher
            // and returns, so the rest runs once, on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // When the NETv2 handler returns true it has dealt with the message, so the ERRORS
            // check runs only when it returns false.
            if (this._OnNetv2_DeviceDataChanged(sender, e))
                return;
            if ((NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.ERRORS)
                UpdateErrors(_proc.Errors, "");
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // One settings window is kept: the first call creates and shows it; later calls
            // restore it when minimized, else focus it.
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device, RemoteSettingsTypeName = "Wpf_SelvaVio.MAT244.Settings.DeviceRemoteSettings" };
                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
