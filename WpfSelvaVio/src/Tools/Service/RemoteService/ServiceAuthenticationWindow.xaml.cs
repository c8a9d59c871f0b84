/*
 * A modal dialog that asks for an email and a password and hands them back to the caller. The
 * caller sets Email and Password before showing the window, and Window_Loaded copies them into the
 * view model. ReactiveUI bindings keep the email box and the plain-text password box in sync with
 * the view model. The masked PasswordBox is not bound, so its change handler writes into the view
 * model. The toggle button swaps which password box is visible, and OK copies the view-model
 * values back into the public properties.
 */
namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    using System.CodeDom.Compiler;
    using System.Reactive.Disposables;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using ReactiveUI;
    using Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels;

    /// <summary>
    /// Interaction logic for ServiceAuthenticationWindow.xaml.
    /// </summary>
    public partial class ServiceAuthenticationWindow : 
        ReactiveWindow<ServiceAuthenticationWindowViewModel>
    {    
        public string Email { get; set; }

        public string Password { get; set; }
        
        public ServiceAuthenticationWindow()
            : base()
        {
            this.InitializeComponent();
            // The view model is created before WhenActivated so the bindings below have a source;
            // the bindings are disposed through d when the window deactivates.
            this.ViewModel = new ServiceAuthenticationWindowViewModel();

            this.WhenActivated(d =>
            {
                this.Bind(ViewModel,
                    vm => vm.Email,
                    v => v.txtEmail.Text)
                    .DisposeWith(d);
                this.Bind(ViewModel,
                    vm => vm.Password,
                    v => v.txtPswUnmask.Text)
                    .DisposeWith(d);

                // The OK button's enabled state only follows the view model's IsOkEnabled; the
                // view never sets it.
                this.OneWayBind(ViewModel,
                    vm => vm.IsOkEnabled,
                    v => v.btnOk.IsEnabled)
                    .DisposeWith(d);
            });
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Copies the values back so the caller can read them after ShowDialog returns true.
            this.Email = this.ViewModel.Email;
            this.Password = this.ViewModel.Password;

            this.DialogResult = true;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the caller has set the properties, so prefilled values reach the bound
            // text boxes; null values pass through as they are.
            this.ViewModel.Email = this.Email;
            this.ViewModel.Password = this.Password;
            // Selecting the whole prefilled email lets typing replace it at once.
            if (txtEmail.Text.Length > 0)
            {
                txtEmail.Select(0, txtEmail.Text.Length);
            }
        }

        private void txtPswHidden_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so each
            // change is pushed to the view model here.
            this.ViewModel.Password = (sender as PasswordBox).Password;
        }

        private void btnShowPassword_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as ToggleButton;
            if (btn != null)
            {
                // A null IsChecked counts as unchecked.
                if (btn.IsChecked ?? false)
                {
                    this.txtPswUnmask.Visibility = Visibility.Visible;
                    this.txtPswHidden.Visibility = Visibility.Collapsed;
                    this.txtPswUnmask.CaretIndex = this.txtPswUnmask.Text.Length;
                    this.txtPswUnmask.Focus();
                }
                else
                {
                    this.txtPswUnmask.Visibility = Visibility.Collapsed;
                    this.txtPswHidden.Visibility = Visibility.Visible;
                    // Edits made in the plain box reached only the view model, so the masked box
                    // is refilled from it before being shown.
                    this.txtPswHidden.Password = this.ViewModel.Password;
                    this.SetSelection(this.txtPswHidden, this.txtPswHidden.Password.Length, 0);
                    this.txtPswHidden.Focus();
                }
            }
        }

        /// <summary>
        /// Places the caret in a PasswordBox by calling its non-public Select method through
        /// reflection; here it gets start at the text length and length 0.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod(
@"Select", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(passwordBox, new object[] { start, length });
        }
    }
}
