/*
 * Asks the user for a service password, with a checkbox that switches between a masked PasswordBox
 * and a plain TextBox. Each switch copies the current text into the box being shown, so the
 * visible box always holds the latest value. On OK the password is read from whichever box the
 * checkbox selects, and DialogResult is set to true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Tools.Service
{
    /// <summary>
    /// Interaction logic for ServicePasswordWindow.xaml
    /// </summary>
    public partial class ServicePasswordWindow : Window
    {
        public string Password { get; set; }

        public ServicePasswordWindow()
        {
            InitializeComponent();
            txtPswHidden.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox state chooses the source, because only the visible box is certain to
            // hold what the user last typed.
            Password = chkShowPsw.IsChecked.GetValueOrDefault() ? txtPswUnmask.Text : txtPswHidden.Password;
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier value, so a caller reading Password after a cancel gets an empty
            // string.
            Password = "";      // user cancelled, set to none
        }

        private void chkShowPsw_Checked(object sender, RoutedEventArgs e)
        {
            ShowPasswordFunction();
        }

        private void chkShowPsw_Unchecked(object sender, RoutedEventArgs e)
        {
            HidePasswordFunction();
        }

        void ShowPasswordFunction()
        {
            txtPswUnmask.Visibility = Visibility.Visible;
            txtPswHidden.Visibility = Visibility.Hidden;
            // Copying before focusing keeps the text unchanged across the switch, and moving the
            // caret to the end lets typing continue where it stopped.
            txtPswUnmask.Text = txtPswHidden.Password;
            txtPswUnmask.CaretIndex = txtPswUnmask.Text.Length;
            txtPswUnmask.Focus();
        }

        void HidePasswordFunction()
        {
            txtPswUnmask.Visibility = Visibility.Hidden;
            txtPswHidden.Visibility = Visibility.Visible;
            txtPswHidden.Password = txtPswUnmask.Text;
            // A start equal to the password length with a length of 0 places the caret after the
            // last character, with nothing selected.
            SetSelection(txtPswHidden, txtPswHidden.Password.Length, 0);
            txtPswHidden.Focus();
        }

        void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // Calls PasswordBox's non-public instance method Select through reflection, passing
            // the start and length as its two arguments.
            passwordBox.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
    }
}
