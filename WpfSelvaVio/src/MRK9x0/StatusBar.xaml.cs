/*
 * Status strip whose properties pass straight through to a progress bar and a text element,
 * keeping no state of their own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.MRK9x0
{
    /// <summary>
    /// Logica di interazione per StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public double Value
        {
            get { return _prgBar.Value; }
            // The bar coerces the value into its own Minimum–Maximum range.
            set { _prgBar.Value = value; }
        }

        public string Text
        {
            get { return _info.Text; }
            set { _info.Text = value; }
        }

        /// <summary>
        /// Sets the bar's fill (Foreground), not the control's background.
        /// </summary>
        public Brush BackGround
        {
            get { return _prgBar.Foreground; }
            set { _prgBar.Foreground = value; }
        }

        public Brush TextColor
        {
            get { return _info.Foreground; }
            set { _info.Foreground = value; }
        }

        public StatusBar()
        {
            InitializeComponent();
        }
    }
}
