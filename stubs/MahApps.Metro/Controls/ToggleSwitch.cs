// Stand-in for MahApps.Metro written for this project: only what WpfSelvaVio (043) uses.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// An on/off switch drawn as a plain toggle button. A click flips IsOn; every change of IsOn,
    /// from a click or from code, raises Toggled.
    /// </summary>
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOnChanged));

        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(
            nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        public event RoutedEventHandler Toggled
        {
            add => AddHandler(ToggledEvent, value);
            remove => RemoveHandler(ToggledEvent, value);
        }

        protected override void OnToggle()
        {
            IsOn = !IsOn;
        }

        private static void OnIsOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var s = (ToggleSwitch)d;
            s.IsChecked = (bool)e.NewValue;
            s.RaiseEvent(new RoutedEventArgs(ToggledEvent, s));
        }
    }
}
