/*
 * Prepares and starts a remote power profile change on the devices listed in a service operation.
 * The constructor first matches each listed target against the currently active devices, filling
 * in model, firmware and link and choosing its status. Only targets whose current profile differs
 * from the required one become enabled and get the processor event handlers attached.
 * ExecuteCommand then requests a temporary token from each enabled, selected target in Ready or
 * Error status, marking it Running at phase GetToken. After the operation,
 * CheckRequestedOperationSuccessOnTarget compares the profile index with the requested one, and
 * Dispose detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SeldeVo;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using System.Dynamic;
using Serilog.Events;
using System.Reactive.Linq;
using static Wpf_SelvaVio.Tools.Service.RemoteService.TargetDevice;
using ReactiveUI;
using System.Reactive;

namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    /// <summary>
    /// View model for power profile change window.
    /// </summary>
    public class ChangeRfProfileWindowViewModel : ServiceRequestViewModelBase
    {
        #region Interaction definitions
        public ReactiveCommand<Unit, Unit> ExecuteCommand { get; set; }
        #endregion

        #region ctor
        public ChangeRfProfileWindowViewModel(
            RemoteServiceRequestManager remoteServiceRequestManager, 
            RemoteServiceOperation operation,
            List<WDevice> activeDevices) 
            : base(remoteServiceRequestManager, operation, activeDevices)
        {
            CheckForRemoteDevices();

            // The command is disabled while an execution is in progress, preventing a second round
            // of token requests.
            var canExecute = this.WhenAnyValue(x => x.IsRunning).Select(x => !x);
            ExecuteCommand = ReactiveUI.ReactiveCommand.Create(() =>
            {
                int tokensRequested = 0;
                // The typed foreach casts every entry, so all devices of the operation must be
                // RfChangeTargetDevice.
                foreach (RfChangeTargetDevice target in RemoteServiceOperation.Devices)
                {
                    if (target.IsEnabled && target.IsSelected)
                    {
                        switch (target.Status)
                        {
                            // Error targets are included so a failed device can be retried by
                            // executing again; targets in any other status are skipped.
                            case TargetDeviceStatus.Ready:
                            case TargetDeviceStatus.Error:
                            {
                                if(target.Device is IPowerProfileRemoteChangeableDevice device)
                                {
                                    // Status must be Running before the phase is set, because the
                                    // phase subscription in TargetDevice ignores phases in any
                                    // other status.
                                    SetTargetDeviceStatus(target, TargetDeviceStatus.Running);
                                    target.RunningPhase = ExecutionPhase.GetToken;
                                    device.SendCmd_GetTemporaryToken();
                                    ++tokensRequested;
                                }
                                break;
                            }
                        }
                    }                  
                }
                // IsRunning stays false when no target qualified, leaving the command available.
                IsRunning = tokensRequested > 0;
            }, canExecute);
        }
        #endregion

        #region Private methods
        private void CheckForRemoteDevices()
        {
            foreach (RfChangeTargetDevice target in RemoteServiceOperation.Devices)
            {
                // Serials are compared after trimming both sides; a listed device with no active
                // match is marked Offline.
                WDevice device = _activeDevices.FirstOrDefault(x => x.Serial.Value.Trim() == target.Serial.Trim());

                string link = "";
                bool isSwUpgradeRequired = false;
                if (null != device)
                {
                    target.Device = device;
                    target.FwVersion = device.ProductVer.ToString();
                    target.Model = WDevice.GetCommercialName(device.DeviceModel);
                    if (device is IDeviceConnection connectedDevice)
                    {
                        // The link shows the remote IP for Ethernet connections and the link name
                        // for any other port.
                        if (connectedDevice.ConnectionData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.Ethernet)
                        {
                            link = connectedDevice.ConnectionData.Eth.RemoteIP.ToString();
                        }
                        else
                        {
                            link = connectedDevice.ConnectionData.LinkName;
                        }


                        if (device is IPowerProfileRemoteChangeableDevice changeRfProfileDevice)
                        {
                            if (changeRfProfileDevice.RemoteProfileChangeIsSupported)
                            {
                                target.SetCurrentProfileInfo(changeRfProfileDevice.PowerProfileInfo.Index, changeRfProfileDevice.PowerProfileInfo.Name);
                                // Only a profile mismatch makes the target Ready and enabled, and
                                // handlers are attached only here, so targets already at the
                                // required profile or with unsupported firmware get no processor
                                // events.
                                if (target.RequiredRfProfileId != changeRfProfileDevice.PowerProfileInfo.Index)
                                {
                                    isSwUpgradeRequired = true;
                                    target.Status = TargetDeviceStatus.Ready;

                                    device.MainProcessor.DataChanged += MainProcessor_DataChanged;
                                    device.MainProcessor.ErrorResponse += MainProcessor_ErrorResponse;
                                }
                                else
                                {
                                    target.Status = TargetDeviceStatus.OperationNotRequired;
                                }
                            }
                            else
                            {
                                target.Status = TargetDeviceStatus.FwNotValid;
                            }
                        }
                    }
                }
                else
                {
                    target.Status = TargetDeviceStatus.Offline;
                }
                // Enabled only when a change is needed; setting false also clears IsSelected
                // through the TargetDevice subscription.
                target.IsEnabled = isSwUpgradeRequired;
                target.Link = link;
            }
        }

        protected override bool CheckRequestedOperationSuccessOnTarget(TargetDevice device, out string errorMessage)
        {
            if(device is RfChangeTargetDevice targetDevice)
            { 
                // Re-reads the profile so the UI shows the current value; success is exact
                // equality with the requested index.
                if (device.Device is IPowerProfileRemoteChangeableDevice changeableDevice)
                {
                    targetDevice.SetCurrentProfileInfo(changeableDevice.PowerProfileInfo.Index, changeableDevice.PowerProfileInfo.Name);
                    errorMessage = "";
                    return changeableDevice.PowerProfileInfo.Index == targetDevice.RequiredRfProfileId;
                }
            }
            // Reached when the target is not an RfChangeTargetDevice or its device does not
            // support remote power profile change.
            errorMessage = "ERROR: Power profile index after reboot not as expected.";
            return false;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Handlers are removed from every target that has a device, including ones that never
            // had them attached.
            foreach (TargetDevice target in RemoteServiceOperation.Devices)
            {
                if (target.Device != null)
                {
                    target.Device.MainProcessor.DataChanged -= MainProcessor_DataChanged;
                    target.Device.MainProcessor.ErrorResponse -= MainProcessor_ErrorResponse;

                    if(target is IDeviceConnection connectedDevice)
                    {
                        connectedDevice.ConnectionOpened -= Proc_Opened;
                    }
                    
                    target.Device.MainProcessor.BrowseCompleted -= Proc_BrowseCompleted;
                }
            }
        }
    }
    #endregion
}
