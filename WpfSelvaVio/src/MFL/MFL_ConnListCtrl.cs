/*
 * Binds an MFL unit to its entry in the connection list. The constructor takes the given unit or,
 * with none, a new MFL object marked Offline, keeps its main processor as an FSProc and hooks the
 * device's connection events. Periodic queues read commands on that processor. The replies arrive
 * through DataChanged, which _AttachEvents and _DetachEvents subscribe and unsubscribe, and are
 * moved to the UI thread before the base handler gets them. The context menu's Properties entry
 * builds the settings window the first time; later it only restores or focuses that window.
 */
using System;
using System.Windows;

using SeldeVo;
using SeldeVo.MFL;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL
{
    /// <summary>
    /// Connection-list control of the MFL optical link: polled status and measures, and the
    /// settings window of the unit and of its four optical channels.
    /// </summary>
    public class MFL_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MFL";
        /// <summary>
        /// The unit's main processor, set once in the constructor and used by Periodic and by both
        /// event overrides.
        /// </summary>
        private FSProc _proc;

        public MFL_ConnListCtrl(SeldeVo.MFL.MFL device, SeldeVo.Version minVersion)
            : base(LIST_CTRL_PRE_NAME, minVersion, "")
        {
            if (device != null)
                _device = device;
            else
            {
                // With no unit given, the control still gets a device object, so _proc and the
                // event hooks below have something to work on; Offline marks this case.
                _device = new SeldeVo.MFL.MFL();
                this.Offline = true;
            }

            // The as cast gives null instead of throwing when the processor is of another type.
            _proc = _device.MainProcessor as FSProc;
            // _proc is assigned before this, so the _AttachEvents and _DetachEvents overrides find
            // it set.
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public override int GetChannelsNumber()
        {
            // The settings window and its per-channel pages below use the same FSProc.CHANNELS_NUM
            // count.
            return FSProc.CHANNELS_NUM;
        }

        /// <summary>
        /// Status and the measures the diagnostic pages show, every second.
        /// </summary>
        protected override void Periodic()
        {
            // While the unit is disconnected or a firmware upgrade runs, no read command is
            // queued.
            if (Connected && !IsFwUpgradeRunning())
            {
                // Results are not used here; the control sees the new data through the DataChanged
                // event it subscribes.
                _proc.SendCmd_ReadStatusEx();
                _proc.SendCmd_ReadTemp();
                _proc.SendCmd_ReadVoltages();
            }
        }

        protected override void _AttachEvents()
        {
            // _DetachEvents must remove these same two handlers. Otherwise the processor keeps a
            // reference to this control and keeps calling it.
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
            // DataChanged can be raised off the UI thread. In that case the call is queued on the
            // Dispatcher with the same arguments and this run returns, so the base handler always
            // runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            this._OnNetv2_DeviceDataChanged(sender, e);
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            // The window is built once per control. Later clicks restore it when it is minimized,
            // or otherwise focus it.
            if (_settingsWnd == null)
            {
                // The page types are given as name strings, so the compiler does not catch a
                // renamed settings class that is missing from these strings.
                _settingsWnd = new DeviceSettingsWnd { Device = _device, ChannelsNum = FSProc.CHANNELS_NUM, HeaderTypeName = "Wpf_SelvaVio.MFL.Settings.ParamName" };

                // Per-channel pages take FSProc.CHANNELS_NUM with HasChHeader, and unit-wide pages
                // take 1. Level 1 entries name their parent in ParentHeader, which repeats a Level
                // 0 Header (INFO or DIAGNOSTIC).
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "RF", Title = "Optical channels settings", TypeName = "Wpf_SelvaVio.MFL.Settings.ParamRf", Level = 0, ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.MFL.Settings.Info", Level = 0, ChannelsNum = 1 });
                // The information and diagnostic pages turn Apply and Revert off; RF and MISC
                // leave those flags unset.
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "LASER BOARDS", Title = "Laser boards information", TypeName = "Wpf_SelvaVio.MFL.Settings.LaserBoardInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "BAND PASS BOARDS", Title = "Band pass filter boards information", TypeName = "Wpf_SelvaVio.MFL.Settings.BpBoardInfo", Level = 1, ParentHeader = "INFO", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "MISC", Title = "Display, lock and alarms", TypeName = "Wpf_SelvaVio.MFL.Settings.Misc", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Supplies", TypeName = "Wpf_SelvaVio.MFL.Settings.DiagnoSupply", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "TEMPERATURES", Title = "Main board temperature", TypeName = "Wpf_SelvaVio.MFL.Settings.DiagnoCommonTemp", Level = 1, ParentHeader = "DIAGNOSTIC", ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "CHANNEL TEMPERATURES", Title = "Laser boards temperature", TypeName = "Wpf_SelvaVio.MFL.Settings.DiagnoChTemp", Level = 1, ParentHeader = "DIAGNOSTIC", ChannelsNum = FSProc.CHANNELS_NUM, HasChHeader = true, EnableApply = false, EnableRevert = false });

                // Called only after every page has been added to Settings.
                ShowParamWnd(640, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
