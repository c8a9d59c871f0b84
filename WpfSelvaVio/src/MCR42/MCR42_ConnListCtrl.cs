/*
 * Builds the MCR42 connection-list row and the plugin entry that creates it. The tiles,
 * _tileShown, _chActive and _chSelected get one entry per receiver of the processor, so their
 * length follows the unit. The user's wish and the shown state are kept apart, as SelectChannel
 * and ShowHideTile show. Periodic polls extended status while connected, and STATUS_EXT data
 * changes refresh every tile on the UI thread. PluginDevice gives a row for an MCR42 or MCR4206
 * unit, or for no unit at all, and gives null for any other model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Norberio.Protocol;
using SeldeVo;
using SeldeVo.MCR42;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR42
{
    /// <summary>
    /// Connection-list control of the MCR42: polled status of both receivers and the live tile of each
    /// receiver. It opens no settings window: no page of the unit is in the program, its parameters
    /// are in the receivers' tiles.
    /// </summary>
    public class MCR42_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MCR42";
        private TIProc _proc;
        private readonly List<MCR42_ChCtrl> _tiles = new List<MCR42_ChCtrl>();
        /// <summary>
        /// A list rather than an array, since the receiver count is known only when the constructor
        /// runs.
        /// </summary>
        private readonly List<bool> _tileShown = new List<bool>();

        public MCR42_ConnListCtrl(SeldeVo.MCR42.MCR42 device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                // A null device gives a fresh MCR42 and an offline row, so the receiver loop below
                // still has a processor to read.
                _device = new SeldeVo.MCR42.MCR42();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as TIProc;
            // Each tile gets its position in _tiles as its index: 0 for the first receiver, 1 for
            // the second.
            foreach (RfRx rx in _proc.Receivers)
            {
                _chActive.Add(true);
                _chSelected.Add(false);
                _tileShown.Add(false);
                _tiles.Add(new MCR42_ChCtrl((SeldeVo.MCR42.MCR42)_device, rx, this, _tiles.Count));
            }
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public bool Ch1_Selected { get { return _chSelected[0]; } set { SelectChannel(0, value); } }
        public bool Ch2_Selected { get { return _chSelected[1]; } set { SelectChannel(1, value); } }

        /// <summary>
        /// One grid line per receiver in use.
        /// </summary>
        public List<object> ActiveChannels
        {
            // Indexes of the active receivers, boxed as objects; for example, _chActive of [true,
            // false] gives [0].
            get { return Enumerable.Range(0, _chActive.Count).Where(i => _chActive[i]).Cast<object>().ToList(); }
        }

        public override int GetChannelsNumber()
        {
            return _tiles.Count;
        }

        public override int GetCtrlID(UserControl ctrl)
        {
            return _tiles.IndexOf(ctrl as MCR42_ChCtrl);
        }

        public override UserControl GetCtrlFromID(int ctrlID)
        {
            return ctrlID >= 0 && ctrlID < _tiles.Count ? _tiles[ctrlID] : null;
        }

        /// <summary>
        /// Shows or takes off the tile of receiver ch; not connected, the wish is kept for when the
        /// unit connects.
        /// </summary>
        private void SelectChannel(int ch, bool show)
        {
            _chSelected[ch] = show;
            // The wish is stored even while disconnected; the tile is shown only when connected,
            // and InitCheckAllChild replays the wishes later.
            ShowHideTile(ch, show && Connected);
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

        protected override void InitCheckAllChild()
        {
            // Replays every stored wish, without the Connected test.
            for (int ch = 0; ch < _tiles.Count; ch++)
                ShowHideTile(ch, _chSelected[ch]);
        }

        protected override void CheckAllChild()
        {
            // Selects every receiver, since all of them count as channels.
            for (int ch = 0; ch < _tiles.Count; ch++)
                SelectChannel(ch, true);
        }

        protected override void _Close()
        {
            // Hides the tiles but keeps the wishes for the next time the tiles are shown.
            for (int ch = 0; ch < _tiles.Count; ch++)
                ShowHideTile(ch, false);
        }

        protected override void Periodic()
        {
            // Only extended status is polled; it is the one command whose data change refreshes
            // the tiles.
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
            // Events can arrive off the UI thread; the call is posted to the dispatcher and this
            // call returns, so the body runs once, on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // The shared handler runs first; the tiles refresh only when it does not take the
            // event and the command is STATUS_EXT.
            if (!this._OnNetv2_DeviceDataChanged(sender, e) && (NETv2Msg.Cmd)e.Command == NETv2Msg.Cmd.STATUS_EXT)
                foreach (var tile in _tiles)
                    tile.StatusRefresh();
        }
    }

    /// <summary>
    /// Plugin entry: the parameterless constructor stands for the MCR42 model and takes the minimum
    /// firmware version for it from PluginMgr.
    /// </summary>
    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MCR42)
        {
        }

        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null Device passes this check and reaches the row constructor as null, which
            // builds an offline row.
            if (Device != null && Device.DeviceModel != WDevice.Device.MCR42 && Device.DeviceModel != WDevice.Device.MCR4206)
                return null;

            return new MCR42_ConnListCtrl(Device as SeldeVo.MCR42.MCR42, _minVersion);
        }

        public Dictionary<string, object> GetPropertyDict(System.Windows.Controls.UserControl IterfaceCtrl)
        {
            // Properties are returned only for a control that IsCtrlValid accepts; any other
            // control gives null.
            if (IsCtrlValid(IterfaceCtrl))
                return (IterfaceCtrl as ConnListCtrl).GetPropertyDict();

            return null;
        }
    }
}
