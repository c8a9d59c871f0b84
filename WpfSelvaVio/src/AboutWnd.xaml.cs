using System.Windows;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Shows the program's name and version.
    /// </summary>
    public partial class AboutWnd : Window
    {
        public AboutWnd()
        {
            InitializeComponent();
            txtVersion.Text = "SelvaVio " + Const.APP_VER;
        }
    }
}
