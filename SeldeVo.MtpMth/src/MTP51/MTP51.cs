/*
 * Device type using Mtp51Proc, with a gain range of -60 to 40. Modulation bandwidth and the
 * low-pass filter are editable, and the low-pass filter list offers two choices.
 */
using Norberio.Common;
using Norberio.Common.Exceptions;
using Norberio.Protocol;
using SeldeVo.MtpMth.Data;
using System.Collections.Generic;

namespace SeldeVo.MtpMth.MTP51
{
    public class MTP51 : MtpMthDevice
    {
        public MTP51() : base("MTP30_PW")
        {
            InitProcessor(new Mtp51Proc(this));
        }
    }

    public class Mtp51Proc : AdvProc
    {
        public Mtp51Proc(WDevice device)
            : base(device, WDevice.Device.MTP51)
        {
            GAIN_MIN = -60;
            GAIN_MAX = 40;
        }

        public override bool IsModBandwidthEditable { get { return true; } }

        public override bool IsLowPassFilterEditable { get { return true; } }

        public override List<LowPassFilterItem> LowPassFilterItems
        {
            get
            {
                // A new list is built on every get, so any change a caller makes to it is not
                // kept.
                return new List<LowPassFilterItem>()
                {
                    new LowPassFilterItem() { Value = 17, Tag = LowPassFilter.LP_15K },
                    new LowPassFilterItem() { Value = 20, Tag = LowPassFilter.LP_20K }
                };
            }
        }
    }
}
