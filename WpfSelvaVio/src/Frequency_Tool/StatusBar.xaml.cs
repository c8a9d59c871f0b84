/*
 * User control that shows a progress bar and an info text, exposed as four plain properties. Each
 * getter and setter reads or writes the inner control directly, so the control stores no state of
 * its own.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Wpf_SelvaVio.Frequency_Tool
{
    /// <summary>
    /// Interaction logic for StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public double Value
        {
            get { return _prgBar.Value; }
            set { _prgBar.Value = value; }
        }

        public string Text
        {
            get { return _info.Text; }
            set { _info.Text = value; }
        }
        /// <summary>
        /// BackGround sets the bar's fill, which is its Foreground brush, and not the control's own
        /// background.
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
