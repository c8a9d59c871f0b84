/*
 * Device type that installs an Mtb40SProc processor whose gain range runs from -60 to 40.
 */
using Norberio.Common;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.MTB40S
{
    public class MTB40S : MtpMthDevice
    {
        public MTB40S() : base("MTP30_PW")
        {
            InitProcessor(new Mtb40SProc(this));
        }
    }

    public class Mtb40SProc : AdvProc
    {
        public Mtb40SProc(WDevice device)
            : base(device, WDevice.Device.MTB40S)
        {
            GAIN_MIN = -60;
            GAIN_MAX = 40;
        }
    }
}
