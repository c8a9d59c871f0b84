/*
 * Base connection-list control for the MTP/MTH transmitter family, showing one transmitter
 * channel's frequency, name and group/channel as bindable strings. Each getter refreshes its
 * backing field from the transmitter when online and returns the stored value otherwise. Periodic
 * requests status and battery while connected and no firmware upgrade runs, and a data change from
 * the processor or the transmitter raises change notifications for all three properties on the UI
 * thread. The settings window adds its presets and hide/lock pages only when the processor
 * implements IAdvanceProc.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using SeldeVo;
using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MtpMth
{
    /// <summary>
    /// Base of the MTP/MTH connection-list controls: one transmitter channel, polled status and the
    /// settings window shared by the whole family.
    /// </summary>
    public class MtpMth_ConnListCtrl : ConnListCtrl
    {
        /// <summary>
        /// Used without null checks by Periodic, the event wiring and the online getters.
        /// </summary>
        protected SeldeVo.MtpMth.Proc _proc;
        protected SeldeVo.MtpMth.Transmitter _transmitter;

        /// <summary>
        /// Backing fields keep the last values, which are returned while offline or without a
        /// device.
        /// </summary>
        private string _ch1_TunedFreq;
        private string _ch1_Name = "";
        private string _ch1_GrCh;

        public MtpMth_ConnListCtrl(string preName, SeldeVo.Version minVersion, string password)
            : base(preName, minVersion, password)
        {
        }

        /// <summary>
        /// When online with a device, each read overwrites the backing field with the live value;
        /// setting raises the change notification.
        /// </summary>
        public string Ch1_TunedFreq { get { if (!Offline && _device != null) _ch1_TunedFreq = Formatter.FreqMHz(_transmitter.TunedFreq.FreqHz, true, 3); return _ch1_TunedFreq; } set { _ch1_TunedFreq = value; OnPropertyChanged("Ch1_TunedFreq"); } }
        public string Ch1_Name { get { if (!Offline && _device != null) _ch1_Name = _transmitter.Name.Value; return _ch1_Name; } set { _ch1_Name = value; OnPropertyChanged("Ch1_Name"); } }
        /// <summary>
        /// Group and channel are formatted with a third argument of -1.
        /// </summary>
        public string Ch1_GrCh { get { if (!Offline && _device != null) _ch1_GrCh = Formatter.GrCh(_transmitter.TunedChannel.Group, _transmitter.TunedChannel.Channel, -1); return _ch1_GrCh; } set { _ch1_GrCh = value; OnPropertyChanged("Ch1_GrCh"); } }

        protected override void Periodic()
        {
            if (Connected && !IsFwUpgradeRunning())
            {
                _proc.SendCmd_ReadStatus();
                _proc.SendCmd_ReadBattery();
            }
        }

        protected override void _AttachEvents()
        {
            _proc.DataChanged += On_DeviceDataChanged;
            _transmitter.DataChanged += On_DeviceDataChanged;
        }

        protected override void _DetachEvents()
        {
            _proc.DataChanged -= On_DeviceDataChanged;
            _transmitter.DataChanged -= On_DeviceDataChanged;
        }

        private void On_DeviceDataChanged(object sender, DataChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => On_DeviceDataChanged(sender, e)));
                return;
            }
            // Raising these changes makes bindings read the getters again, which pull fresh values
            // from the transmitter.
            OnPropertyChanged("Ch1_Name");
            OnPropertyChanged("Ch1_GrCh");
            OnPropertyChanged("Ch1_TunedFreq");
        }

        public override int GetChannelsNumber()
        {
            // One channel when a device exists; otherwise the base count.
            return _device != null ? 1 : base.GetChannelsNumber();
        }

        public override Dictionary<string, object> GetPropertyDict()
        {
            // Reading the three properties here also refreshes their backing fields when online.
            return new Dictionary<string, object> { { "Serial", this.Serial }, { "Ch1_TunedFreq", Ch1_TunedFreq }, { "Ch1_Name", Ch1_Name }, { "Ch1_GrCh", Ch1_GrCh } };
        }

        protected override void OnContexMenuProperties(object sender, RoutedEventArgs e)
        {
            if (_settingsWnd == null)
            {
                _settingsWnd = new DeviceSettingsWnd { Device = _device };

                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "NAME", Title = "Transmitter name", TypeName = "Wpf_SelvaVio.Devices.MtpMth.Settings.ParamName", Level = 0, ChannelsNum = 1 });
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "AUDIO", Title = "Audio settings", TypeName = "Wpf_SelvaVio.Devices.MtpMth.Settings.ParamAudio", Level = 0, ChannelsNum = 1 });
                // Presets and menu hide/lock pages need the advanced processor interface.
                if (_proc is SeldeVo.MtpMth.IAdvanceProc)
                {
                    _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "PRESETS", Title = "Presets", TypeName = "Wpf_SelvaVio.Devices.MtpMth.Settings.ParamPreset", Level = 0, ChannelsNum = 1 });
                    _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "HIDE / LOCK", Title = "Menu hide and lock", TypeName = "Wpf_SelvaVio.Devices.MtpMth.Settings.ParamHideLock", Level = 0, ChannelsNum = 1 });
                }
                _settingsWnd.Settings.Add(new DeviceSettingsDescr { Header = "INFO", Title = "Device information", TypeName = "Wpf_SelvaVio.Devices.MtpMth.Settings.ParamInfo", Level = 0, ChannelsNum = 1 });
                // The window shows a single channel for the whole family.
                _settingsWnd.ChannelsNum = 1;

                ShowParamWnd(600, 600);
            }
            else if (_settingsWnd.WindowState == WindowState.Minimized)
                _settingsWnd.WindowState = WindowState.Normal;
            else
                _settingsWnd.Focus();
        }
    }
}
