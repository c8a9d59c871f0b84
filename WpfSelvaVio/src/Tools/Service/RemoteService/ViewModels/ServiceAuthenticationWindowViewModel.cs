/*
 * View model for a login form whose OK button is enabled only when the email looks valid and a
 * password is present. Each change to Email or Password re-runs the check together with the other
 * field's current value, and the result goes into IsOkEnabled.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    public class ServiceAuthenticationWindowViewModel : ViewModelBase
    {
        public string Email { get => _Email; set => this.RaiseAndSetIfChanged(ref _Email, value); }
        private string _Email;

        public string Password { get => _Password; set => this.RaiseAndSetIfChanged(ref _Password, value); }
        private string _Password;

        public bool IsOkEnabled
        {
            get { return _IsOkEnabled; }
            private set { this.RaiseAndSetIfChanged(ref _IsOkEnabled, value); }
        }
        private bool _IsOkEnabled;

        public ServiceAuthenticationWindowViewModel()
        {
            Email = "";
            Password = "";
            // WhenAnyValue emits the current value straight away, so IsOkEnabled is computed once
            // during construction while both fields are empty.
            this.WhenAnyValue(x => x.Email).Subscribe(x => CheckForValidCredentials(x, Password));
            this.WhenAnyValue(x => x.Password).Subscribe(x => CheckForValidCredentials(Email, x));
        }

        private void CheckForValidCredentials(string email, string psw)
        {
            var IsEnabled = false;
            try
            {
                // fast check using mailaddress class
                var ma = new MailAddress(email);
                // check using regex
                IsEnabled = Regex.IsMatch(email, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$") && psw.Length > 0;
            }
            catch
            { 
                IsOkEnabled = false; 
            }
            finally
            {
                // finally also runs after the catch, so the value assigned here is the one that
                // sticks.
                IsOkEnabled = IsEnabled;
            }
        }
    }
}
