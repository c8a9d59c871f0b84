namespace SeldeVo
{
    /// <summary>
    /// Base of the scaled values read from a device; Type names what the raw value stands for.
    /// </summary>
    public abstract class ValueData : DeviceData
    {
        public enum Type
        {
            DATA,
            INT16,
            ATT,
        }

        protected ValueData(WDevice.Endianness endianness) : base(endianness) { }
    }
}
