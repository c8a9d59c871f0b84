/*
 * Lists text export formats with explicit values 0–2; None = 0 is the default.
 */
using Wpf_SelvaVio.Intermodulation.ViewModels;
using ReactiveUI.Fody.Helpers;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SeldeVo;
using System.Windows;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum TxtExportFormat
  {
    None = 0,
    Norberio = 1,
    WorkBench = 2
  }
}
