/*
 * Defines a lamp control whose only state is Color, defaulting to new Color(), which is
 * transparent black.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.MAT244
{
    public class Led : Control
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(Led), new PropertyMetadata(new Color()));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        static Led()
        {
            // Makes WPF look up this type's theme style and template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Led), new FrameworkPropertyMetadata(typeof(Led)));
        }
    }
}
