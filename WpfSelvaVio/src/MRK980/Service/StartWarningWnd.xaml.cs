/*
 * Shows a warning window whose OK button closes it with DialogResult true, so a caller using
 * ShowDialog gets true back.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MRK980.Service
{
    /// <summary>
    /// Interaction logic for StartWarningWnd.xaml
    /// </summary>
    public partial class StartWarningWnd : Window
    {
        public StartWarningWnd()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
