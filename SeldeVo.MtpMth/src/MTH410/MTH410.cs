/*
 * Device type using Mth410Proc, with a gain range of -20 to 40. Mic mode and limiter are reported
 * as unsupported, while modulation bandwidth and the low-pass filter are reported as editable.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.MTH410
{
    public class MTH410 : MtpMthDevice
    {
        public MTH410() : base("MTH300PW")
        {
            InitProcessor(new Mth410Proc(this));
        }
    }

    public class Mth410Proc : AdvProc
    {
        public Mth410Proc(WDevice device)
            : base(device, WDevice.Device.MTH410)
        {
            GAIN_MIN = -20;
            GAIN_MAX = 40;
        }

        public override bool IsMicModeSupported { get { return false; } }

        public override bool IsLimiterSupported { get { return false; } }

        public override bool IsModBandwidthEditable { get { return true; } }

        public override bool IsLowPassFilterEditable { get { return true; } }
    }
}
