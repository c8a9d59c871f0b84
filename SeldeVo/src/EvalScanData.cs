/*
 * Holds two double readings, RssiA and RssiB, and an integer frequency in hertz.
 */
namespace SeldeVo
{
    public class EvalScanData
    {
        public double RssiA { get; set; }
        public double RssiB { get; set; }

        public int FreqHz { get; set; }
    }
}
