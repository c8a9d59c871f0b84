/*
 * Shows one MRK950/MRK960 receiver module as a row of the connection list. The base class calls
 * Periodic to poll every receiver's status, and calls _AttachEvents and _DetachEvents to hook the
 * main processor and each receiver. Replies arrive off the UI thread and are moved onto it before
 * the row is updated. Receiver error replies set the row's alarm, and the context menu opens one
 * parameter window per row.
 */
using System;
using System.Windows;

using SeldeVo;
using SeldeVo.MRK9x0;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Connection-list control of one receiver module of an MRK950/MRK960 rack: the polled status
    /// and errors of its two receivers, and its parameter window.
    /// </summary>
    public class MRK9x0_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MRK9x0";
        private NewAdvParameterWnd _paramWnd;

        /// <summary>
        /// Without a device the control still works, offline, around a placeholder module on a new
        /// Rack. The minimum firmware version comes from the plugin manager.
        /// </summary>
        public MRK9x0_ConnListCtrl(SeldeVo.MRK9x0.MRK9x0 device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MRK9x0), false), "")
        {
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MRK9x0.MRK9x0(new Rack(), 1);
                this.Offline = true;
            }

            // Connection events are hooked for whichever module was chosen, the placeholder
            // included.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        private SeldeVo.MRK9x0.MRK9x0 Module => (SeldeVo.MRK9x0.MRK9x0)_device;

        /// <summary>
        /// Counts the receivers of the FSProc main processor. The cast throws if the main processor
        /// is of another type.
        /// </summary>
        public override int GetChannelsNumber()
        {
            return ((FSProc)_device.MainProcessor).Receivers.Count;
        }

        /// <summary>
        /// Skipped while disconnected or during a firmware upgrade, so no status request goes to a
        /// module that is not answering normal commands.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
            {
                foreach (Rx rx in ((FSProc)_device.MainProcessor).Receivers)
                    rx.SendCmd_ReadStatus();
            }
        }

        /// <summary>
        /// _DetachEvents removes exactly these handlers, and both walk the same Receivers list, so
        /// a change here needs the same change there.
        /// </summary>
        protected override void _AttachEvents()
        {
            _device.MainProcessor.DataChanged += On_DeviceDataChanged;
            _device.MainProcessor.ErrorResponse += On_ErrorResponse;
            foreach (Rx rx in ((FSProc)_device.MainProcessor).Receivers)
                rx.DataChanged += On_RxDataChanged;
        }

        protected override void _DetachEvents()
        {
            _device.MainProcessor.DataChanged -= On_DeviceDataChanged;
            _device.MainProcessor.ErrorResponse -= On_ErrorResponse;
            foreach (Rx rx in ((FSProc)_device.MainProcessor).Receivers)
                rx.DataChanged -= On_RxDataChanged;
        }

        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Reposts itself onto the UI thread and returns; the reposted call passes the check.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv2_DeviceDataChanged(sender, e);
        }

        /// <summary>
        /// The errors of a receiver put the row in alarm, named by the receiver.
        /// </summary>
        private void On_RxDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_RxDataChanged(sender, e)));
                return;
            }
            // Only ERRORS replies change the row here; other receiver replies are ignored.
            if ((NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.ERRORS)
            {
                Rx rx = (Rx)sender;
                // Receivers are named by their 1-based position in the list: the first gives
                // "RX1", the second "RX2".
                UpdateErrors(rx.Errors, String.Format("RX{0}", ((FSProc)_device.MainProcessor).Receivers.IndexOf(rx) + 1));
            }
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // One window per row: Closed clears the field, so the next click builds a new window,
            // while an open one is restored if minimized or else focused.
            if (_paramWnd == null)
            {
                _paramWnd = new NewAdvParameterWnd(Module) { ParamChange = ParamChange };
                _paramWnd.Owner = Window.GetWindow(this);
                _paramWnd.Closed += (s, a) => _paramWnd = null;
                _paramWnd.Closed += OnParamWndClosed;
                _paramWnd.Show();
            }
            else if (_paramWnd.WindowState == WindowState.Minimized)
                _paramWnd.WindowState = WindowState.Normal;
            else
                _paramWnd.Focus();
        }
    }
}
