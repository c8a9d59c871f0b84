using Norberio.Protocol;

namespace SeldeVo.MtpMth.MTP41S
{
    /// <summary>
    /// Device type that installs an Mtp41SProc processor whose gain range runs from -60 to 40.
    /// </summary>
    public class MTP41S : MtpMthDevice
    {
        public MTP41S() : base("MTP30_PW")
        {
            InitProcessor(new Mtp41SProc(this));
        }
    }

    public class Mtp41SProc : AdvProc
    {
        public Mtp41SProc(WDevice device)
            : base(device, WDevice.Device.MTP41S)
        {
            GAIN_MIN = -60;
            GAIN_MAX = 40;
        }
    }
}
