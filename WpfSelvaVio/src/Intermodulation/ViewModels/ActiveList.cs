/*
 * Names the active list; None is the zero default.
 */
using Wpf_SelvaVio.Intermodulation.Models;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public enum ActiveList
  {
    None,
    Imposed,
    Avoided
  }
}
