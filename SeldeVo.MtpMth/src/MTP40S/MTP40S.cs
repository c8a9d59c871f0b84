using Norberio.Protocol;

namespace SeldeVo.MtpMth.MTP40S
{
    /// <summary>
    /// Device type that installs an Mtp40SProc processor whose gain range runs from -60 to 40.
    /// </summary>
    public class MTP40S : MtpMthDevice
    {
        public MTP40S() : base("MTP30_PW")
        {
            InitProcessor(new Mtp40SProc(this));
        }
    }

    public class Mtp40SProc : AdvProc
    {
        public Mtp40SProc(WDevice device)
            : base(device, WDevice.Device.MTP40S)
        {
            GAIN_MIN = -60;
            GAIN_MAX = 40;
        }
    }
}
