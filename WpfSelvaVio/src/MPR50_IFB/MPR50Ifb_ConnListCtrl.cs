/*
 * Builds the connection-list row for an MPR50Ifb unit with one receiver, and the plugin entry that
 * creates it. The constructor binds the row to the given device, or to a new offline one when none
 * is given, and registers a single channel with one live tile at index 0. While connected, each
 * periodic tick refreshes the streaming flag and asks for status. Replies arrive through the
 * processor's DataChanged event and are moved to the UI thread, where the shared NETv2 handling
 * runs first and an ERRORS reply then refreshes the error list.
 */
using System;
using System.Collections.Generic;

using SeldeVo;
using SeldeVo.MPR50Ifb;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR50_IFB
{
    /// <summary>
    /// Connection-list control of the MPR50Ifb: polled status and the live tile of its receiver.
    /// </summary>
    public class MPR50Ifb_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MPR50Ifb";
        /// <summary>
        /// Main processor of _device cast to TIProc, set once in the constructor; the status poll,
        /// event subscriptions and tile calls all go through it.
        /// </summary>
        private TIProc _proc;

        public MPR50Ifb_ConnListCtrl(MPR50Ifb device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                _device = new MPR50Ifb();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as TIProc;
            // The channel lists are indexed by channel, so each gets exactly one entry, matching
            // GetChannelsNumber returning 1; channel 0 starts active and unselected.
            _chActive.Add(true);
            _chSelected.Add(false);
            _liveMonitorControls.Add(new MPR50IfbLive((MPR50Ifb)_device, _proc.Receiver, this, 0));
            // Monitor changes of the tile are routed to the base handler.
            _liveMonitorControls[0].MonitorChanged += OnCtrlMonitorChanged;

            // Done last, once _device and _proc are set.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        protected override void Periodic()
        {
            // Nothing is sent while disconnected or while a firmware upgrade runs.
            if (Connected && !IsFwUpgradeRunning())
            {
                Streaming = IsStreamingRequired();
                _proc.SendCmd_ReadStatus();
            }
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
            // Device events can come from another thread, so the handler re-queues itself on the
            // UI dispatcher and returns.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // True from the shared NETv2 handler means the reply is already handled.
            if (this._OnNetv2_DeviceDataChanged(sender, e))
                return;
            // Errors are taken only while connected, so an ERRORS reply arriving after
            // disconnection leaves the list as it was.
            if ((Norberio.Protocol.NETv2Msg.Cmd)e.Command == Norberio.Protocol.NETv2Msg.Cmd.ERRORS && Connected)
                UpdateErrors(_proc.Errors, "");
        }

        protected override void _Close()
        {
            ShowHideLiveControl(0, false, _proc.Receiver);
        }

        protected override void InitCheckAllChild()
        {
            // A selection made before connecting is replayed once: the flag is cleared and the
            // tile shown, so a second call does nothing.
            if (_chSelected[0])
            {
                _chSelected[0] = false;
                ShowHideLiveControl(0, true, _proc.Receiver);
            }
        }

        protected override void CheckAllChild()
        {
            // Check-all shows the tile whatever the selection flag holds.
            ShowHideLiveControl(0, true, _proc.Receiver);
        }

        protected override void _SetViewStatus(object sender, bool ovr)
        {
            ((MPR50IfbLive)_liveMonitorControls[0]).SetViewStatus(_viewStatus, ovr);
        }

        public override int GetChannelsNumber()
        {
            return 1;
        }

        /// <summary>
        /// Only the serial number is exposed as a property.
        /// </summary>
        public override Dictionary<string, object> GetPropertyDict()
        {
            return new Dictionary<string, object> { { "Serial", this.Serial } };
        }
    }

    class PluginDevice : PluginDeviceBase, IPluginDevice
    {
        public PluginDevice()
            : this(WDevice.Device.MPR50Ifb)
        {
        }

        /// <summary>
        /// The minimum firmware comes from PluginMgr for the given model; the category passed is
        /// "Receiver".
        /// </summary>
        public PluginDevice(WDevice.Device device)
            : base(device, PluginMgr.GetMinimumFwVersion(device), "Receiver")
        { }

        public System.Windows.Controls.UserControl GetInterfaceObject(WDevice Device, WDevice.Device model = WDevice.Device.UNKNOWN)
        {
            // A null Device is accepted and gives an offline row; a device of another model gets
            // no control.
            if (Device != null && Device.DeviceModel != WDevice.Device.MPR50Ifb)
                return null;

            return new MPR50Ifb_ConnListCtrl(Device as MPR50Ifb, _minVersion);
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
