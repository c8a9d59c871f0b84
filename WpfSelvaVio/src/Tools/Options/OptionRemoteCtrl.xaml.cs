/*
 * InitializeSettings copies the remote-control settings from UserSettings into three check boxes
 * and a password box, and ApplyChanges copies them back. Validate warns the user and refuses when
 * a password is required but none was typed; every other combination passes.
 */
namespace Wpf_SelvaVio.Tools.Options
{
    /// <summary>
    /// Options page "RemoteCtrl": what a remote manager may do with the units of this program
    /// (monitor, control) and the password it gives for control.
    /// </summary>
    public partial class OptionRemoteCtrl : OptionBase, IOptionControl
    {
        public string MenuText { get; private set; }
        public string Title { get; private set; }

        public OptionRemoteCtrl()
        {
            InitializeComponent();
            this.MenuText = "REMOTE CONTROL";
            this.Title = "Remote control settings";
        }

        #region IOptionControl

        public void InitializeSettings()
        {
            this.chkMonitoringEnabled.IsChecked = this.UserSettings.RemoteControl.IsMonitoringEnabled;
            this.chkControlEnabled.IsChecked = this.UserSettings.RemoteControl.IsControlEnabled;
            this.chkPasswordRequired.IsChecked = this.UserSettings.RemoteControl.IsPasswordRequired;
            this.pwdPassword.Password = this.UserSettings.RemoteControl.Password;
        }

        /// <summary>
        /// A required password can't be empty.
        /// </summary>
        public bool Validate()
        {
            // Only a truly empty password fails: one made of spaces passes, and with the box
            // unchecked any password, even an empty one, is accepted.
            if (this.chkPasswordRequired.IsChecked.Value && string.IsNullOrEmpty(this.pwdPassword.Password))
            {
                MyMessageBox.Show("Enter the password remote managers give to control the units.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        public void ApplyChanges()
        {
            this.UserSettings.RemoteControl.IsMonitoringEnabled = this.chkMonitoringEnabled.IsChecked.Value;
            this.UserSettings.RemoteControl.IsControlEnabled = this.chkControlEnabled.IsChecked.Value;
            this.UserSettings.RemoteControl.IsPasswordRequired = this.chkPasswordRequired.IsChecked.Value;
            // The password is stored whether or not it is required, so it is still there when the
            // requirement is switched on again.
            this.UserSettings.RemoteControl.Password = this.pwdPassword.Password;
        }

        #endregion
    }
}
