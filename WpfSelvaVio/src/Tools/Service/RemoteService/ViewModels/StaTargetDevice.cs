/*
 * A target device for an STA request that exposes the STA's auth number, dates, expiry colour,
 * whether it is active on the target, and which operations the user may choose. The constructor
 * reads fixed data from the request response and offers only None. SetStaInfo, called with the
 * target's reported state, sets StaIsActive and rebuilds the operation list. Two subscriptions
 * keep dependent state current: StaIsActive drives the status text and colour, and
 * SelectedOperation drives the base IsSelected flag.
 */
namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Media;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using SeldeVo;

    public class StaTargetDevice : TargetDevice
    {
        [Reactive]
        public string StaAuthNumber { get; private set; }
        [Reactive]
        public bool StaIsActive { get; private set; }
        public System.DateTime StaStartDate { get; private set; }
        public System.DateTime StaExpireDate { get; private set; }
        public SolidColorBrush StaExpireDateForeground { get; private set; }

        [Reactive]
        public string StaActiveOnTarget { get; private set; }
        [Reactive]
        public SolidColorBrush StaActiveOnTargetForeground { get; private set; }

        [Reactive]
        public StaOperationViewModel SelectedOperation { get; set; }

        public ObservableCollection<StaOperationViewModel> StaOperations { get; private set; } = new ObservableCollection<StaOperationViewModel>();

        public StaTargetDevice(RequestResponse requestResponse)
            : base(requestResponse)
        {
            this.StaAuthNumber = this.RequestResponse.service_request_sta.sta.auth_number;
            this.StaStartDate = this.RequestResponse.service_request_sta.sta.time_start;
            this.StaExpireDate = this.RequestResponse.service_request_sta.sta.time_end;
            // Red marks an expired STA; otherwise the application's ForegroundControlBrush
            // resource is used.
            this.StaExpireDateForeground = this.RequestResponse.service_request_sta.sta.is_expired? Brushes.Red : (SolidColorBrush)Application.Current.Resources["ForegroundControlBrush"];
            
            // Until SetStaInfo runs only None is offered, so the device starts unselected.
            this.StaOperations.Add(new StaOperationViewModel(StaOperation.None));
            this.SelectedOperation = this.StaOperations[0];

            // WhenAnyValue emits the current value at once, so the status text and colour are set
            // during construction.
            this.WhenAnyValue(x => x.StaIsActive)
                .Subscribe(x =>
                {
                    if (x)
                    {
                        this.StaActiveOnTarget = "Activated";
                        this.StaActiveOnTargetForeground = Brushes.Green;
                    }
                    else
                    {
                        this.StaActiveOnTarget = string.Empty;
                        this.StaActiveOnTargetForeground = (SolidColorBrush)Application.Current.Resources["ForegroundControlBrush"];
                    }
                });

            this.WhenAnyValue(x => x.SelectedOperation)
                .Subscribe(x =>
                {
                    // A device counts as selected only when a real operation is chosen; None or a
                    // null selection clears IsSelected.
                    this.IsSelected = x != null && x.Operation != StaOperation.None;
                });
        }
        
        internal void SetStaInfo(string staOnTarget, bool staIsActiveOnTarget, bool updateOnOperationVerified = false)
        {
            // Active only when the target's STA matches this auth number and the target reports it
            // active; for example "A1" against "A1" with true gives true, while "B2" against "A1"
            // gives false whatever the flag.
            this.StaIsActive = string.Compare(staOnTarget, this.StaAuthNumber) == 0 & staIsActiveOnTarget;
            this.StaOperations.Clear();

            // After an operation has been verified, only None is offered, so nothing is queued
            // again.
            if (updateOnOperationVerified)
            {
                this.StaOperations.Add(new StaOperationViewModel(StaOperation.None));
            }
            else
            {
                // A null or true sta_is_known skips this branch and falls through to the expiry
                // checks.
                if (this.RequestResponse.device.sta_is_known.HasValue)
                {
                    if (!this.RequestResponse.device.sta_is_known.Value)
                    {
                        this.StaOperations.Add(new StaOperationViewModel(StaOperation.None));

                        // When the STA is unknown, an operation is offered by comparing this
                        // request's STA id with the device's current STA id: Deactivate when they
                        // match, otherwise Activate.
                        if (this.RequestResponse.service_request_sta.sta.id == this.RequestResponse.device.sta_id_current)
                        {
                            this.StaOperations.Add(new StaOperationViewModel(StaOperation.Deactivate));
                        }
                        else
                        {
                            this.StaOperations.Add(new StaOperationViewModel(StaOperation.Activate));
                        }

                        this.SelectedOperation = this.StaOperations[0];
                        return;
                    }
                }

                // An expired STA offers only Deactivate, in red; the final line then selects it,
                // so the device becomes selected at once.
                if (this.RequestResponse.service_request_sta.sta.is_expired)
                {
                    this.StaOperations.Add(new StaOperationViewModel(StaOperation.Deactivate, Brushes.Red));
                }
                else
                {
                    // A valid STA offers None plus the toggle of its current state, with None
                    // selected by default.
                    this.StaOperations.Add(new StaOperationViewModel(StaOperation.None));

                    if (this.StaIsActive)
                    {
                        this.StaOperations.Add(new StaOperationViewModel(StaOperation.Deactivate));
                    }
                    else
                    {
                        this.StaOperations.Add(new StaOperationViewModel(StaOperation.Activate));
                    }
                }
            }            

            // The first entry is selected in every path that reaches here.
            this.SelectedOperation = this.StaOperations[0];
        }
        
        protected override string GetMinimumFwToExecuteRequest()
        {
            // Devices with an STA power profile report their own minimum firmware for this
            // request; other devices use the base rule.
            if (this.Device is IStaPowerProfileDevice device)
            {
                return device.StaProfileMinimumSupportedFw.ToString();
            }

            return base.GetMinimumFwToExecuteRequest();
        }
    }
}
