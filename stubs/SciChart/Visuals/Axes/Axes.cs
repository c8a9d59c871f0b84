// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.Axes), written for this project: numeric and
// logarithmic axes holding their visible range, limits, formatting and providers.
using System;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.Numerics.CoordinateCalculators;
using Abt.Controls.SciChart.Visuals.Axes.LabelProviders;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public enum AutoRange
    {
        Once,
        Always,
        Never
    }

    public enum AxisAlignment
    {
        Default,
        Left,
        Right,
        Top,
        Bottom
    }

    public interface IAxisParams
    {
        IRange VisibleRange { get; set; }
    }

    public interface IAxis : IAxisParams
    {
        string Id { get; set; }
        IRange VisibleRangeLimit { get; set; }
        AutoRange AutoRange { get; set; }
        string TextFormatting { get; set; }
        ILabelProvider LabelProvider { get; set; }

        event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();
        void AnimateVisibleRangeTo(IRange to, TimeSpan duration);
    }

    public abstract class AxisBase : Control, IAxis
    {
        public const string DefaultAxisId = "DefaultAxisId";

        private IRange _visibleRange;
        private ILabelProvider _labelProvider;

        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public string Id { get; set; } = DefaultAxisId;
        public string AxisTitle { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public string TextFormatting { get; set; }
        public string CursorTextFormatting { get; set; }
        public bool DrawMajorGridLines { get; set; } = true;
        public bool DrawMinorGridLines { get; set; } = true;
        public bool DrawMajorTicks { get; set; } = true;
        public bool DrawMinorTicks { get; set; } = true;
        public bool DrawLabels { get; set; } = true;
        public bool AutoAlignVisibleRange { get; set; }
        public bool AutoTicks { get; set; } = true;
        public ScientificNotation ScientificNotation { get; set; }
        public AutoRange AutoRange { get; set; } = AutoRange.Once;
        public IRange VisibleRangeLimit { get; set; }
        public ITickProvider TickProvider { get; set; } = new NumericTickProvider();

        /// <summary>
        /// Set by the surface that holds the axis in its XAxes or YAxes.
        /// </summary>
        public bool IsXAxis { get; internal set; }
        internal ISciChartSurface ParentSurface { get; set; }

        /// <summary>
        /// Null until a range is given. Setting a different range raises VisibleRangeChanged.
        /// </summary>
        public IRange VisibleRange
        {
            get { return _visibleRange; }
            set
            {
                if (ReferenceEquals(_visibleRange, value))
                    return;
                var old = _visibleRange;
                _visibleRange = value;
                VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(old, value));
            }
        }

        public ILabelProvider LabelProvider
        {
            get { return _labelProvider; }
            set
            {
                _labelProvider = value;
                _labelProvider?.Init(this);
            }
        }

        /// <summary>
        /// The range is set at once; nothing is drawn, so there is nothing to animate.
        /// </summary>
        public void AnimateVisibleRangeTo(IRange to, TimeSpan duration)
        {
            VisibleRange = to;
        }

        /// <summary>
        /// Calculator for the current visible range over the surface's plot area (the axis's own
        /// size when it is on no surface).
        /// </summary>
        public ICoordinateCalculator<double> GetCurrentCoordinateCalculator()
        {
            FrameworkElement area = ParentSurface?.ModifierSurface;
            double size = IsXAxis
                ? (area != null ? area.ActualWidth : ActualWidth)
                : (area != null ? area.ActualHeight : ActualHeight);
            double min = VisibleRange != null ? Convert.ToDouble(VisibleRange.Min) : 0;
            double max = VisibleRange != null ? Convert.ToDouble(VisibleRange.Max) : 10;
            return new AxisCoordinateCalculator(min, max, size, !IsXAxis, LogBase);
        }

        internal virtual double LogBase => 0;
    }

    public class NumericAxis : AxisBase
    {
    }

    public class LogarithmicNumericAxis : NumericAxis
    {
        public double LogarithmicBase { get; set; } = 10;

        internal override double LogBase => LogarithmicBase;
    }
}
