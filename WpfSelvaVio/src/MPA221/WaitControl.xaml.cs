/*
 * Spinner-style wait indicator: on load nine ellipses are placed on a circle, and while it runs a
 * dispatcher timer turns the spinner 36 degrees every 75 ms and the whole application shows the
 * wait cursor. In automatic mode visibility changes start and stop it, and unloading always stops
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Wpf_SelvaVio.MPA221
{
    /// <summary>
    /// Logica di interazione per WaitControl.xaml
    /// </summary>
    public partial class WaitControl : UserControl
    {
        DispatcherTimer animationTimer;
        bool _Automatic = false;

        public WaitControl(bool Automatic= true)
        {
            InitializeComponent();
            // ContextIdle priority runs ticks on the UI thread after input and rendering work.
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            _Automatic = Automatic;
        }

        public void Start()
        {


            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Each Start adds one more Tick subscription, so two Starts without a Stop turn the
            // spinner twice per tick; calls must be paired.
            animationTimer.Tick += new EventHandler(HandleAnimationTick);
            animationTimer.Start();
        }

        public void Stop()
        {
            animationTimer.Stop();

            System.Windows.Input.Mouse.OverrideCursor = null;

            // A new delegate for the same method and instance compares equal, so this removes one
            // earlier subscription.
            animationTimer.Tick -= new EventHandler(HandleAnimationTick);
        }

        public void SetText(string sText)
        {
            lblText.Content = sText;
        }
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            // 36 degrees is one tenth of a turn, matching the 2π/10 slot spacing below; the modulo
            // keeps the angle below 360.
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double offset = Math.PI;
            const double step = Math.PI * 2 / 10.0;

            // Slot 0 at angle π gives Left 50+sin(π)·50 = 50 and Top 50+cos(π)·50 = 0, the top of
            // a radius-50 circle centred on (50, 50); nine of the ten slots are used.
            SetPosition(C0, offset, 0, step);
            SetPosition(C1, offset, 1, step);
            SetPosition(C2, offset, 2, step);
            SetPosition(C3, offset, 3, step);
            SetPosition(C4, offset, 4, step);
            SetPosition(C5, offset, 5, step);
            SetPosition(C6, offset, 6, step);
            SetPosition(C7, offset, 7, step);
            SetPosition(C8, offset, 8, step);
        }

        void SetPosition(System.Windows.Shapes.Ellipse ellipse, double offset, double posOffSet, double step)
        {
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(offset + (posOffSet * step)) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(offset + (posOffSet * step)) * 50);
        }

        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;
            if (_Automatic)
            {
                if (isVisible)
                    Start();
                else
                    Stop();
            }
        }
    }
}
