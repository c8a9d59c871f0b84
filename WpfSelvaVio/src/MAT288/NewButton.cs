using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Button whose State names its colour ("black", "green", "blue", "red" ...), shown as its
    /// background; an unknown name shows black.
    /// </summary>
    public class NewButton : Button
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(string), typeof(NewButton),
            new PropertyMetadata("black", OnStateChanged));

        public string State
        {
            get => (string)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Brush brush;
            try
            {
                brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)e.NewValue));
            }
            catch (FormatException)
            {
                brush = Brushes.Black;
            }
            ((NewButton)d).Background = brush;
        }
    }
}
