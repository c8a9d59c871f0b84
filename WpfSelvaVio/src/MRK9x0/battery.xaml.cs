/*
 * Shows a level as a colored progress bar with a text label: green above 25, yellow from 25 down
 * to 13 and red at 12 or below, with "-" text forcing green. A DispatcherTimer ticking every 500
 * ms makes the control blink while it is not green by switching LayoutRoot between Visible and
 * Collapsed, on every tick for red and every second tick for yellow. SetValue picks the color and
 * blink rate, Start and Stop attach and detach the tick handler, and visibility changes and
 * unloading call them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Wpf_SelvaVio.MRK9x0
{
    public partial class Battery : UserControl
    {
        /// <summary>
        /// ContextIdle priority lets ticks run only after higher-priority dispatcher work, so
        /// blinking gives way to layout and input.
        /// </summary>
        readonly DispatcherTimer _animationTimer;
        private Color ProgressForeBrushColor = Colors.Green;
        private SolidColorBrush ProgressForeBrush;
        private Color _green = Colors.Green;
        private Color _yellow = Colors.Yellow;
        private Color _red = Colors.Red;
        /// <summary>
        /// Counts ticks since the last blink step; a step happens when it reaches _timer_interval,
        /// which is 1 for red and 2 for yellow.
        /// </summary>
        private int _timer_cnt = 0;
        private int _timer_interval = 2;
        /// <summary>
        /// Both thresholds are compared with &lt;=, so 25 is already yellow and 12 already red.
        /// </summary>
        private int _yellow_value = 25;
        private int _red_value = 12;
        public Battery()
        {
            InitializeComponent();
            _animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            _animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            _green = System.Windows.Media.Color.FromArgb(255, 0, 200, 0);
            _yellow = System.Windows.Media.Color.FromArgb(255, 200, 200, 0);
            _red = System.Windows.Media.Color.FromArgb(255, 200, 0, 0);

            ProgressForeBrushColor = _green;
            ProgressForeBrush = new SolidColorBrush(ProgressForeBrushColor);
        }
        public void SetMinimum(int Minimum)
        {
            m_ProgressValue.Minimum = Minimum;
        }
        public void SetMaximum(int Maximum)
        {
            m_ProgressValue.Maximum = Maximum;
        }
        public void SetValue(int Value, string sText)
        {
            m_ProgressValue.Value = Value;
            m_Text.Content = sText;

            // "-" turns the bar green and visible and returns before the thresholds are checked;
            // _timer_interval keeps its old value, which has no effect because green never blinks.
            if (sText == "-")
            {
                if (ProgressForeBrushColor != _green)
                {
                    ProgressForeBrushColor = _green;
                    ProgressForeBrush = new SolidColorBrush(ProgressForeBrushColor);
                    m_ProgressValue.Foreground = ProgressForeBrush;
                    LayoutRoot.Visibility = Visibility.Visible;
                }
                return;
            }
            // The test reads m_ProgressValue.Value, which the ProgressBar coerces into
            // Minimum..Maximum, so an out-of-range value is clamped first. SetValue(20, ...) lands
            // here and then in yellow with interval 2, so visibility flips once a second.
            if (m_ProgressValue.Value <= _yellow_value)
            {
                if (m_ProgressValue.Value <= _red_value)
                {
                    // A new brush is made only when the color changes, so repeated values in the
                    // same band leave the bar untouched.
                    if (ProgressForeBrushColor != _red)
                    {
                        ProgressForeBrushColor = _red;
                        ProgressForeBrush = new SolidColorBrush(ProgressForeBrushColor);
                        m_ProgressValue.Foreground = ProgressForeBrush;
                        _timer_interval = 1;
                    }
                }
                else
                {
                    if (ProgressForeBrushColor != _yellow)
                    {
                        ProgressForeBrushColor = _yellow;
                        ProgressForeBrush = new SolidColorBrush(ProgressForeBrushColor);
                        m_ProgressValue.Foreground = ProgressForeBrush;
                        _timer_interval = 2;
                    }
                }
            }
            else
            {
                if (ProgressForeBrushColor != _green)
                {
                    ProgressForeBrushColor = _green;
                    ProgressForeBrush = new SolidColorBrush(ProgressForeBrushColor);
                    m_ProgressValue.Foreground = ProgressForeBrush;
                    _timer_interval = 2;
                    // Returning to green makes the root visible again, because the tick handler
                    // stops switching it once the color is green and it might have been left
                    // collapsed mid-blink.
                    LayoutRoot.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Start and Stop must alternate: each Start adds one Tick subscription and each Stop
        /// removes one.
        /// </summary>
        public void Start()
        {
            // Hook up animation tick event handler
            _animationTimer.Tick += HandleAnimationTick;
            _animationTimer.Start();
        }
        public void Stop()
        {
            _animationTimer.Stop();
            _animationTimer.Tick -= HandleAnimationTick;
        }
        void HandleAnimationTick(object sender, EventArgs e)
        {
            _timer_cnt++;
            // With interval 2 the first tick only counts, and the second switches visibility and
            // resets the count; green leaves the count cycling without switching anything.
            if (_timer_cnt >= _timer_interval)
            {
                if (ProgressForeBrushColor != _green)
                {
                    if (LayoutRoot.Visibility == Visibility.Collapsed)
                    {
                        LayoutRoot.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LayoutRoot.Visibility = Visibility.Collapsed;
                    }

                }
                _timer_cnt = 0;
            }
        }
        void HandleLoaded(object sender, RoutedEventArgs e)
        {

        }
        void SetPosition(Ellipse ellipse, double offset, double posOffSet, double step)
        {
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + posOffSet * step) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + posOffSet * step) * 50);
        }
        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }
        /// <summary>
        /// Starts the blink timer when the control becomes visible and stops it when the control is
        /// hidden.
        /// </summary>
        void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (isVisible)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }
    }

}
