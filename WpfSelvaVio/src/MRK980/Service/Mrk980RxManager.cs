/*
 * Two classes group related settings as public fields with no constructors or logic, so every
 * field starts at its type's default.
 */
using SeldeVo;

namespace Wpf_SelvaVio.MRK980.Service
{
    public class Mrk980RxBackup
    {
        public TunedChannel TunedChannel;
        public SeldeVo.MRK980.RxBandwidth Bandwidth;
        public NR Compander;
    }

    public class DutBackup
    {
        public SeldeVo.MtpMth.Data.ModulationBandwidth Bandwidth;
        public bool IsEnc;
        public int Gain;
        public int TunedFreq;
    }
}
