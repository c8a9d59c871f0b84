// Stand-in for MahApps.Metro written for this project: only what WpfSelvaVio (043) uses.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// What typed text may hold: whole numbers only, or numbers with decimals.
    /// </summary>
    public enum NumericInput
    {
        Numbers,
        Decimal
    }

    /// <summary>
    /// A text box with up and down buttons. Value is kept inside Minimum..Maximum, each button
    /// steps it by Interval, and the text shows it through StringFormat. Typed text is read on
    /// Enter or when the box loses focus; text holding no number puts the shown value back.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            nameof(Interval), typeof(double), typeof(NumericUpDown), new PropertyMetadata(1.0));

        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            nameof(StringFormat), typeof(string), typeof(NumericUpDown), new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown)d).ShowValue()));

        public static readonly DependencyProperty NumericInputModeProperty = DependencyProperty.Register(
            nameof(NumericInputMode), typeof(NumericInput), typeof(NumericUpDown), new PropertyMetadata(NumericInput.Decimal));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        private static readonly Regex NumberPattern = new Regex(@"[-+]?\d+([.,]\d+)?");

        private readonly TextBox _text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            // The box's own style sets its Foreground, so the control's colour is bound onto it.
            _text.SetBinding(Control.ForegroundProperty, new Binding(nameof(Foreground)) { Source = this });
            _text.LostKeyboardFocus += (s, e) => ReadText();
            _text.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };

            var up = new RepeatButton { Content = "▲", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            var down = new RepeatButton { Content = "▼", FontSize = 7, Padding = new Thickness(3, 0, 3, 0) };
            up.Click += (s, e) => Value = (Value ?? 0) + Interval;
            down.Click += (s, e) => Value = (Value ?? 0) - Interval;

            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(_text);
            Content = panel;
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        /// <summary>
        /// A composite format such as "{0:F1} V" (a leading "{}" is dropped) or a plain number
        /// format such as "F1".
        /// </summary>
        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        /// <summary>
        /// With Numbers, typed text is rounded to a whole number.
        /// </summary>
        public NumericInput NumericInputMode
        {
            get => (NumericInput)GetValue(NumericInputModeProperty);
            set => SetValue(NumericInputModeProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var c = (NumericUpDown)d;
            var v = (double?)baseValue;
            return v.HasValue ? Math.Max(c.Minimum, Math.Min(c.Maximum, v.Value)) : v;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = (NumericUpDown)d;
            c.ShowValue();
            c.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private void ShowValue()
        {
            var v = Value;
            var format = StringFormat ?? string.Empty;
            if (!v.HasValue)
                _text.Text = string.Empty;
            else if (format.Contains("{"))
                _text.Text = string.Format(CultureInfo.CurrentCulture, format.Replace("{}", ""), v.Value);
            else
                _text.Text = v.Value.ToString(format, CultureInfo.CurrentCulture);
        }

        private void ReadText()
        {
            var m = NumberPattern.Match(_text.Text);
            if (m.Success && (double.TryParse(m.Value, NumberStyles.Float, CultureInfo.CurrentCulture, out var typed)
                              || double.TryParse(m.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out typed)))
                Value = NumericInputMode == NumericInput.Numbers ? Math.Round(typed) : typed;
            // The value may be unchanged or clamped, so the text is always redrawn from it.
            ShowValue();
        }
    }
}
