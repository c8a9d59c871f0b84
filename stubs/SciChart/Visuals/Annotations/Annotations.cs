// Stand-in for SciChart (Abt.Controls.SciChart.Visuals.Annotations), written for this project:
// annotations that hold their data coordinates, stroke and labels, and the collection a surface
// keeps them in. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        Relative,
        RelativeX,
        RelativeY
    }

    public enum LabelPlacement
    {
        Auto,
        Axis,
        Left,
        Right,
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    public enum HorizontalAnchorPoint
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAnchorPoint
    {
        Top,
        Center,
        Bottom
    }

    public interface IAnnotation
    {
        IComparable X1 { get; set; }
        IComparable X2 { get; set; }
        IComparable Y1 { get; set; }
        IComparable Y2 { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation>
    {
    }

    /// <summary>
    /// Raises PropertyChanged for each changed coordinate and then for PositionChanged, after
    /// the PositionChanged event.
    /// </summary>
    public abstract class AnnotationBase : ContentControl, IAnnotation, INotifyPropertyChanged
    {
        public static readonly DependencyProperty X1Property = RegisterCoordinate(nameof(X1));
        public static readonly DependencyProperty X2Property = RegisterCoordinate(nameof(X2));
        public static readonly DependencyProperty Y1Property = RegisterCoordinate(nameof(Y1));
        public static readonly DependencyProperty Y2Property = RegisterCoordinate(nameof(Y2));

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            nameof(IsHidden), typeof(bool), typeof(AnnotationBase), new PropertyMetadata(false));

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler PositionChanged;

        /// <summary>
        /// IsEditable, DragDirections and YDragStep are only stored in this stub, and no mouse
        /// action ever moves the annotation, unlike SciChart, where an editable annotation can be
        /// dragged to change its coordinates.
        /// </summary>
        public bool IsEditable { get; set; }
        public XyDirection DragDirections { get; set; } = XyDirection.XYDirection;
        public double YDragStep { get; set; }
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;

        public IComparable X1
        {
            get { return (IComparable)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public IComparable X2
        {
            get { return (IComparable)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public IComparable Y1
        {
            get { return (IComparable)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public IComparable Y2
        {
            get { return (IComparable)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static DependencyProperty RegisterCoordinate(string name)
        {
            return DependencyProperty.Register(name, typeof(IComparable), typeof(AnnotationBase),
                new PropertyMetadata(null, OnCoordinateChanged));
        }

        private static void OnCoordinateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var annotation = (AnnotationBase)d;
            annotation.OnPropertyChanged(e.Property.Name);
            annotation.PositionChanged?.Invoke(annotation, EventArgs.Empty);
            annotation.OnPropertyChanged(nameof(PositionChanged));
        }
    }

    public abstract class LineAnnotationBase : AnnotationBase
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(LineAnnotationBase), new PropertyMetadata(null));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness { get; set; } = 1;
    }

    /// <summary>
    /// Showing the label adds a default AnnotationLabel when the annotation has none.
    /// </summary>
    public abstract class LineAnnotationWithLabelsBase : LineAnnotationBase
    {
        public static readonly DependencyProperty LabelValueProperty = DependencyProperty.Register(
            nameof(LabelValue), typeof(object), typeof(LineAnnotationWithLabelsBase), new PropertyMetadata(null));

        private bool _showLabel;

        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();
        public LabelPlacement LabelPlacement { get; set; }
        public string LabelTextFormatting { get; set; }

        public object LabelValue
        {
            get { return GetValue(LabelValueProperty); }
            set { SetValue(LabelValueProperty, value); }
        }

        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                _showLabel = value;
                if (value && AnnotationLabels.Count == 0)
                    AnnotationLabels.Add(new AnnotationLabel());
            }
        }
    }

    public class VerticalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }

    public class HorizontalLineAnnotation : LineAnnotationWithLabelsBase
    {
    }

    public class BoxAnnotation : AnnotationBase
    {
    }

    public class TextAnnotation : AnnotationBase
    {
        public string Text { get; set; }
        public HorizontalAnchorPoint HorizontalAnchorPoint { get; set; }
        public VerticalAnchorPoint VerticalAnchorPoint { get; set; }
    }

    public class AnnotationLabel : Control
    {
        public string Text { get; set; }
    }
}
