namespace SeldeVo.MAT2xx
{
    /// <summary>
    /// Main processor of the MAT288: eight antennas, the high-gain boosters included.
    /// </summary>
    public class Proc288 : TIProc
    {
        public Proc288(WDevice device)
            : base(device, WDevice.Device.MAT288, 8, true)
        {
        }
    }
}
