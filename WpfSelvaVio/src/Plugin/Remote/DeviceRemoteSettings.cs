using System;
using System.Windows;
using System.Windows.Controls;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.Plugin.Remote
{
    /// <summary>
    /// "MASTER REMOTE CONTROL" page of the settings window: what a remote manager may do with this
    /// unit (monitor it, also control it). Apply hands the unit to the remote server, or takes it
    /// back when nothing is allowed.
    /// </summary>
    public class DeviceRemoteSettings : DeviceSetting
    {
        private readonly CheckBox chkEnableRemoteMonitor;
        private readonly CheckBox chkEnableRemoteControl;
        private IRemotableDevice _remotableDevice;

        public DeviceRemoteSettings()
        {
            chkEnableRemoteMonitor = new CheckBox() { Content = "Enable monitoring", Margin = new Thickness(4) };
            chkEnableRemoteMonitor.Click += ChkEnableRemoteMonitor_Click;
            chkEnableRemoteControl = new CheckBox() { Content = "Enable control", Margin = new Thickness(4) };
            chkEnableRemoteControl.Click += ChkEnableRemoteControl_Click;

            StackPanel panel = new StackPanel() { Orientation = Orientation.Vertical };
            panel.Children.Add(chkEnableRemoteMonitor);
            panel.Children.Add(chkEnableRemoteControl);
            _gridMain = new Grid();
            _gridMain.Children.Add(panel);
            Content = _gridMain;
        }

        protected override void InitDevice()
        {
            _remotableDevice = _device as IRemotableDevice;
        }

        protected override void UpdateParameters()
        {
            SetValue(chkEnableRemoteMonitor, _remotableDevice.MasterControlMode != MasterControlAllowedMode.None);
            SetValue(chkEnableRemoteControl, IsRemoteControlEnabled());
            chkEnableRemoteControl.IsEnabled = UserSettings.Instance.RemoteControl.IsControlEnabled;
        }

        protected override void EvidenceChanges()
        {
            CheckChanged(chkEnableRemoteMonitor, _remotableDevice.MasterControlMode != MasterControlAllowedMode.None);
            CheckChanged(chkEnableRemoteControl, IsRemoteControlEnabled());
            base.EvidenceChanges();
        }

        /// <summary>
        /// Control includes monitoring: control wins, then monitoring only, then nothing. Control
        /// asks for the password when the user settings require one.
        /// </summary>
        public override bool Apply()
        {
            if (chkEnableRemoteControl.IsChecked == true)
                _remotableDevice.MasterControlMode = UserSettings.Instance.RemoteControl.GetControlMode();
            else if (chkEnableRemoteMonitor.IsChecked == true)
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.Monitoring;
            else
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.None;

            // A failure to tell the remote server is only logged; the mode stays set on the unit.
            try
            {
                if (_remotableDevice.MasterControlMode != MasterControlAllowedMode.None)
                    RemoteServer.Instance.LocalDeviceConnected(Device, _remotableDevice.MasterControlMode);
                else
                    RemoteServer.Instance.LocalDeviceDisconnected(Device, false);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "DeviceRemoteSettings.Apply");
            }
            return false;
        }

        /// <summary>
        /// Unchecking monitoring also takes control away.
        /// </summary>
        private void ChkEnableRemoteMonitor_Click(object sender, RoutedEventArgs e)
        {
            if (chkEnableRemoteMonitor.IsChecked != true)
                chkEnableRemoteControl.IsChecked = false;
        }

        /// <summary>
        /// Control can't be given without monitoring.
        /// </summary>
        private void ChkEnableRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            if (chkEnableRemoteControl.IsChecked == true)
                chkEnableRemoteMonitor.IsChecked = true;
        }

        private bool IsRemoteControlEnabled()
        {
            return _remotableDevice.MasterControlMode == MasterControlAllowedMode.MonitoringControl
                || _remotableDevice.MasterControlMode == MasterControlAllowedMode.MonitoringControlPswReq;
        }
    }
}
