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
    }
}
