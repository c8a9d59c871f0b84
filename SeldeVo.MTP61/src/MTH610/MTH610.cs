namespace SeldeVo.MTH610
{
    /// <summary>
    /// Defines a logical Norberio MTH610 Device: the handheld transmitter of the MTP61, driven by
    /// the same NETv2.1 data list processor (its parameter IDs come from the device data list).
    /// </summary>
    public class MTH610 : MTP61.MTP61
    {
        /// <summary>
        /// Constructor class
        /// </summary>
        public MTH610()
        {
            // The processor starts as an MTP61; the model is set so the MTH610 ID is taken as its own.
            DeviceModel = WDevice.Device.MTH610;
        }
    }
}
