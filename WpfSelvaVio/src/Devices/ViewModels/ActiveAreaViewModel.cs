/*
 * Tracks how many managed devices are connected, lost or remotely controlled, drives a flashing
 * 'not active' indicator from the lost count, and offers commands to start live monitoring and
 * open a network diagnostic tool. It subscribes to the shared ManagedDevices change stream, so all
 * counts are rebuilt on the UI thread after any addition, removal or Status change. Live
 * monitoring relies on the base class's IsOneItemSelected and Devices tree. The diagnostic tool
 * opens only through an interaction that a view must handle.
 */
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using SeldeVo;
using Norberio.RemoteControl;
using Wpf_SelvaVio.Data;


namespace Wpf_SelvaVio.Devices.ViewModels
{
    public class ActiveAreaViewModel : DevicesAreaViewModelBase
    {
        #region Fields

        /// <summary>
        /// ShowNetworkDiagnosticToolCommand awaits Handle on this interaction, so the command stays
        /// busy until a registered handler completes it.
        /// </summary>
        public Interaction<Unit, Unit> ShowNetworkDiagnosticToolInteraction { get; } = new Interaction<Unit, Unit>();


        #endregion

        #region Properties

        #region Bindable

        /// <summary>
        /// Counts only local connected devices. Remote connected devices go to the two remote
        /// totals below instead.
        /// </summary>
        [Reactive]
        public int TotalActive  { get; private set; }

        /// <summary>
        /// Counts local and remote devices alike. Any value above zero turns NotActiveLedIsFlashing
        /// on.
        /// </summary>
        [Reactive]
        public int TotalNotActive { get; private set; }

        [Reactive]
        public int TotalRemoteControlActive { get; private set; }

        [Reactive]
        public int TotalRemoteMonitoringActive { get; private set; }

        [Reactive]
        public bool NotActiveLedIsFlashing { get; private set; }

        #endregion

        #region Command

        public ReactiveCommand<Unit, Unit> ActivateLiveMonitoringCommand { get; }

        public ReactiveCommand<Unit, Unit> ShowNetworkDiagnosticToolCommand { get; }



        #endregion

        #endregion

        #region Constructor

        public ActiveAreaViewModel(ManagedDevices managedDevices) : base(managedDevices)
        {


            // Update info about how many devices we have of which status
            managedDevices.Connect().AutoRefresh(x => x.Status).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                // The counts are recomputed from the full Items snapshot rather than from the
                // change set. For example, three connected local devices and one lost device give
                // TotalActive 3 and TotalNotActive 1.
                var devices = managedDevices.Items;

                TotalActive = devices.Where(x => x.Status == ManagedDeviceStatus.Connected && !x.IsRemoteDevice)
                                     .Count();

                TotalNotActive = devices.Where(x => x.Status == ManagedDeviceStatus.ConnectionLost)
                                        .Count();

                // A connected remote device whose Device is not an IRemotableDevice, or whose mode
                // is not Advanced, Presenter or Monitor, is counted in none of the totals.
                TotalRemoteControlActive = devices.Where(x => x.Device is IRemotableDevice rd && x.Status == ManagedDeviceStatus.Connected
                                                         && x.IsRemoteDevice && (rd.SlaveControlMode == SlaveControlMode.Advanced || rd.SlaveControlMode == SlaveControlMode.Presenter))
                                                         .Count();

                TotalRemoteMonitoringActive = devices.Where(x => x.Device is IRemotableDevice rd && x.Status == ManagedDeviceStatus.Connected
                                                            && x.IsRemoteDevice && rd.SlaveControlMode == SlaveControlMode.Monitor)
                                                            .Count();
                    
                  
            });

            // Update the visual flashing animation of 'not active'
            this.WhenAnyValue(x => x.TotalNotActive)
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x =>
                {
                    // Throttle passes a count on only after it has been unchanged for 200 ms, so a
                    // burst of changes flips the flag once.
                    NotActiveLedIsFlashing = x > 0;
                });


            // This is re-evaluated when the device set, a device Status or a selection changes. A
            // selected child counts too, as the command activates it.
            var canRunLiveMonitoring = managedDevices.Connect().AutoRefresh(x => x.Status).AutoRefresh(x => x.IsSelected).Select(x => IsOneItemSelected(true));

            // Define commands

            ActivateLiveMonitoringCommand = ReactiveCommand.Create(() =>
            {
                // Call the cmd for each selected item
                foreach (var d in Devices)
                {
                    // CanBeLiveMonitored is checked here because the command's enabling condition
                    // looks only at selection. A selected device that cannot be monitored is
                    // skipped without an error.
                    if (d.IsSelected.Value && d.CanBeLiveMonitored)
                    {
                        d.ActivateLiveMonitoring(true);
                    }

                    // Children are visited even when their parent is not selected, so a child
                    // selected on its own is still activated.
                    foreach (var c in d.Children)
                    {
                        if (c.IsSelected.Value && c.CanBeLiveMonitored)
                        {
                            c.ActivateLiveMonitoring(true);
                        }
                    }
                }
            },
            canRunLiveMonitoring
            );



            // The command is enabled only while DevicesCount is above zero.
            ShowNetworkDiagnosticToolCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await ShowNetworkDiagnosticToolInteraction.Handle(Unit.Default);
            },
            // this.WhenAnyValue returns an observable that can be the input of our command (Observable<bool>)   
            this.WhenAnyValue(x=>x.DevicesCount).Select(x=>x>0));
        }

        #endregion
    }
}
