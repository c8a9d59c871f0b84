using Norberio.Protocol;
using DL = SeldeVo.DataList;

namespace SeldeVo
{
    /// <summary>
    /// Handler for progress of a power-line discovery scan.
    /// </summary>
    public delegate void ScanRunInfoEventHandler(object sender, ScanRunInfoEventArgs e);
}
