/*
 * Stacks two tick-snapping sliders that share one range and one step. Each property forwards to
 * one slider or to both. Every change made by code passes through Set, which raises _setting so
 * that OnSlider_ValueChanged drops the sliders' events. Only a user's drag reaches listeners.
 */
using System;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MRK920.ScanControl
{
    /// <summary>
    /// One range of a MultiRange: two sliders over Minimum..Maximum, in steps of Step, set the
    /// range's lower and upper end; a user's move raises ValueChangedEvent.
    /// </summary>
    internal class RangeControl : UserControl
    {
        private readonly Slider _lower = new Slider { IsSnapToTickEnabled = true };
        private readonly Slider _upper = new Slider { IsSnapToTickEnabled = true };
        /// <summary>
        /// True only while Set runs its action.
        /// </summary>
        private bool _setting;

        public event EventHandler ValueChangedEvent;

        public RangeControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(_lower);
            panel.Children.Add(_upper);
            Content = panel;
            _lower.ValueChanged += OnSlider_ValueChanged;
            _upper.ValueChanged += OnSlider_ValueChanged;
        }

        public double Minimum
        {
            get { return _lower.Minimum; }
            // Both sliders always get the same Minimum and Maximum, so the lower and upper values
            // are read on one scale.
            set { Set(() => { _lower.Minimum = value; _upper.Minimum = value; }); }
        }

        public double Maximum
        {
            get { return _lower.Maximum; }
            set { Set(() => { _lower.Maximum = value; _upper.Maximum = value; }); }
        }

        public double LowerValue
        {
            get { return _lower.Value; }
            set { Set(() => _lower.Value = value); }
        }

        public double UpperValue
        {
            get { return _upper.Value; }
            set { Set(() => _upper.Value = value); }
        }

        public double Step
        {
            get { return _lower.TickFrequency; }
            set { _lower.TickFrequency = value; _upper.TickFrequency = value; }
        }

        /// <summary>
        /// Values set by code raise no event.
        /// </summary>
        private void Set(Action set)
        {
            // WPF coerces a slider's Value into its new range, and the ValueChanged events this
            // raises fire inside set(), so they are suppressed as well.
            _setting = true;
            set();
            _setting = false;
        }

        private void OnSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Listeners get no values; they read LowerValue and UpperValue themselves.
            if (!_setting)
                ValueChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
