using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using SeldeVo.MPA221;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Connection-list control of the MPA221 power amplifier: the polled status of its two
    /// transmit sets and of the unit, the settings window of the unit and the parameter window of
    /// both transmit sets.
    /// </summary>
    public class MPA221_ConnListCtrl : ConnListCtrl
    {
        private const string LIST_CTRL_PRE_NAME = "MPA221";
        private const int TX_NUM = 2;
        private FSProc _proc;

        /// <summary>
        /// The values PluginDevice.SetStateConnection passes (the base ConnectionState).
        /// </summary>
        public enum DeviceConnectionState
        {
            Disconnected = 0,
            Connected = 1,
        }

        public MPA221_ConnListCtrl(SeldeVo.MPA221.MPA221 device)
            : base(LIST_CTRL_PRE_NAME, SeldeVo.Version.CreateFromString(PluginMgr.GetMinimumFwVersion(WDevice.Device.MPA221), false), "")
        {
            if (device != null)
                _device = device;
            else
            {
                _device = new SeldeVo.MPA221.MPA221();
                this.Offline = true;
            }

            _proc = _device.MainProcessor as FSProc;
            this.AttachDeviceConnectionEvents(this._device);
            this.ContextMenu = _ctxMenu;
        }

        public void SetState(DeviceConnectionState state)
        {
            SetState((int)state);
        }

        public override int GetChannelsNumber()
        {
            return TX_NUM;
        }

        /// <summary>
        /// No tuning range per transmit set is known here: null.
        /// </summary>
        public Dictionary<string, double> GetChannelFreqCap(int numCh)
        {
            return null;
        }

        /// <summary>
        /// The transmit set's last read frequency in MHz, -1 when the unit has no such set.
        /// </summary>
        public double GetChannelTunedFreq(int numCh)
        {
            RfTx tx = ((SeldeVo.MPA221.MPA221)_device).GetTransmitter((FSProc.TX)numCh);
            return tx != null ? tx.TunedFreq.FreqHz / 1e6 : -1;
        }

        /// <summary>
        /// The amplifier follows the frequency of its input (RfTx has no write of it): false.
        /// </summary>
        public bool SetChannelTunedFreq(int numCh, double freq)
        {
            return false;
        }

        /// <summary>
        /// Status of both transmit sets and the measures the diagnostic page shows, every second.
        /// </summary>
        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
            {
                ((SeldeVo.MPA221.MPA221)_device).GetTransmitter(FSProc.TX.TX1).SendCmd_ReadStatus();
                ((SeldeVo.MPA221.MPA221)_device).GetTransmitter(FSProc.TX.TX2).SendCmd_ReadStatus();
                _proc.SendCmd_ReadPwrSupplySrc();
                _proc.SendCmd_ReadTemp();
                _proc.SendCmd_ReadVoltages();
                _proc.SendCmd_ReadCurrents();
            }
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

        /// <summary>
        /// Opens the unit's settings window (or brings it back to the front).
        /// </summary>
        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device, ChannelsNum = TX_NUM, HeaderTypeName = "Wpf_SelvaVio.MPA221.Settings.ParamName" };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.MPA221.Settings.Info", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "MISC", Title = "Display and lock", TypeName = "Wpf_SelvaVio.MPA221.Settings.Misc", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "DIAGNOSTIC", Title = "Supplies, currents and temperatures", TypeName = "Wpf_SelvaVio.MPA221.Settings.Diagnostic", Level = 0, ChannelsNum = 1, EnableApply = false, EnableRevert = false });

                ShowParamWnd(640, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
