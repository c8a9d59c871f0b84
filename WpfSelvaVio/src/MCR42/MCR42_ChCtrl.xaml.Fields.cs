using System.Windows;
using System.Linq.Expressions;
using System.Windows.Controls;


using SeldeVo;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MCR42;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Devices;
using static Norberio.Protocol.NETv2Msg;

namespace Wpf_SelvaVio.MCR42
{
    public partial class MCR42_ChCtrl
    {
    }
}
