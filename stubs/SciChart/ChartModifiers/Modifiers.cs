// Stand-in for SciChart (Abt.Controls.SciChart.ChartModifiers), written for this project: chart
// modifiers that a surface hands its mouse actions to, with rubber-band and zoom-extents zooming.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using Abt.Controls.SciChart.Utility.Mouse;

namespace Abt.Controls.SciChart.ChartModifiers
{
    public interface IChartModifier : IReceiveMouseEvents
    {
        ISciChartSurface ParentSurface { get; set; }
    }

    public abstract class ChartModifierBase : FrameworkElement, IChartModifier
    {
        public virtual ISciChartSurface ParentSurface { get; set; }

        public virtual void OnModifierMouseDown(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseMove(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }
    }

    /// <summary>
    /// Passes each mouse action to its enabled child modifiers in order, and gives them its
    /// surface.
    /// </summary>
    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers.CollectionChanged += OnChildModifiersChanged;
        }

        public ObservableCollection<IChartModifier> ChildModifiers { get; } = new ObservableCollection<IChartModifier>();

        public override ISciChartSurface ParentSurface
        {
            get { return base.ParentSurface; }
            set
            {
                base.ParentSurface = value;
                foreach (var child in ChildModifiers)
                    child.ParentSurface = value;
            }
        }

        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            ForEachEnabled(m => m.OnModifierMouseDown(e));
        }

        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            ForEachEnabled(m => m.OnModifierMouseMove(e));
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            ForEachEnabled(m => m.OnModifierMouseUp(e));
        }

        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            ForEachEnabled(m => m.OnModifierDoubleClick(e));
        }

        private void ForEachEnabled(Action<IChartModifier> action)
        {
            foreach (var child in ChildModifiers)
            {
                if (child.IsEnabled)
                    action(child);
            }
        }

        private void OnChildModifiersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;
            foreach (IChartModifier child in e.NewItems)
                child.ParentSurface = base.ParentSurface;
        }
    }

    /// <summary>
    /// Dragging with the left button zooms all X and Y axes to the dragged rectangle. Drags of
    /// less than MinDragSensitivity pixels on either side are ignored.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public const double MinDragSensitivity = 10;

        private Point? _start;

        /// <summary>
        /// This stub reacts only to mouse down and mouse up and draws nothing while the mouse is
        /// dragged, unlike SciChart, whose rubber-band modifier shows the selection rectangle as
        /// the mouse moves.
        /// </summary>
        public override void OnModifierMouseDown(ModifierMouseArgs e)
        {
            if (e.MouseButtons == MouseButtons.Left)
                _start = e.MousePoint;
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            if (_start == null || ParentSurface == null)
                return;
            Point start = _start.Value;
            Point end = e.MousePoint;
            _start = null;
            if (Math.Abs(end.X - start.X) < MinDragSensitivity || Math.Abs(end.Y - start.Y) < MinDragSensitivity)
                return;

            foreach (var axis in ParentSurface.XAxes)
            {
                var calc = axis.GetCurrentCoordinateCalculator();
                double a = calc.GetDataValue(start.X), b = calc.GetDataValue(end.X);
                axis.VisibleRange = new DoubleRange(Math.Min(a, b), Math.Max(a, b));
            }
            foreach (var axis in ParentSurface.YAxes)
            {
                var calc = axis.GetCurrentCoordinateCalculator();
                double a = calc.GetDataValue(start.Y), b = calc.GetDataValue(end.Y);
                axis.VisibleRange = new DoubleRange(Math.Min(a, b), Math.Max(a, b));
            }
        }
    }

    /// <summary>
    /// A double click zooms the surface to the extents of its data.
    /// </summary>
    public class ZoomExtentsModifier : ChartModifierBase
    {
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            ParentSurface?.ZoomExtents();
        }
    }
}
