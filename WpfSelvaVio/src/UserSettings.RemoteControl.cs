using Norberio.RemoteControl;

namespace Wpf_SelvaVio
{
    public partial class UserSettings
    {
        /// <summary>
        /// What the user lets a remote manager do with the units of this program.
        /// </summary>
        public RemoteControlData RemoteControl { get; set; } = new RemoteControlData();
    }

    public class RemoteControlData
    {
        /// <summary>
        /// A remote manager may monitor the units.
        /// </summary>
        public bool IsMonitoringEnabled { get; set; } = true;

        /// <summary>
        /// A remote manager may also change the units' settings.
        /// </summary>
        public bool IsControlEnabled { get; set; } = true;

        /// <summary>
        /// A remote manager must give the password before it controls a unit.
        /// </summary>
        public bool IsPasswordRequired { get; set; } = true;

        /// <summary>
        /// The password a remote manager gives to control a unit.
        /// </summary>
        public string Password { get; set; } = "";

        /// <summary>
        /// The mode a unit's page gives for control: the one asking for the password when a password
        /// is required; monitoring only while control is not enabled.
        /// </summary>
        public MasterControlAllowedMode GetControlMode()
        {
            if (!IsControlEnabled)
                return MasterControlAllowedMode.Monitoring;
            return IsPasswordRequired ? MasterControlAllowedMode.MonitoringControlPswReq : MasterControlAllowedMode.MonitoringControl;
        }

        /// <summary>
        /// Hands the password settings to the program's remote service.
        /// </summary>
        public void ApplyTo(RemoteServer server)
        {
            server.RemoteControlPassword = Password;
            server.IsRemoteControlPasswordRequired = IsPasswordRequired;
        }
    }
}
