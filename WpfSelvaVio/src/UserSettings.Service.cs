namespace Wpf_SelvaVio
{
    public partial class UserSettings
    {
        public ServiceSettings Service { get; set; } = new ServiceSettings();
    }

    /// <summary>
    /// Service bench settings (MRK980 transmitter calibration).
    /// </summary>
    public class ServiceSettings
    {
        /// <summary>
        /// Folder of the tests history log (TestsLog.zip).
        /// </summary>
        public string TestLogPath { get; set; } = "";
    }
}
