/*
 * Panel that decides how much a remote master may do with this device: nothing, monitoring,
 * antenna-only control or full control. Three check boxes express this, and Apply turns them into
 * a MasterControlAllowedMode and registers or unregisters the device with the RemoteServer
 * singleton. Which boxes are usable follows the application-wide remote-control user settings, and
 * is refreshed whenever those settings are saved. The click handlers keep the boxes consistent:
 * ticking either control box also ticks monitoring, and the two control boxes exclude each other.
 */
using SeldeVo.MAT2xx;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.MAT288.Settings
{
    public partial class DeviceRemoteSettings : MAT288DeviceSettings
    {
        /// <summary>
        /// Set in IntilizeControls. UpdateParameters, EvidenceChanges and Apply dereference it, so
        /// that method must have run before them.
        /// </summary>
        private IRemotableDevice _remotableDevice;


        public DeviceRemoteSettings()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // The hard cast throws if the device does not implement IRemotableDevice.
            _remotableDevice = (IRemotableDevice)_device;
            // XAML bindings on this panel resolve against the remote-control section of the user
            // settings.
            DataContext = UserSettings.Instance.RemoteControl;
            UpdateControlsOnUserSettings();
        }

        /// <summary>
        /// An empty override, so InitDevice does nothing for this panel.
        /// </summary>
        protected override void InitDevice()
        {
        }

        protected override void UpdateParameters()
        {
            // Monitoring counts as enabled for any non-zero mode, so every control mode also ticks
            // the monitor box.
            Plugin.DeviceSetting.InitializeCheckBox(chkEnableRemoteMonitor, (uint)_remotableDevice.MasterControlMode != 0);
            Plugin.DeviceSetting.InitializeCheckBox(chkEnableRemoteControl, IsRemoteControlEnable());
            Plugin.DeviceSetting.InitializeCheckBox(chkEnableRemoteAntennaControl, IsRemoteCustomControlEnable());
        }

        /// <summary>
        /// Subscribes only to the user-settings Saved event; DetachEvents removes that same
        /// handler.
        /// </summary>
        public override void AttachEvents()
        {
            UserSettings.Instance.Saved += OnUserSettingsSaved;
        }

        public override void DetachEvents()
        {
            UserSettings.Instance.Saved -= OnUserSettingsSaved;
        }

        protected override void EvidenceChanges()
        {
            Plugin.DeviceSetting.CheckChanged(chkEnableRemoteMonitor, (uint)_remotableDevice.MasterControlMode != 0);
            Plugin.DeviceSetting.CheckChanged(chkEnableRemoteControl, IsRemoteControlEnable());
            Plugin.DeviceSetting.CheckChanged(chkEnableRemoteAntennaControl, IsRemoteCustomControlEnable());
            // Labels show whether control will need a password, which is read fresh from user
            // settings on every tick.
            if (UserSettings.Instance.RemoteControl.IsPasswordRequired)
            {
                chkEnableRemoteAntennaControl.Content = "Enable antennas control (password required)";
                chkEnableRemoteControl.Content = "Enable control (password required)";
            }
            else
            {
                chkEnableRemoteAntennaControl.Content = "Enable antennas control";
                chkEnableRemoteControl.Content = "Enable control";
            }
            base.EvidenceChanges();
        }

        private void ChkEnableRemoteMonitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ticking monitoring re-enables the control boxes only if the user settings allow
            // control. Unticking it clears both control boxes.
            if (chkEnableRemoteMonitor.IsChecked == true)
            {
                chkEnableRemoteAntennaControl.IsEnabled = chkEnableRemoteControl.IsEnabled = UserSettings.Instance.RemoteControl.IsControlEnabled;
                return;
            }
            chkEnableRemoteAntennaControl.IsChecked = chkEnableRemoteControl.IsChecked = false;
        }

        private void ChkEnableRemoteAntennasControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clicking this box always leaves monitoring ticked, even when the click unticks it.
            // Ticking antenna control clears full control.
            if (chkEnableRemoteMonitor.IsChecked == false)
            {
                chkEnableRemoteMonitor.IsChecked = true;
            }
            if (chkEnableRemoteAntennaControl.IsChecked==true)
            {
                chkEnableRemoteControl.IsChecked = false;
            }
        }

        private void ChkEnableRemoteControl_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Mirror of the antenna handler: this box implies monitoring and excludes antenna
            // control.
            if (chkEnableRemoteMonitor.IsChecked==false)
            {
                chkEnableRemoteMonitor.IsChecked = true;
            }
            if (chkEnableRemoteControl.IsChecked==true)
            {
                chkEnableRemoteAntennaControl.IsChecked = false;
            }
        }

        #region Show User Setting screen
        private void BtnViewSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var shell = (MainWindow)System.Windows.Application.Current.MainWindow;
            shell.ShowUserSettings("RemoteCtrl");
        }
        #endregion

        /// <summary>
        /// The checks are tested in priority order: full control, then antenna control, then
        /// monitoring, then none. The password-protected variant is picked from the current user
        /// settings at the moment of applying.
        /// </summary>
        public override bool Apply()
        {
            if (chkEnableRemoteControl.IsChecked==true)
            {
                 _remotableDevice.MasterControlMode = UserSettings.Instance.RemoteControl.IsPasswordRequired ?
                    MasterControlAllowedMode.MonitoringControlPswReq : MasterControlAllowedMode.MonitoringControl;
            }
            else if (chkEnableRemoteAntennaControl.IsChecked==true)
            {
                _remotableDevice.MasterControlMode = UserSettings.Instance.RemoteControl.IsPasswordRequired
                    ? MasterControlAllowedMode.MonitoringCustomControlPswReq:
                    MasterControlAllowedMode.MonitoringCustomControl;
            }
            else if (chkEnableRemoteMonitor.IsChecked==true)
            {
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.Monitoring;
            }
            else
            {
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.None;
            }

            // Server errors are only logged. The new mode has already been stored on the device at
            // this point.
            try
            {
                if (_remotableDevice.MasterControlMode != MasterControlAllowedMode.None)
                {
                    // Any mode other than None registers the device with the server along with
                    // that mode. None takes the disconnect path instead.
                    Norberio.RemoteControl.RemoteServer.Instance.LocalDeviceConnected(Device, _remotableDevice.MasterControlMode);
                }
                else
                {
                    Norberio.RemoteControl.RemoteServer.Instance.LocalDeviceDisconnected(Device, false);
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
            }
            // Always returns false, whether or not anything was changed.
            return false;
        }

        private void OnUserSettingsSaved(object sender, System.EventArgs e)
        {
            UpdateControlsOnUserSettings();
        }

        private void UpdateControlsOnUserSettings()
        {
            // With monitoring disabled in user settings, every box is disabled and cleared. With
            // control disabled, only the two control boxes are disabled and cleared. The monitor
            // box keeps its checked state when monitoring is allowed.
            if (!UserSettings.Instance.RemoteControl.IsMonitoringEnabled)
            {
                chkEnableRemoteMonitor.IsEnabled = false;
                chkEnableRemoteMonitor.IsChecked = false;
                chkEnableRemoteAntennaControl.IsEnabled = false;
                chkEnableRemoteAntennaControl.IsChecked = false;
                chkEnableRemoteControl.IsEnabled = false;
                chkEnableRemoteControl.IsChecked = false;
            }
            else
            {
                chkEnableRemoteMonitor.IsEnabled = true;
                
                    if (UserSettings.Instance.RemoteControl.IsControlEnabled)
                    {
                        chkEnableRemoteAntennaControl.IsEnabled = UserSettings.Instance.RemoteControl.IsControlEnabled;
                        chkEnableRemoteControl.IsEnabled = UserSettings.Instance.RemoteControl.IsControlEnabled;
                    }
                    else
                    {
                        chkEnableRemoteAntennaControl.IsEnabled = false;
                        chkEnableRemoteAntennaControl.IsChecked = false;
                        chkEnableRemoteControl.IsEnabled = false;
                        chkEnableRemoteControl.IsChecked = false;
                    }
                
            }
        }
        bool IsRemoteControlEnable()
        {
            // True for full control with or without a required password.
            return _remotableDevice.MasterControlMode == MasterControlAllowedMode.MonitoringControl || _remotableDevice.MasterControlMode == MasterControlAllowedMode.MonitoringControlPswReq;
        }

        bool IsRemoteCustomControlEnable()
        {
            // True for antenna-only control with or without a required password.
            return _remotableDevice.MasterControlMode ==
                   MasterControlAllowedMode.MonitoringCustomControl ||
                    _remotableDevice.MasterControlMode ==
                   MasterControlAllowedMode.MonitoringCustomControlPswReq;

        }
    }
}
