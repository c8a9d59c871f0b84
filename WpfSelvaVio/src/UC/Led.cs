/*
 * Draws a round lamp as this control's single visual child, an ellipse filled with a solid brush
 * of the ColorOn dependency property, which a change callback replaces; layout fills the available
 * size, or 16 on an unbounded side.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Wpf_SelvaVio.UC
{
    /// <summary>
    /// Round indicator lamp; ColorOn is the colour it shows.
    /// </summary>
    public class Led : Control
    {
        public static readonly DependencyProperty ColorOnProperty = DependencyProperty.Register(
            nameof(ColorOn), typeof(Color), typeof(Led), new PropertyMetadata(Colors.DarkGray, OnColorOnChanged));

        private readonly Ellipse _lamp = new Ellipse { Stroke = Brushes.DimGray, StrokeThickness = 1 };

        public Led()
        {
            AddVisualChild(_lamp);
            // The change callback does not run for the DarkGray default, so the initial fill is
            // set here.
            _lamp.Fill = new SolidColorBrush(ColorOn);
        }

        public Color ColorOn
        {
            get { return (Color)GetValue(ColorOnProperty); }
            set { SetValue(ColorOnProperty, value); }
        }

        private static void OnColorOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Led)d)._lamp.Fill = new SolidColorBrush((Color)e.NewValue);
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// The index is ignored because there is only one child.
        /// </summary>
        protected override Visual GetVisualChild(int index) => _lamp;

        protected override Size MeasureOverride(Size constraint)
        {
            _lamp.Measure(constraint);
            // A 40-wide constraint with infinite height, as in a vertical StackPanel, yields 40 by
            // 16.
            return new Size(double.IsInfinity(constraint.Width) ? 16 : constraint.Width, double.IsInfinity(constraint.Height) ? 16 : constraint.Height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // A non-square size stretches the ellipse into an oval.
            _lamp.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
