/*
 * Pairs a numeric value with a LowPassFilter tag; both are set only inside the assembly.
 */
namespace SeldeVo.MtpMth.Data
{
    public class LowPassFilterItem
    {
        public int Value { get; internal set; }

        public LowPassFilter Tag { get; internal set; }
    }
}
