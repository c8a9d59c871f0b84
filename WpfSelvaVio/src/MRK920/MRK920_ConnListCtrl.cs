using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MRK920;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Connection-list control of the MRK920 receiver rack: the concentrator's polled status and
    /// the tuned frequency and the live tile of each of its receivers.
    /// </summary>
    public class MRK920_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MRK920";
        private Concentrator _proc;
        private NewAdvParameterWnd _paramWnd;
        private readonly MRK920_ChCtrl[] _tiles = new MRK920_ChCtrl[SeldeVo.MRK920.MRK920.RX_NUM];
        private readonly bool[] _tileShown = new bool[SeldeVo.MRK920.MRK920.RX_NUM];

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
            for (int i = 0; i < _tiles.Length; i++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
                _tiles[i] = new MRK920_ChCtrl((SeldeVo.MRK920.MRK920)_device, ((SeldeVo.MRK920.MRK920)_device).GetReceiver(i), this, i);
            }
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public bool Ch1_Selected { get { return _chSelected[0]; } set { SelectChannel(0, value); } }
        public bool Ch2_Selected { get { return _chSelected[1]; } set { SelectChannel(1, value); } }
        public bool Ch3_Selected { get { return _chSelected[2]; } set { SelectChannel(2, value); } }
        public bool Ch4_Selected { get { return _chSelected[3]; } set { SelectChannel(3, value); } }
        public bool Ch5_Selected { get { return _chSelected[4]; } set { SelectChannel(4, value); } }
        public bool Ch6_Selected { get { return _chSelected[5]; } set { SelectChannel(5, value); } }
        public bool Ch7_Selected { get { return _chSelected[6]; } set { SelectChannel(6, value); } }
        public bool Ch8_Selected { get { return _chSelected[7]; } set { SelectChannel(7, value); } }

        /// <summary>
        /// One grid line per receiver the rack reported present (known once browsed).
        /// </summary>
        public List<object> ActiveChannels
        {
            get { return Enumerable.Range(0, _tiles.Length).Where(i => _proc.Receivers[i] != null && _chActive[i]).Cast<object>().ToList(); }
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

        public override int GetCtrlID(UserControl ctrl)
        {
            return Array.IndexOf(_tiles, ctrl as MRK920_ChCtrl);
        }

        public override UserControl GetCtrlFromID(int ctrlID)
        {
            return ctrlID >= 0 && ctrlID < _tiles.Length ? _tiles[ctrlID] : null;
        }

        /// <summary>
        /// Shows or takes off the tile of receiver ch; not connected, the wish is kept for when the
        /// rack connects.
        /// </summary>
        private void SelectChannel(int ch, bool show)
        {
            _chSelected[ch] = show;
            ShowHideTile(ch, show && Connected);
            OnPropertyChanged(string.Format("Ch{0}_Selected", ch + 1));
        }

        /// <summary>
        /// A tile is bound to its receiver when shown (the rack creates its receivers when browsed)
        /// and the rack streams the run status of the receivers whose tile is shown.
        /// </summary>
        private void ShowHideTile(int ch, bool show)
        {
            Rx rx = ((SeldeVo.MRK920.MRK920)_device).GetReceiver(ch);
            if (_tileShown[ch] == show || (show && rx == null))
                return;
            _tileShown[ch] = show;
            if (show)
                _tiles[ch].Init((SeldeVo.MRK920.MRK920)_device, rx);
            if (_device.IsPortOpened)
                _proc.SendCmd_WriteRun((bool[])_tileShown.Clone());
            OnShowHideCtrl(_tiles[ch], show);
        }

        protected override void InitCheckAllChild()
        {
            for (int ch = 0; ch < _tiles.Length; ch++)
                ShowHideTile(ch, _chSelected[ch]);
        }

        protected override void CheckAllChild()
        {
            foreach (int ch in ActiveChannels)
                SelectChannel(ch, true);
        }

        protected override void _Close()
        {
            for (int ch = 0; ch < _tiles.Length; ch++)
                ShowHideTile(ch, false);
        }

        protected override void OnBrowseCompleted()
        {
            OnPropertyChanged("ActiveChannels");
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
            if (!this._OnNetv2_DeviceDataChanged(sender, e) && (MRKOldMsg.Cmd)e.Command == MRKOldMsg.Cmd.RUN_RD)
                foreach (var tile in _tiles)
                    tile.StatusRefresh();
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
