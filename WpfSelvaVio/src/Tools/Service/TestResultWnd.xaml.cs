/*
 * Shows a PASS or FAIL result that closes itself after 10 seconds. The user can close it sooner
 * with Return, Escape or a left mouse click. Every early close goes through AutoClose, which also
 * stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Wpf_SelvaVio.Tools.Service
{
    /// <summary>
    /// Interaction logic for TestResultWnd.xaml
    /// </summary>
    public partial class TestResultWnd : Window
    {
        private DispatcherTimer _tmrAutoClose;

        public TestResultWnd()
        {
            InitializeComponent();

            // The timer starts in the constructor, so the 10-second countdown begins when the
            // window is created, not when it is shown.
            _tmrAutoClose = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(10)
            };
            _tmrAutoClose.Tick += TmrAutoClose_Tick;
            _tmrAutoClose.Start();
        }

        private void TmrAutoClose_Tick(object sender, EventArgs e)
        {
            AutoClose();
        }
        private void AutoClose()
        {
            // Stopping the timer first prevents another Tick from calling Close again after an
            // early close.
            _tmrAutoClose.Stop();
            Close();
        }

        public bool TestResult
        {
            // The property is write-only: true shows a green background with PASS, and false shows
            // red with FAIL.
            set
            {
                if (value)
                {
                    gridMain.Background = Brushes.Green;
                    txtResult.Text = "PASS";
                }
                else
                {
                    gridMain.Background = Brushes.Red;
                    txtResult.Text = "FAIL";
                }
            }
        }

        private void GridMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                default:
                    break;

                case Key.Return:
                case Key.Escape:
                    AutoClose();
                    break;
            }
            // Every key press is marked handled, so keys other than Return and Escape reach no
            // other control in the window.
            e.Handled = true;
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AutoClose();
            e.Handled = true;
        }
    }
}
