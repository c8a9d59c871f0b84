// Stand-in for SciChart (Abt.Controls.SciChart), written for this project: what a chart surface
// offers to modifiers and series, the mouse arguments given to modifiers, and the viewport manager
// interface.
using System.Collections.ObjectModel;
using System.Windows;
using Abt.Controls.SciChart.Model;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.ChartModifiers;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart
{
    public interface ISciChartSurface
    {
        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
        AxisCollection XAxes { get; }
        AxisCollection YAxes { get; }
        IAxis YAxis { get; }
        ChartModifierSurface ModifierSurface { get; }

        void ZoomExtents();
    }

    public interface IViewportManager
    {
    }

    public class ModifierMouseArgs
    {
        public ModifierMouseArgs(Point mousePoint, MouseButtons mouseButtons)
        {
            MousePoint = mousePoint;
            MouseButtons = mouseButtons;
        }

        /// <summary>
        /// Mouse position relative to the surface's modifier surface.
        /// </summary>
        public Point MousePoint { get; }
        public MouseButtons MouseButtons { get; }
    }
}
