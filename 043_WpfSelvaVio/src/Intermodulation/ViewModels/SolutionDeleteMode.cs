using Common.Extension;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Norberio.Core.Scanner.Extensions;
using SeldeVo.Tasks.Extensions;
using SeldeVo.XSettings.Rule;
using SeldeVo.XSettings.Setting;
using Wpf_SelvaVio.Intermodulation.Models;
using Norberio.Core.Extensions;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum SolutionDeleteMode
  {
    /// <summary>
    /// None is zero, so an unset mode is neither KeepLocked nor All.
    /// </summary>
    None,
    KeepLocked,
    All
  }
}
