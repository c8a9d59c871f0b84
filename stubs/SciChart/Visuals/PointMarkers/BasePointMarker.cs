// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.PointMarkers), written for this project: the
// point marker base type; WpfSelvaVio imports this namespace but sets no marker.
using System.Windows;

namespace Abt.Controls.SciChart.Visuals.PointMarkers
{
    public abstract class BasePointMarker : FrameworkElement
    {
    }
}
