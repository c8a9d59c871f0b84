using System.Runtime.CompilerServices;
using Norberio.Core.Filters;
using Wpf_SelvaVio.Tools.Service;
using Wpf_SelvaVio.UC.Log.ViewModel;
using Log.Core;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;

namespace Wpf_SelvaVio.UC.Log.ViewModel
{
}
