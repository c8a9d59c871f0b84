/*
 * Device type using Mth400Proc, with a gain range of -20 to 40. The processor reports mic mode,
 * limiter, low-pass filter and modulation bandwidth as unsupported, and modulation bandwidth as
 * not editable.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;

namespace SeldeVo.MtpMth.MTH400
{
    public class MTH400 : MtpMthDevice
    {
        public MTH400() : base("MTH300PW")
        {
            InitProcessor(new Mth400Proc(this));
        }
    }

    public class Mth400Proc : AdvProc
    {
        public Mth400Proc(WDevice device)
            : base(device, WDevice.Device.MTH400)
        {
            GAIN_MIN = -20;
            GAIN_MAX = 40;
        }

        public override bool IsMicModeSupported { get { return false; } }

        public override bool IsLimiterSupported { get { return false; } }

        public override bool IsModBandwidthEditable { get { return false; } }

        public override bool IsLowPassFilterSupported { get { return false; } }

        public override bool IsModBandwidthSupported { get { return false; } }
    }
}
