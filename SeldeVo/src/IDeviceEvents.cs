using Norberio.Protocol;
using DL = SeldeVo.DataList;

namespace SeldeVo
{
    /// <summary>
    /// Handler for progress of a power-line discovery scan.
    /// </summary>
    public delegate void ScanRunInfoEventHandler(object sender, ScanRunInfoEventArgs e);

    /// <summary>
    /// Input being scanned and the number of devices found so far.
    /// </summary>
    public class ScanRunInfoEventArgs : System.EventArgs
    {
        public int ChRunning { get; set; }
        public int DevicesFound { get; set; }
    }
}
