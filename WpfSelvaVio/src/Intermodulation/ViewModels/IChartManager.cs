/*
 * Declares the chart contract: TV channel opacity, curve color and visible X axis range.
 */
using System.Windows.Media;
using ReactiveUI.Fody.Helpers;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
  public interface IChartManager
  {
    [Reactive]
    double TvChannelsOpacity { get; }
    void SetCurveColor(Color color);
    void SetXAxisVisibleRange(double min, double max);
  }

}
