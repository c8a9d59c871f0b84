/*
 * Hosts a reactive dialog that runs a reset on ManagedDevice through EthResetWindowViewModel. The
 * view model is created when the window loads, and the bindings made in WhenActivated show
 * progress and status while the reset runs and disable both buttons during that time. All bindings
 * are tied to the activation's disposable, so they are released when the window deactivates.
 */
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Data;
using Wpf_SelvaVio.Tools.ViewModels;

namespace Wpf_SelvaVio.Tools
{
    /// <summary>
    /// Interaction logic for EthResetWindow.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Naming", "CA1724:Conflicting type name", Justification = "<In sospeso>")]
    public partial class EthResetWindow : ReactiveWindow<EthResetWindowViewModel>
    {
        /// <summary>
        /// Must be assigned before Loaded, because that is when it is passed to the view model.
        /// </summary>
        public ManagedDevice ManagedDevice { get; set; }


        public EthResetWindow()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Hidden rather than Collapsed keeps the layout space, so the window does not jump
                // when the reset starts or ends.
                this.OneWayBind(ViewModel, vm => vm.IsResetRunning, v => v.pbRunning.Visibility, x => x ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RunningPercentage, v => v.pbRunning.Value).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsStatusInfoVisible, v => v.txtInfo.Visibility, x => x ? Visibility.Visible : Visibility.Hidden).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RunningStatus, v => v.txtInfo.Text).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.RunningStatusBrush, v => v.txtInfo.Foreground).DisposeWith(d);

                // Both buttons stay disabled while the reset runs, so it can be neither cancelled
                // nor started twice.
                this.OneWayBind(ViewModel, vm => vm.IsResetRunning, v => v.btnCancel.IsEnabled, x => !x).DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.IsResetRunning, v => v.btnOk.IsEnabled, x => !x).DisposeWith(d);

                this.BindCommand(ViewModel, vm => vm.ConfirmResetCommand, v => v.btnOk).DisposeWith(d);
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The bindings observe the ViewModel property, so assigning it here still wires them
            // up; CloseWindow lets the view model close the dialog without holding the window.
            this.ViewModel = new EthResetWindowViewModel { ManagedDevice = this.ManagedDevice, CloseWindow = () => Close() };
        }


    }
}
