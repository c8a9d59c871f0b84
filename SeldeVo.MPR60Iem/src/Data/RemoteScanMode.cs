/*
 * Defines two int-backed scan mode values, None and Frequency.
 */
namespace SeldeVo.MPR60Iem.Data
{
    public enum RemoteScanMode : int
    {
        /// <summary>
        /// Zero, so a default-initialized value reads as None.
        /// </summary>
        None      = 0x00,
        Frequency = 0x01,
    };
}
