/*
 * A window that lists the devices of a remote service operation and offers start, select-all and
 * deselect-all buttons. The constructor builds a StaProfileWindowViewModel from the request
 * manager, the operation and the active devices, and binding happens when the window activates.
 * The view model's lifetime ends when the window closes.
 */
namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    using System;
    using System.CodeDom.Compiler;
    using System.Reactive.Disposables;
    using ReactiveUI;
    using SeldeVo;
    using Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels;

    /// <summary>
    /// Interaction logic for StaProfileWindow.xaml.
    /// </summary>
    public partial class StaProfileWindow : ReactiveWindow<StaProfileWindowViewModel>
    {
        /// <summary>
        /// Delegates to the main constructor with all three arguments null, so the view model
        /// receives nulls.
        /// </summary>
        public StaProfileWindow()
            : this(null, null, null)
        {

        }
        
        public StaProfileWindow(
            RemoteServiceRequestManager remoteServiceRequestManager = null,
            RemoteServiceOperation remoteServiceOperation = null,
            System.Collections.Generic.List<WDevice> activeDevices = null)
            : base()
        {
            this.InitializeComponent();
            this.ViewModel = new StaProfileWindowViewModel(
                remoteServiceRequestManager, 
                remoteServiceOperation,
                activeDevices);
            
            this.WhenActivated(d =>
            {
                // The list shows the Devices collection of the view model's
                // RemoteServiceOperation.
                this.OneWayBind(ViewModel,
                    vm => vm.RemoteServiceOperation.Devices,
                    v => v.lstDevices.ItemsSource)
                    .DisposeWith(d);

                // Each button is bound to a view-model command, which also controls the button's
                // enabled state.
                this.BindCommand(ViewModel, vm => vm.ExecuteCommand, v => v.btnStart)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.SelectAllCommand, v => v.btnSelectAll)
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.DeselectAllCommand, v => v.btnDeselectAll)
                    .DisposeWith(d);
            });
        }

        /// <summary>
        /// Disposing here ties the view model to this window's lifetime; a new window builds a new
        /// view model.
        /// </summary>
        private void ReactiveWindow_Closed(object sender, EventArgs e)
        {
            this.ViewModel.Dispose();
        }
    }
}
