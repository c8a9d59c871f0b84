/*
 * Event payload carrying EvalScanData results from a multiple-frequency scan.
 */
using System.Collections.Generic;

namespace SeldeVo
{
    public class MultipleFreqScanDataEventArgs
    {
        public List<EvalScanData> ScanData;
    }
}
