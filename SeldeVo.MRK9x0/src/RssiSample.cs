namespace SeldeVo.MRK9x0
{
    /// <summary>
    /// One RSSI reading of an Rx; RxRssi collects them.
    /// </summary>
    internal class RssiSample
    {
    }
}
