/*
 * Connects an MFLC unit to its entry in the connection list. The constructor reads the model's
 * minimum firmware version from PluginMgr itself. It takes the given unit or, with none, a new
 * MFLC object marked Offline, then keeps its FSProc and hooks the connection events. Periodic
 * queues reads on that processor, and the replies come through DataChanged, are moved to the UI
 * thread and go to the base handler. The tuned-frequency methods answer as for a link with nothing
 * to tune. Properties builds the settings window once and later only restores or focuses it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using SeldeVo.MFLC;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFLC
{
    /// <summary>
    /// Connection-list control of the MFLC optical link: polled status and measures, and the
    /// settings window of the unit and of its four optical channels.
    /// </summary>
    public class MFLC_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Name prefix handed to the base constructor.
        /// </summary>
        private const string LIST_CTRL_PRE_NAME = "MFLC";
        private FSProc _proc;

        /// <summary>
        /// The values PluginDevice.SetStateConnection passes (the base ConnectionState).
        /// </summary>
        public enum DeviceConnectionState
        {
            Disconnected = 0,
            Connected = 1,
        }

        public MFLC_ConnListCtrl(SeldeVo.MFLC.MFLC device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MFLC), false), "")
        {
            if (device != null)
                _device = device;
            else
            {
                // Gives _proc and the event hooks below a device object even with no connected
                // unit; Offline marks this case.
                _device = new SeldeVo.MFLC.MFLC();
                this.Offline = true;
            }

            // The as cast gives null instead of throwing when the processor is of another type.
            _proc = _device.MainProcessor as FSProc;
            // _proc is set before this, so the _AttachEvents and _DetachEvents overrides find it
            // assigned.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public void SetState(DeviceConnectionState state)
        {
            // The enum is cast to int, so its numbers reach the base, not its names; 0 and 1 must
            // keep matching the base's states.
            SetState((int)state);
        }

        public override int GetChannelsNumber()
        {
            // The settings window's per-channel pages use this same count.
            return FSProc.CHANNELS_NUM;
        }

        /// <summary>
        /// An optical link has no tuned radio channel: no capabilities, -1 and false.
        /// </summary>
        public Dictionary<string, double> GetChannelFreqCap(int numCh)
        {
            // Callers get null, not an empty dictionary, for every channel, so they must check for
            // it.
            return null;
        }

        public double GetChannelTunedFreq(int numCh)
        {
            // The same value for every numCh, valid or not.
            return -1;
        }

        public bool SetChannelTunedFreq(int numCh, double freq)
        {
            // Nothing is written and freq is ignored.
            return false;
        }

        /// <summary>
        /// Status and the measures the diagnostic pages show, every second.
        /// </summary>
        protected override void Periodic()
        {
            // No reads are queued while disconnected or during a firmware upgrade.
            if (Connected && !IsFwUpgradeRunning())
            {
                _proc.SendCmd_ReadStatusEx();
                _proc.SendCmd_ReadTemp();
                _proc.SendCmd_ReadVoltages();
                // Besides status, temperature and voltages, this model also polls currents.
                _proc.SendCmd_ReadCurrents();
            }
        }

        protected override void _AttachEvents()
        {
            // _DetachEvents must remove these same handlers, or the processor keeps this control
            // alive and keeps calling it.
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
            // DataChanged can come from a worker thread. The call is then queued on the Dispatcher
            // with the same arguments and this run returns, so the base handler always runs on the
            // UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv2_DeviceDataChanged(sender, e);
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The window is created once. Later clicks restore it when it is minimized, or
            // otherwise focus it.
            if (_settingsWnd == null)
            {
                // The page types are given as name strings, so the compiler does not catch a
                // renamed settings class.
                _settingsWnd = new DeviceSettingsWnd { Device = _device, ChannelsNum = FSProc.CHANNELS_NUM, HeaderTypeName = "Wpf_SelvaVio.MFLC.Settings.ParamName" };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.MFLC.Settings.Info", Level = 0, ChannelsNum = 1 });
                // Level 1 pages hang under INFO or DIAGNOSTIC through ParentHeader, which repeats
                // that parent's Header. Per-board pages take FSProc.CHANNELS_NUM with HasChHeader,
                // and module pages take 1.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "LASER BOARDS", Title = "Laser boards information", TypeName = "Wpf_SelvaVio.MFLC.Settings.LaserBoardInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "BAND PASS BOARDS", Title = "Band pass filter boards information", TypeName = "Wpf_SelvaVio.MFLC.Settings.BpBoardInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "FAN MODULE INFO", Title = "Fan module information", TypeName = "Wpf_SelvaVio.MFLC.Settings.FanModuleInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "POWER MODULE INFO", Title = "Power module information", TypeName = "Wpf_SelvaVio.MFLC.Settings.PowerModuleInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "MISC", Title = "Display, lock and alarms", TypeName = "Wpf_SelvaVio.MFLC.Settings.Misc", Level = 0, ChannelsNum = 1 });
                // POWER SUPPLIES, FAN MODULE and MISC leave EnableApply and EnableRevert unset,
                // unlike the information and diagnostic pages, which turn them off.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "POWER SUPPLIES", Title = "Power supplies alarms", TypeName = "Wpf_SelvaVio.MFLC.Settings.PwrSupplies", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "FAN MODULE", Title = "Fan module", TypeName = "Wpf_SelvaVio.MFLC.Settings.FanModule", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Supplies", TypeName = "Wpf_SelvaVio.MFLC.Settings.DiagnoSupply", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "TEMPERATURES", Title = "Main board temperature", TypeName = "Wpf_SelvaVio.MFLC.Settings.DiagnoCommonTemp", Level = 1, ParentHeader = "DIAGNOSTIC", ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "CHANNEL TEMPERATURES", Title = "Laser boards temperature", TypeName = "Wpf_SelvaVio.MFLC.Settings.DiagnoChTemp", Level = 1, ParentHeader = "DIAGNOSTIC", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });

                // Shown only after every page has been added to Settings.
                ShowParamWnd(640, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
