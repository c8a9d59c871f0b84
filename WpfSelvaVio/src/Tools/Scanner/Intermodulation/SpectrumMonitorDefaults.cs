using Wpf_SelvaVio.Intermodulation;
using SeldeVo;

namespace Wpf_SelvaVio.Tools.Scanner.Intermodulation
{
}
