/*
 * Hosts the remote-service window. It builds one request manager and hands it to the view model,
 * then on activation binds login-state flags, user details and the pending-operation list to
 * controls, with every binding disposed on deactivation. Authentication starts on load or on the
 * repeat button, using the Email and Password properties. When the view model raises its
 * execute-request interaction, the handler opens a modal window chosen by operation name,
 * completes the interaction and then runs the refresh command.
 */
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SeldeVo;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    /// <summary>
    /// Logica di interazione per RemoteServiceWindow.xaml
    /// </summary>
    public partial class RemoteServiceWindow : ReactiveWindow<RemoteServiceWindowViewModel>
    {
        /// <summary>
        /// One manager instance shared by the view model and by each operation dialog opened from
        /// the interaction handler, so they all act on the same remote context.
        /// </summary>
        private RemoteServiceRequestManager _reactiveRequestManager;

        /// <summary>
        /// Credentials read for each authentication attempt and passed back to the main window when
        /// returning to login; they are read on load, so they need assigning before the window is
        /// shown.
        /// </summary>
        public string Email { get; set; }
        public string Password { get; set; }

        public RemoteServiceWindow()
        {
            InitializeComponent();
            _reactiveRequestManager = new RemoteServiceRequestManager();
            // Assigned before activation so the bindings registered below have a source.
            ViewModel = new RemoteServiceWindowViewModel(_reactiveRequestManager);

            this.WhenActivated(d =>
            {
                //Login panel
                this.OneWayBind(ViewModel, vm => vm.IsRemoteLoginPanelVisible, v => v.gridLogin.Visibility, x => x == true ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsRemoteLoginToolBarVisible, v => v.stackButtons.Visibility, x => x == true ? Visibility.Visible : Visibility.Collapsed).DisposeWith(d);

                //Mainpanel
                this.OneWayBind(ViewModel, vm => vm.IsRemoteLoginPanelVisible, v => v.gridMain.Visibility, x => x == true ? Visibility.Collapsed : Visibility.Visible).DisposeWith(d);

                // Hidden rather than Collapsed keeps the space of the progress text and indicator
                // reserved, so the layout does not shift when a login starts or ends.
                this.OneWayBind(ViewModel, vm => vm.IsRemoteLoginRunning, v => v.txtLoginRunning.Visibility, x => x == true ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsRemoteLoginRunning, v => v.waitLogin.Visibility, x => x == true ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.LoginErrorInfo, v => v.txtLoginError.Text).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.Name, v => v.txtName.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.Surname, v => v.txtSurname.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.Email, v => v.txtEmail.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.Customer, v => v.txtCustomer.Text).DisposeWith(d);

                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.PendingOperations, v => v.lstOperations.ItemsSource).DisposeWith(d);

                // Two-way: picking a list item updates the view model's selection, and the three
                // detail texts below follow it, showing empty strings when nothing is selected.
                this.Bind(ViewModel, vm => vm.SelectedRemoteServiceOperation, v => v.lstOperations.SelectedItem).DisposeWith(d);
               
                this.OneWayBind(ViewModel, vm => vm.SelectedRemoteServiceOperation, v => v.txtOpName.Text, x => x == null ? "" : x.Name).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SelectedRemoteServiceOperation, v => v.txtOpDescr.Text, x => x == null ? "" : x.Description).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.SelectedRemoteServiceOperation, v => v.txtOpPending.Text, x => x == null ? "" : x.PendingCount.ToString()).DisposeWith(d);

                // This binding and the next use opposite tests on the same count, so exactly one
                // of the list and the no-operations message is visible; with a count of 0 the
                // message shows.
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.PendingOperations.Count, v => v.lstOperations.Visibility, x => x > 0 ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceRequestManager.PendingOperations.Count, v => v.txtNoRequestServiceOperations.Visibility, x => x == 0 ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                
                //Buttons
                this.BindCommand(ViewModel, vm => vm.ExecuteRemoteRequestCommand, v => v.btnStartRemoteOperation).DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.RefreshCommand, v => v.btnRefresh).DisposeWith(d);

                ViewModel.ExecuteRemoteRequestAction.RegisterHandler(interaction =>
                {
                    Window requestOpWin = null;

                    // Lower-casing makes the match case-insensitive, so "PWR" and "pwr" both open
                    // the RF profile window; any other name opens nothing, but the interaction is
                    // still completed and the refresh still runs.
                    switch (interaction.Input.Name.ToLower())
                    {
                        case "pwr":
                            requestOpWin = new ChangeRfProfileWindow(_reactiveRequestManager, interaction.Input, PluginMgr.GetConnectedDevices()) { Owner = this, ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            break;
                        case "sta":
                            requestOpWin = new StaProfileWindow(_reactiveRequestManager, interaction.Input, PluginMgr.GetConnectedDevices()) { Owner = this, ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                            break;
                        default:
                            break;
                    }

                    if (requestOpWin != null)
                    {
                        // ShowDialog blocks until the dialog closes, so the output and refresh
                        // below happen only after the user finishes the operation.
                        requestOpWin.ShowDialog();
                    }

                    // Supplying the output lets the view model's pending interaction call
                    // complete.
                    interaction.SetOutput(Unit.Default);

                    //Refresh remote context
                    ViewModel.RefreshCommand.Execute().Subscribe();
                }).DisposeWith(d);
            });
        }

        private void ReactiveWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StartAuthentication(Email, Password);
        }

        private void btnRepeatLogin_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.StartAuthentication(Email, Password);
        }

        /// <summary>
        /// Closes this window and asks the main window to reopen the requests window with the same
        /// credentials.
        /// </summary>
        private void btnBackToLogin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            ((MainWindow)Application.Current.MainWindow).ShowRemoteServiceRequestsWindow(Email, Password);
        }
    }
}
