/*
 * Sets how solutions are deleted: none, KeepLocked, or all.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum SolutionDeleteMode
  {
    None,
    KeepLocked,
    All
  }
}
