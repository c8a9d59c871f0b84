using System;
using System.Windows;
using System.Windows.Controls;
using Norberio.RemoteControl;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT244.Settings
{
    /// <summary>
    /// Remote settings. Via this settings user can change the remote control allowed settings of local device.
    /// </summary>
    public partial class DeviceRemoteSettings : MAT244DeviceSettings
    {
        /// <summary>
        /// Device as remotelly manageable device.
        /// </summary>
        IRemotableDevice _remotableDevice;

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceRemoteSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Override this to intilize controls.
        /// Data context that will configure remotr settings based on userr settings
        /// </summary>
        protected override void IntilizeControls()
        {
            //Access to remotable device
            _remotableDevice =(IRemotableDevice)_device;

            // The bindings in this view read from the remote control part of the user settings.
            base.DataContext = UserSettings.Instance.RemoteControl;

            // Applies the user-settings limits before the boxes are filled from the device mode.
            UpdateControlsOnUserSettings();
        }

        /// <summary>
        /// No populate wiht data needed. Only listen proper state
        /// </summary>
        protected override void InitDevice()
        {
        }

        /// <summary>
        /// Update parameters
        /// </summary>
        protected override void UpdateParameters()
        {
            // The monitor box is shown as checked for any mode except None, including both control
            // modes.
            DeviceSetting.InitializeCheckBox(chkEnableRemoteMonitor, _remotableDevice.MasterControlMode !=MasterControlAllowedMode.None);
            DeviceSetting.InitializeCheckBox(chkEnableRemoteControl, IsRemoteControlEnable());
            DeviceSetting.InitializeCheckBox(chkEnableRemoteAntennaControl, IsRemoteCustomControlEnable());
        }

        /// <summary>
        /// Attach events
        /// </summary>
        public override void AttachEvents()
        {
            // Listens for saves so the boxes follow settings changed elsewhere, for example
            // through the View settings button.
            UserSettings.Instance.Saved += OnUserSettingsSaved;
        }

        /// <summary>
        /// Detach events.
        /// </summary>
        public override void DetachEvents()
        {
            // Must pair with AttachEvents, or the singleton keeps this page alive and keeps
            // updating its controls.
            UserSettings.Instance.Saved -= OnUserSettingsSaved;
        }

        /// <summary>
        /// Evidence changes inside the view (emphesis some of controls)
        /// </summary>
        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(chkEnableRemoteMonitor, _remotableDevice.MasterControlMode !=MasterControlAllowedMode.None);
            DeviceSetting.CheckChanged(chkEnableRemoteControl, IsRemoteControlEnable());
            DeviceSetting.CheckChanged(chkEnableRemoteAntennaControl, IsRemoteCustomControlEnable());

            // The labels follow the same setting that Apply uses to choose the password-asking
            // variant of each mode.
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

        /// <summary>
        /// Enable or disable the monitor option. Monitor must be enable to control antennas or device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChkEnableRemoteMonitor_Click(object sender, RoutedEventArgs e)
        {
            // These checkboxes are not three-state, so after a click IsChecked holds true or false
            // and Value does not throw.
            if (chkEnableRemoteMonitor.IsChecked.Value)
            {
                // When the monitor is checked again, the control options become available only if
                // the user settings allow control.
                chkEnableRemoteAntennaControl.IsEnabled = chkEnableRemoteControl.IsEnabled = 
                    UserSettings.Instance.RemoteControl.IsControlEnabled;
            }
            else
            {
                // Control needs monitoring, so unchecking the monitor also clears both control
                // options.
                chkEnableRemoteAntennaControl.IsChecked = chkEnableRemoteControl.IsChecked = false;
            }
        }

        /// <summary>
        /// Enable or disable remote antennas control checkbox. This checkbox enable/disable remote antenna control to change the device power of remote device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChkEnableRemoteAntennasControl_Click(object sender, RoutedEventArgs e)
        {
            // Every control mode includes monitoring, so clicking a control option turns the
            // monitor on as well.
            if (!chkEnableRemoteMonitor.IsChecked.Value)
            {
                chkEnableRemoteMonitor.IsChecked = true;
            }

            // Antennas control and full control map to different modes and cannot both apply, so
            // checking one clears the other.
            if (chkEnableRemoteAntennaControl.IsChecked.Value)
            {
                chkEnableRemoteControl.IsChecked = false;
            }
        }

        /// <summary>
        /// Enable or disable remote control checkbox. This checkbox enable/disable remote antenna control to change the device settings of remote device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ChkEnableRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            if (!chkEnableRemoteMonitor.IsChecked.Value)
            {
                chkEnableRemoteMonitor.IsChecked = true;
            }

            // Clears antennas control for the same reason; Apply would otherwise pick full control
            // anyway.
            if (chkEnableRemoteControl.IsChecked.Value)
            {
                chkEnableRemoteAntennaControl.IsChecked = false;
            }
        }

        /// <summary>
        /// View user settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnViewSettings_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).ShowUserSettings("RemoteCtrl");
        }

        /// <summary>
        /// Apply remote settings windows.
        /// </summary>
        /// <returns></returns>
        public override bool Apply()
        {
            // Order matters here. If both control boxes are checked, full control wins over
            // antennas control, and a monitor-only mode is chosen only when neither is checked.
            if (chkEnableRemoteControl.IsChecked.Value)
                //Ask for password or not, depending of User settings
                _remotableDevice.MasterControlMode =
                    UserSettings.Instance.RemoteControl.IsPasswordRequired
                        ? MasterControlAllowedMode.MonitoringControlPswReq
                        : MasterControlAllowedMode.MonitoringControl;

            else if (chkEnableRemoteAntennaControl.IsChecked.Value)
                //Ask for password or not, depending of User settings.
                _remotableDevice.MasterControlMode =
                    UserSettings.Instance.RemoteControl.IsPasswordRequired
                        ? MasterControlAllowedMode.MonitoringCustomControlPswReq
                        : MasterControlAllowedMode.MonitoringCustomControl;

            else if (chkEnableRemoteMonitor.IsChecked.Value)
                //Always allow the monitor
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.Monitoring;

            else
                //Disallow any remote toll
                _remotableDevice.MasterControlMode = MasterControlAllowedMode.None;

            //When remote controlis accepted, device will be usable by all
            try
            {
                // The mode is already written to the device before this call, so if the server
                // call throws, the device keeps the new mode and the registration is not updated.
                // The failure is only logged.
                if (_remotableDevice.MasterControlMode != MasterControlAllowedMode.None)
                {
                    // Any mode other than None registers the device with its new mode. None
                    // removes it from the server.
                    RemoteServer.Instance.LocalDeviceConnected(Device, _remotableDevice.MasterControlMode);
                }
                else
                {
                    RemoteServer.Instance.LocalDeviceDisconnected(Device, false);
                }

            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Apply");
            }
            return false;
        }

        /// <summary>
        /// On user settings saved. Update controls on nw user settings values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUserSettingsSaved(object sender, EventArgs e)
        {
            UpdateControlsOnUserSettings();
        }
        /// <summary>
        /// Update controls base on hte User settings
        /// </summary>
        void UpdateControlsOnUserSettings()
        {
            //Use remote control not allowed? Disable all checkbox then.
            if (!UserSettings.Instance.RemoteControl.IsMonitoringEnabled)
            {
                // When monitoring is not allowed, every box is cleared and disabled, so the next
                // Apply sets the mode to None.
                chkEnableRemoteMonitor.IsEnabled = false;
                chkEnableRemoteMonitor.IsChecked = false;

                chkEnableRemoteAntennaControl.IsEnabled = false;
                chkEnableRemoteAntennaControl.IsChecked = false;

                chkEnableRemoteControl.IsEnabled = false;
                chkEnableRemoteControl.IsChecked = false;
            }
            //Remote monitor allowed, enable remote monitor
            else
            {
                chkEnableRemoteMonitor.IsEnabled = true;
                //remote control is monitor allowed? Enable remote control configuration
                if (UserSettings.Instance.RemoteControl.IsControlEnabled)
                {
                    // This branch runs only when control is enabled, so both boxes become enabled.
                    // Their checked state is left as it was.
                    chkEnableRemoteAntennaControl.IsEnabled = UserSettings.Instance.
                        RemoteControl.IsControlEnabled;

                    chkEnableRemoteControl.IsEnabled = UserSettings.Instance.
                        RemoteControl.IsControlEnabled;

                }
                //Remote control is not allowed, disable remote control then.
                else
                {
                    // When control is not allowed, the control options are cleared, so Apply can
                    // choose at most a monitor-only mode.
                    chkEnableRemoteAntennaControl.IsEnabled = false;
                    chkEnableRemoteAntennaControl.IsChecked = false;

                    chkEnableRemoteControl.IsEnabled = false;
                    chkEnableRemoteControl.IsChecked = false;
                }
            }

        }

        /// <summary>
        /// Determine if local device have Remote control enable.
        /// </summary>
        /// <returns></returns>
        bool IsRemoteControlEnable()
        {
            // Full control covers two modes, with and without a password prompt.
            return _remotableDevice.MasterControlMode == MasterControlAllowedMode.MonitoringControl ||
                   _remotableDevice.MasterControlMode == MasterControlAllowedMode.
                       MonitoringControlPswReq;
        }

        /// <summary>
        /// Determine if local device have Custom control enable.
        /// </summary>
        /// <returns></returns>
        bool IsRemoteCustomControlEnable()
        {
            // Antennas control covers the power on/off and library modes, with and without a
            // password prompt.
            return _remotableDevice.MasterControlMode ==
                       MasterControlAllowedMode.MonitoringCustomControl ||
                   _remotableDevice.MasterControlMode ==
                       MasterControlAllowedMode.MonitoringCustomControlPswReq;
        }
    }
}
