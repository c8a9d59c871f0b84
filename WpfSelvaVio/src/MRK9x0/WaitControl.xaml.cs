/*
 * Wait indicator that spins a ring of nine ellipses: positions are set once on load, then a 75 ms
 * dispatcher timer turns the ring a tenth of a turn per tick while the whole application shows the
 * wait cursor. Automatic mode ties running to visibility, and unloading always stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Logica di interazione per WaitControl.xaml
    /// </summary>
    public partial class WaitControl : UserControl
    {
        DispatcherTimer animationTimer;
        bool _Automatic = false;  
        public WaitControl(bool Automatic = true)
        {
            InitializeComponent();
            animationTimer = new DispatcherTimer(DispatcherPriority.ContextIdle, this.Dispatcher);
            animationTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            _Automatic = Automatic;
        }

        /// <summary>
        /// Gives XAML a parameterless constructor; new WaitControl() binds here by overload
        /// resolution and chains to automatic mode.
        /// </summary>
        public WaitControl()
            : this(true)
        {
        }

        public void Start()
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;  
            // Subscribes on every call, so a repeated Start without Stop speeds up the spin; keep
            // calls paired.
            animationTimer.Tick += new EventHandler(HandleAnimationTick);
            animationTimer.Start();
        }
        
        public void Stop()
        {
            animationTimer.Stop();
            // Clearing the override restores normal cursor handling for every element.
            System.Windows.Input.Mouse.OverrideCursor = null;
            // Removal matches by method and instance, so the fresh delegate still detaches one
            // subscription.
            animationTimer.Tick -= new EventHandler(HandleAnimationTick);
        }

        public void SetText(string sText)
        {
            lblText.Content = sText;
        }
        private void HandleAnimationTick(object sender, EventArgs e)
        {
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 36) % 360;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            const double offset = Math.PI;
            // Ten 36° slots starting at π, of which nine are filled; slot 3 gives Left
            // 50+sin(π+1.885)·50 ≈ 2.4 and Top 50+cos(π+1.885)·50 ≈ 65.5.
            const double step = Math.PI*2 / 10.0;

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
            // NewValue is the new IsVisible; in manual mode the caller must call Start and Stop
            // itself.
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
