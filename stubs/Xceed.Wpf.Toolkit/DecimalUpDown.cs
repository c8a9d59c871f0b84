// Stand-in for Xceed.Wpf.Toolkit, written for this project: a text box holding a decimal value kept
// between Minimum and Maximum, stepped by Increment with the Up and Down keys.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Value is clamped to Minimum..Maximum (either may be null). Typed text is taken when focus
    /// leaves or Enter is pressed; text that is not a number restores the current value.
    /// </summary>
    public class DecimalUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(decimal?), typeof(DecimalUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(decimal?), typeof(DecimalUpDown), new PropertyMetadata(decimal.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(decimal?), typeof(DecimalUpDown), new PropertyMetadata(decimal.MaxValue, OnLimitChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(decimal?), typeof(DecimalUpDown), new PropertyMetadata(1m));

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public decimal? Minimum
        {
            get { return (decimal?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public decimal? Maximum
        {
            get { return (decimal?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public decimal? Increment
        {
            get { return (decimal?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        /// <summary>
        /// The value changes only through the Up and Down keys and typed text in this stub, unlike
        /// Xceed.Wpf.Toolkit, which also shows spinner buttons.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                decimal step = (Increment ?? 1m) * (e.Key == Key.Up ? 1 : -1);
                Value = (Value ?? 0m) + step;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                CommitText();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            CommitText();
        }

        private void CommitText()
        {
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal typed))
                Value = typed;
            Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (DecimalUpDown)d;
            var value = (decimal?)baseValue;
            if (value == null)
                return null;
            if (upDown.Minimum != null && value < upDown.Minimum)
                return upDown.Minimum;
            if (upDown.Maximum != null && value > upDown.Maximum)
                return upDown.Maximum;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (DecimalUpDown)d;
            upDown.Text = ((decimal?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
