using Common.Extension;
using Norberio.Core.Scanner;
using SeldeVo.Tasks.Extensions;
using Wpf_SelvaVio.Intermodulation.ViewModels;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using Wpf_SelvaVio.Utility;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Norberio.Core.Extensions;
using SeldeVo.XSettings.Rule;
using SeldeVo;
using SeldeVo.XSettings.Setting;
using System.Windows;
using Norberio.Core.Scanner.Extensions;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum TxtExportFormat
  {
    /// <summary>
    /// Values are explicit, so reordering members keeps each format's number. None is zero and
    /// therefore the default.
    /// </summary>
    None = 0,
    Norberio = 1,
    WorkBench = 2
  }
}
