// Stand-in for SciChart (Abt.Controls.SciChart.Visuals), written for this project: the chart surface
// holding its axes, series, annotations and modifier, and handing mouse actions to the modifier.
// Nothing is drawn beyond WPF's own.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Model;
using Abt.Controls.SciChart.Services.Interfaces;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.ChartModifiers;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals
{
    public class SciChartSurface : ContentControl, ISciChartSurface
    {
        private IChartModifier _chartModifier;
        private int _suspendCount;

        public event EventHandler Rendered;

        public SciChartSurface()
        {
            XAxes.CollectionChanged += (s, e) => AttachAxes(e, true);
            YAxes.CollectionChanged += (s, e) => AttachAxes(e, false);
            RenderableSeries.CollectionChanged += OnRenderableSeriesChanged;

            var plotArea = new Grid();
            plotArea.Children.Add(GridLinesPanel);
            plotArea.Children.Add(ModifierSurface);
            Content = plotArea;
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();
        public AxisCollection XAxes { get; } = new AxisCollection();
        public AxisCollection YAxes { get; } = new AxisCollection();
        public AnnotationCollection Annotations { get; set; } = new AnnotationCollection();
        public GridLinesPanel GridLinesPanel { get; } = new GridLinesPanel();
        public ChartModifierSurface ModifierSurface { get; } = new ChartModifierSurface();

        /// <summary>
        /// The first X axis; setting it replaces the first one, or adds it when there is none.
        /// </summary>
        public IAxis XAxis
        {
            get { return XAxes.FirstOrDefault(); }
            set { SetFirst(XAxes, value); }
        }

        public IAxis YAxis
        {
            get { return YAxes.FirstOrDefault(); }
            set { SetFirst(YAxes, value); }
        }

        public IChartModifier ChartModifier
        {
            get { return _chartModifier; }
            set
            {
                if (_chartModifier != null)
                    _chartModifier.ParentSurface = null;
                _chartModifier = value;
                if (_chartModifier != null)
                    _chartModifier.ParentSurface = this;
            }
        }

        /// <summary>
        /// Redraws once when the outermost suspension ends.
        /// </summary>
        public IUpdateSuspender SuspendUpdates()
        {
            // Nothing is held back while suspended in this stub, since nothing is drawn; the count
            // only decides when InvalidateVisual runs, unlike SciChart, which defers its chart
            // redraw until the outermost suspender is disposed.
            _suspendCount++;
            return new UpdateSuspender(() =>
            {
                if (--_suspendCount == 0)
                    InvalidateVisual();
            });
        }

        /// <summary>
        /// Sets each axis to the extents of the visible series' data on it. Axes without data keep
        /// their range.
        /// </summary>
        public void ZoomExtents()
        {
            foreach (var axis in XAxes)
            {
                var range = GetExtents(axis, true);
                if (range != null)
                    axis.VisibleRange = range;
            }
            foreach (var axis in YAxes)
            {
                var range = GetExtents(axis, false);
                if (range != null)
                    axis.VisibleRange = range;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Rendered?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var args = CreateArgs(e, ToButtons(e.ChangedButton));
            if (e.ClickCount == 2)
                SendToModifier(m => m.OnModifierDoubleClick(args));
            else
                SendToModifier(m => m.OnModifierMouseDown(args));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var buttons = e.LeftButton == MouseButtonState.Pressed ? MouseButtons.Left
                : e.RightButton == MouseButtonState.Pressed ? MouseButtons.Right
                : e.MiddleButton == MouseButtonState.Pressed ? MouseButtons.Middle
                : MouseButtons.None;
            SendToModifier(m => m.OnModifierMouseMove(CreateArgs(e, buttons)));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            SendToModifier(m => m.OnModifierMouseUp(CreateArgs(e, ToButtons(e.ChangedButton))));
        }

        private ModifierMouseArgs CreateArgs(MouseEventArgs e, MouseButtons buttons)
        {
            return new ModifierMouseArgs(e.GetPosition(ModifierSurface), buttons);
        }

        private void SendToModifier(Action<IChartModifier> action)
        {
            if (_chartModifier != null && _chartModifier.IsEnabled)
                action(_chartModifier);
        }

        private static MouseButtons ToButtons(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left: return MouseButtons.Left;
                case MouseButton.Right: return MouseButtons.Right;
                case MouseButton.Middle: return MouseButtons.Middle;
                default: return MouseButtons.None;
            }
        }

        private IRange GetExtents(IAxis axis, bool isXAxis)
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (var series in RenderableSeries)
            {
                if (!series.IsVisible || series.DataSeries == null)
                    continue;
                var seriesAxis = isXAxis ? XAxes.GetAxisById(series.XAxisId) : YAxes.GetAxisById(series.YAxisId);
                var range = isXAxis ? series.DataSeries.XRange : series.DataSeries.YRange;
                if (seriesAxis != axis || range == null)
                    continue;
                min = Math.Min(min, Convert.ToDouble(range.Min));
                max = Math.Max(max, Convert.ToDouble(range.Max));
            }
            return min <= max ? new DoubleRange(min, max) : null;
        }

        private static void SetFirst(AxisCollection axes, IAxis axis)
        {
            if (axes.Count == 0)
                axes.Add(axis);
            else
                axes[0] = axis;
        }

        private void AttachAxes(NotifyCollectionChangedEventArgs e, bool isXAxis)
        {
            if (e.NewItems == null)
                return;
            foreach (var axis in e.NewItems.OfType<AxisBase>())
            {
                axis.IsXAxis = isXAxis;
                axis.ParentSurface = this;
            }
        }

        private void OnRenderableSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var series in e.OldItems.OfType<BaseRenderableSeries>())
                    series.ParentSurface = null;
            }
            if (e.NewItems != null)
            {
                foreach (var series in e.NewItems.OfType<BaseRenderableSeries>())
                    series.ParentSurface = this;
            }
        }
    }

    /// <summary>
    /// The layer behind the plot area where grid lines would be; mouse positions for hit tests
    /// are taken relative to it.
    /// </summary>
    public class GridLinesPanel : Canvas
    {
    }

    /// <summary>
    /// A scrollbar bound to an axis; it holds the axis only.
    /// </summary>
    public class SciChartScrollbar : Control
    {
        /// <summary>
        /// Moving this scrollbar never changes the axis here, unlike SciChart, where dragging the
        /// scrollbar's thumb pans the axis's visible range.
        /// </summary>
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(
            nameof(Axis), typeof(IAxis), typeof(SciChartScrollbar), new PropertyMetadata(null));

        public IAxis Axis
        {
            get { return (IAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }
    }
}
