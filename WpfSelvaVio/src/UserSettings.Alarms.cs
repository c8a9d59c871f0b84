namespace Wpf_SelvaVio
{
    public partial class UserSettings
    {
        public AlarmsSettings Alarms { get; set; } = new AlarmsSettings();
    }

    /// <summary>
    /// Device alarm settings (options page OptionAlarms).
    /// </summary>
    public class AlarmsSettings
    {
        /// <summary>
        /// Whether a new device alarm opens the alarms popup by itself.
        /// </summary>
        public bool ShowAutoPopup { get; set; } = true;
    }
}
