/*
 * Builds the connection-list row for one MAT288 unit; with no unit given it builds a placeholder
 * unit and marks the row offline. Two tiles are always built, and GetChannelsNumber reads the
 * processor's matrix selection to tell how many of them count. The user's wish for each tile is
 * kept in _chSelected, and what was last shown is kept in _tileShown, so a tile is shown or hidden
 * only when that changes. Periodic polls extended status and temperature while connected.
 * DataChanged events are handled on the UI thread: STATUS_EXT and TEMP refresh every tile, and
 * ERRORS updates the error list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MAT2xx;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT288
{
    /// <summary>
    /// Connection-list control of the MAT288: polled status, the live tile of each matrix channel
    /// (one in the 8x1 configurations, two in 4x2) and the settings window of the unit and of its
    /// antennas.
    /// </summary>
    public class MAT288_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MAT288";
        /// <summary>
        /// Number of tiles always built, and the largest value GetChannelsNumber can return.
        /// </summary>
        private const int CHANNELS_MAX = 2;
        private TIProc _proc;
        private readonly List<MATCh_Ctrl> _tiles = new List<MATCh_Ctrl>();
        /// <summary>
        /// Last state passed to OnShowHideCtrl for each tile. It is kept apart from _chSelected,
        /// the user's wish, so the same show or hide is never sent twice.
        /// </summary>
        private readonly bool[] _tileShown = new bool[CHANNELS_MAX];

        /// <summary>
        /// The values PluginDevice.SetStateConnection passes (the base ConnectionState).
        /// </summary>
        public enum DeviceConnectionState
        {
            Disconnected = 0,
            Connected = 1,
        }

        public MAT288_ConnListCtrl(SeldeVo.MAT2xx.MAT288 device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MAT288), false), "")
        {
            // A null device gives a fresh MAT288 and an offline row, so _proc and the tiles still
            // exist for every later call.
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MAT2xx.MAT288();
                this.Offline = true;
            }

            // The processor is cached once; polling, event wiring and GetChannelsNumber all go
            // through it.
            _proc = _device.MainProcessor as TIProc;
            // _chActive, _chSelected and _tiles are filled in step, so index ch names the same
            // channel in all three; every channel starts active and unselected.
            for (int i = 0; i < CHANNELS_MAX; i++)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
                _tiles.Add(new MATCh_Ctrl((SeldeVo.MAT2xx.MAT288)_device, i, this));
            }
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        /// <summary>
        /// Both setters go through SelectChannel, which raises the change under the matching
        /// property name.
        /// </summary>
        public bool Ch1_Selected { get { return _chSelected[0]; } set { SelectChannel(0, value); } }
        public bool Ch2_Selected { get { return _chSelected[1]; } set { SelectChannel(1, value); } }

        public void SetState(DeviceConnectionState state)
        {
            // Forwards the enum as its number: Disconnected is 0 and Connected is 1.
            SetState((int)state);
        }

        /// <summary>
        /// The second tile is the second half of the 4x2 configuration.
        /// </summary>
        public override int GetChannelsNumber()
        {
            // The matrix selection Ch1_4_5_8_2 gives 2; any other selection gives 1, so only the
            // first tile counts.
            return _proc.Matrix == TIProc.MatrixSel.Ch1_4_5_8_2 ? 2 : 1;
        }

        public override int GetCtrlID(UserControl ctrl)
        {
            // Gives -1 for a control that is not one of this row's tiles.
            return _tiles.IndexOf(ctrl as MATCh_Ctrl);
        }

        public override UserControl GetCtrlFromID(int ctrlID)
        {
            // An id outside the tile list, such as -1 or 2, gives null instead of throwing.
            return ctrlID >= 0 && ctrlID < _tiles.Count ? _tiles[ctrlID] : null;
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

        /// <summary>
        /// Shows or takes off the tile of channel ch; not connected, the wish is kept for when the
        /// unit connects.
        /// </summary>
        private void SelectChannel(int ch, bool show)
        {
            _chSelected[ch] = show;
            // The wish is stored even while disconnected; for example, selecting channel 1 offline
            // stores true but keeps the tile hidden until InitCheckAllChild replays the wishes.
            ShowHideTile(ch, show && Connected);
            // The name is built from ch + 1: index 1 raises "Ch2_Selected".
            OnPropertyChanged(string.Format("Ch{0}_Selected", ch + 1));
        }

        private void ShowHideTile(int ch, bool show)
        {
            // Returning early stops the same state from reaching OnShowHideCtrl twice.
            if (_tileShown[ch] == show)
                return;
            _tileShown[ch] = show;
            OnShowHideCtrl(_tiles[ch], show);
        }

        protected override void Periodic()
        {
            // No polling while disconnected or during a firmware upgrade.
            if (Connected && !IsFwUpgradeRunning())
            {
                _proc.SendCmd_ReadStatusExt();
                _proc.SendCmd_ReadTemp();
            }
        }

        protected override void _AttachEvents()
        {
            // Must stay paired with _DetachEvents on the same handlers, or the processor keeps
            // calling this row.
            _proc.DataChanged += On_DeviceDataChanged;
            _proc.ErrorResponse += On_ErrorResponse;
        }

        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
            _proc.ErrorResponse -= On_ErrorResponse;
        }

        protected override void InitCheckAllChild()
        {
            // All tiles are replayed from the stored wishes, without the Connected test that
            // SelectChannel applies.
            for (int ch = 0; ch < CHANNELS_MAX; ch++)
                ShowHideTile(ch, _chSelected[ch]);
        }

        protected override void CheckAllChild()
        {
            // Selects only the channels GetChannelsNumber counts: in the 8x1 configurations, only
            // the first tile.
            for (int ch = 0; ch < GetChannelsNumber(); ch++)
                SelectChannel(ch, true);
        }

        protected override void _Close()
        {
            // Hides every tile but leaves _chSelected as it is, so the selections survive.
            for (int ch = 0; ch < CHANNELS_MAX; ch++)
                ShowHideTile(ch, false);
        }

        protected override void _SetViewStatus(object sender, bool ovr)
        {
            // The base view status goes to every tile, including a second tile that is not in use.
            foreach (var tile in _tiles)
                tile.SetViewStatus(_viewStatus, ovr);
        }

        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Events can arrive off the UI thread; the call is posted to the dispatcher and this
            // call returns, so the body runs once, on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // The shared handler runs first; when it returns true, the event is handled and
            // nothing below runs.
            if (this._OnNetv2_DeviceDataChanged(sender, e))
                return;
            // Commands not listed here are ignored.
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.ERRORS:
                    UpdateErrors(_proc.Errors, "");
                    break;
                case NETv2Msg.Cmd.STATUS_EXT:
                case NETv2Msg.Cmd.TEMP:
                    foreach (var tile in _tiles)
                        tile.StatusRefresh();
                    break;
            }
        }

        /// <summary>
        /// Only one settings window exists at a time: it is built on first use, restored if
        /// minimized and otherwise focused.
        /// </summary>
        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device, RemoteSettingsTypeName = "Wpf_SelvaVio.MAT288.Settings.DeviceRemoteSettings" };

                // The ANTENNAS page gets one channel per antenna; the PRESETS page gets a single
                // channel, with Apply and Revert turned off.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "ANTENNAS", Title = "Antenna inputs", TypeName = "Wpf_SelvaVio.MAT288.Settings.Antenna", Level = 0, ChannelsNum = _proc.Antennas.Count });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "PRESETS", Title = "User presets", TypeName = "Wpf_SelvaVio.MAT288.Settings.Preset", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });

                ShowParamWnd(700, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
