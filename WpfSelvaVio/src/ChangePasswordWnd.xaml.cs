/*
 * Dialog that checks the typed current password against the one passed in, needs the new one typed
 * the same twice, and on success puts it in Pwd and closes with DialogResult true.
 */
using System.Windows;

namespace Wpf_SelvaVio
{
    /// <summary>
    /// Changes the lock password: the current one must be given, and the new one twice.
    /// </summary>
    public partial class ChangePasswordWnd : Window
    {
        private readonly string _currentPwd;

        public string Pwd { get; private set; }

        public ChangePasswordWnd(string currentPwd)
        {
            InitializeComponent();
            // A null password is kept as empty, so an empty old-password box then matches it.
            _currentPwd = currentPwd ?? string.Empty;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_OldPwd.Password != _currentPwd)
            {
                MyMessageBox.Show(this, "The current password is wrong.", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (m_NewPwd.Password != m_ConfirmPwd.Password)
            {
                MyMessageBox.Show(this, "The new passwords differ.", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Pwd is set before DialogResult, because setting DialogResult closes the dialog and
            // Pwd must already hold the new password when ShowDialog returns true.
            Pwd = m_NewPwd.Password;
            DialogResult = true;
        }
    }
}
