/*
 * Sets a two-unit choice for the scan Y axis and declares a delegate for a solution double-click.
 */
using System.Windows;
using Wpf_SelvaVio.Intermodulation.ViewModels;

namespace Wpf_SelvaVio.Intermodulation
{
  public enum ScanYAxis
  {
    dBuV,
    dBm
  }

  public delegate void SolutionDoubleClickedHandler(object sender, SolutionViewModel solution);
}
