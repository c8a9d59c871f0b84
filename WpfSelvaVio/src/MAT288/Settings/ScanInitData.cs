/*
 * Carries one integer channel value, assigned after construction through a parameterless
 * constructor.
 */
using System.Windows.Controls;
using Norberio.Common;
using SeldeVo.MAT2xx;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.MAT288.Settings
{
    public class ScanInitData
    {
        public int Channel { get; set; }

        public ScanInitData()
        {
        }
    }
}
