namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// Receiver module models of the MRK9x0 racks, as the device models they report.
    /// </summary>
    public static class MRK9x0Models
    {
        /// <summary>
        /// The receiver module of the MRK960 rack (the MRK960 series); the other modules are of the
        /// MRK950 series.
        /// </summary>
        public const WDevice.Device MRK964 = WDevice.Device.MRK960;

        /// <summary>
        /// The two module series, as the screens name them.
        /// </summary>
        public const WDevice.Device MRK960_Serie = WDevice.Device.MRK960;
        public const WDevice.Device MRK950_Serie = WDevice.Device.MRK950;
    }
}
