using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Wpf_SelvaVio.Intermodulation.ViewModels
{
    /// <summary>
    /// Base of the chart managers of the intermodulation screen.
    /// </summary>
    public abstract class ChartManagerBase : ReactiveObject, IChartManager
    {
        [Reactive]
        public double TvChannelsOpacity { get; protected set; }
        public abstract void SetCurveColor(Color color);
        public abstract void SetXAxisVisibleRange(double min, double max);

        /// <summary>
        /// Applies the range as a new one, so the chart takes a range changed in place.
        /// </summary>
        protected void SetNewVisibleXRange(double min, double max)
        {
            SetXAxisVisibleRange(min, max);
        }
    }
}
