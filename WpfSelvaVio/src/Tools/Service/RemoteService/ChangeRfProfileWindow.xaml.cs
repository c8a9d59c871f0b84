/*
 * Shows a window for changing the RF profile on remote devices. The constructor builds a
 * ChangeRfProfileWindowViewModel from the request manager, the operation and the active device
 * list. While the window is active, it binds the operation's device collection to the list, and
 * binds the start, select-all and deselect-all buttons to the view model's commands. Closing the
 * window disposes the view model.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows.Controls;
using ReactiveUI;
using SeldeVo;
using Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    /// <summary>
    /// Interaction logic for ChangeRfProfileWindow.xaml
    /// </summary>
    public partial class ChangeRfProfileWindow : ReactiveUI.ReactiveWindow<ChangeRfProfileWindowViewModel>
    {
        /// <summary>
        /// Parameterless constructor. 
        /// Required in order to handle design time data.
        /// </summary>
        public ChangeRfProfileWindow() : this(null, null, null)
        {
        }

        /// <summary>
        /// Alternative constructor for ChangeRfProfileWindow class objects.
        /// </summary>
        public ChangeRfProfileWindow(RemoteServiceRequestManager remoteServiceRequestManager = null, RemoteServiceOperation remoteServiceOperation = null, List<WDevice> activeDevices = null)
        {
            InitializeComponent();

            // Any of the arguments may be null, as the parameterless constructor passes for
            // design-time data, and the view model receives them unchanged.
            this.ViewModel = new ChangeRfProfileWindowViewModel(remoteServiceRequestManager, remoteServiceOperation, activeDevices);

            // Each binding is added to the activation disposable, so all of them are released when
            // the view deactivates and rebuilt on the next activation.
            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.RemoteServiceOperation.Devices, v => v.lstDevices.ItemsSource)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.ExecuteCommand, v => v.btnStart)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SelectAllCommand, v => v.btnSelectAll)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.DeselectAllCommand, v => v.btnDeselectAll)
                    .DisposeWith(d);
            });
        }

        private void ReactiveWindow_Closed(object sender, System.EventArgs e)
        {
            ViewModel.Dispose();
        }
    }
}
