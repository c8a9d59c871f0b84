/*
 * A status bar made of a progress element and a text line. Its properties read and write those
 * named child elements directly and keep no state of their own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using MahApps.Metro.Controls;
using static SeldeVo.WDevice;

namespace Wpf_SelvaVio.MRK920
{
    /// <summary>
    /// Logica di interazione per StatusBar.xaml
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public double Value
        {
            get { return _prgBar.Value; }
            set { _prgBar.Value = value; }
        }
     
        public StatusBar()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return _info.Text;
            }

            set
            {
                _info.Text = value;
            }
        }

        /// <summary>
        /// BackGround maps to the progress element's Foreground brush, not its Background.
        /// TextColor sets the brush of the text line.
        /// </summary>
        public System.Windows.Media.Brush BackGround
        {
            get { return _prgBar.Foreground; }
            set { _prgBar.Foreground = value; }
        }

        public System.Windows.Media.Brush TextColor
        {
            get { return _info.Foreground; }
            set { _info.Foreground = value; }
        }
    }
}
