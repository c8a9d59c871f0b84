using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using SeldeVo.MRK920;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Connection-list control of the MRK920 receiver rack: the concentrator's polled status and
    /// the tuned frequency of its receivers.
    /// </summary>
    public class MRK920_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MRK920";
        private Concentrator _proc;
        private NewAdvParameterWnd _paramWnd;

        /// <summary>
        /// The values PluginDevice.SetStateConnection passes (the base ConnectionState).
        /// </summary>
        public enum DeviceConnectionState
        {
            Disconnected = 0,
            Connected = 1,
        }

        public MRK920_ConnListCtrl(SeldeVo.MRK920.MRK920 device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MRK920), false), "")
        {
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MRK920.MRK920();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as Concentrator;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public void SetState(DeviceConnectionState state)
        {
            SetState((int)state);
        }

        public override int GetChannelsNumber()
        {
            return SeldeVo.MRK920.MRK920.RX_NUM;
        }

        /// <summary>
        /// No tuning range is known here: null.
        /// </summary>
        public Dictionary<string, double> GetChannelFreqCap(int numCh)
        {
            return null;
        }

        /// <summary>
        /// The receiver's last read tuned frequency in MHz, -1 when the rack has no such receiver.
        /// </summary>
        public double GetChannelTunedFreq(int numCh)
        {
            Rx rx = ((SeldeVo.MRK920.MRK920)_device).GetReceiver(numCh);
            return rx != null ? rx.TunedFreq.FreqMHz : -1;
        }

        /// <summary>
        /// A receiver is tuned by group and channel (Rx.SendCmd_WriteCh), not by a bare
        /// frequency: false.
        /// </summary>
        public bool SetChannelTunedFreq(int numCh, double freq)
        {
            return false;
        }

        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
                _proc.SendCmd_ReadStatus();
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
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv2_DeviceDataChanged(sender, e);
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_paramWnd == null)
            {
                _paramWnd = new NewAdvParameterWnd((SeldeVo.MRK920.MRK920)_device) { ParamChange = ParamChange };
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
