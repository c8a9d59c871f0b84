// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.ChartModifiers), written for this project:
// the layer over the plot area that mouse positions for modifiers are taken from.
using System.Windows.Controls;
using System.Windows.Media;

namespace Abt.Controls.SciChart.Visuals.ChartModifiers
{
    public class ChartModifierSurface : Canvas
    {
        public ChartModifierSurface()
        {
            // A transparent background lets the layer receive the mouse.
            Background = Brushes.Transparent;
        }
    }
}
