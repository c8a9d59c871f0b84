/*
 * Modal password prompt: the constructor flag sets the title to Lock or Unlock, and OK stores the
 * typed password in Pwd.
 */
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Логика взаимодействия для PasswordWnd.xaml
    /// </summary>
    public partial class PasswordWnd : Window
    {
        private string _Pwd;

        public string Pwd { get { return _Pwd; } }
        
        public PasswordWnd(bool IsModifyEnabled)
        {
            InitializeComponent();
            if (IsModifyEnabled) Title = "Lock";
            else Title = "Unlock";
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _Pwd = m_Pwd.Password;
            // Setting DialogResult closes a window opened with ShowDialog; Pwd stays null if OK is
            // never clicked.
            DialogResult = true;
        }
    }
}
