using Norberio.Core.Scanner.Model.SpectrumMarkers;
using Wpf_SelvaVio.Intermodulation;
using Norberio.Core;
using SeldeVo.Tasks;
using SeldeVo;

namespace Wpf_SelvaVio.Tools.Scanner.Intermodulation
{
}
