/*
 * A frequency range in hertz whose check includes both bounds, so 100 matches 100–200.
 */
using System.Diagnostics.Contracts;

namespace SeldeVo
{
    public class RemoteScanRange
    {
        public int MinFreqHz { get; set; }
        public int MaxFreqHz { get; set; }
        public bool IsFreqInRange(int freqHz)
        {
            if (freqHz >= MinFreqHz && freqHz <= MaxFreqHz)
                return true;
            return false;
        }
    }
}
