/*
 * View model that runs STA activation or deactivation on a set of devices. At construction, each
 * target is matched by trimmed serial to a connected device, filled with firmware, model and link
 * data, and enabled only if the device reports STA support; in that case its processor events are
 * subscribed. ExecuteCommand, available only while nothing is running, sends the token request for
 * each selected ready or errored target, and the base class drives the rest. After reboot the
 * override compares the device's STA state with the request, and Dispose unhooks every handler.
 */
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    public class StaProfileWindowViewModel : ServiceRequestViewModelBase
    {
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ExecuteCommand { get; set; }

        public StaProfileWindowViewModel(RemoteServiceRequestManager remoteServiceRequestManager, RemoteServiceOperation operation, List<WDevice> activeDevices) : base(remoteServiceRequestManager, operation, activeDevices)
        {
            CheckForRemoteDevices();

            ExecuteCommand = ReactiveCommand.Create(() =>
            {
                ExecuteExecuteCommand();
            }, this.WhenAnyValue(x => x.IsRunning).Select(x => !x));
        }

        private void CheckForRemoteDevices()
        {
            foreach (StaTargetDevice device in RemoteServiceOperation.Devices)
            {
                // Serials are compared after trimming both sides. A target with no match is marked
                // Offline and stays disabled.
                var activeDevice = _activeDevices.FirstOrDefault(x => x.Serial.Value.Trim() == device.Serial.Trim());
                string link = "";
                bool enabled = false;
                if (activeDevice != null)
                {
                    device.Device = activeDevice;
                    device.FwVersion = activeDevice.ProductVer.ToString();
                    device.Model = WDevice.GetCommercialName(activeDevice.DeviceModel);
                    if (activeDevice is IDeviceConnection connection)
                    {
                        // The link shows the remote IP for Ethernet connections and the link name
                        // otherwise. Devices without a connection keep an empty link.
                        if (connection.ConnectionData.LogicalPort == Norberio.Physical.ConnectionData.LogicPort.Ethernet)
                            link = connection.ConnectionData.Eth.RemoteIP.ToString();
                        else
                            link = connection.ConnectionData.LinkName;

                        // A connected device without the STA profile interface keeps its previous
                        // status but is disabled.
                        if (activeDevice is IStaPowerProfileDevice pDevice)
                        {
                            // Provider update, but device fw is not yet updated                            
                            if (pDevice.StaProfileIsSupported)
                            {
                                device.SetStaInfo(pDevice.StaId, pDevice.IsStaActive, false);
                                enabled = true;
                                device.Status = TargetDeviceStatus.Ready;
                                // subscribe to events
                                activeDevice.MainProcessor.DataChanged += MainProcessor_DataChanged;
                                activeDevice.MainProcessor.ErrorResponse += MainProcessor_ErrorResponse;
                            }
                            else
                                device.Status = TargetDeviceStatus.FwNotValid;
                        }
                    }
                }
                else
                    device.Status = TargetDeviceStatus.Offline;

                device.IsEnabled = enabled;
                device.Link = link;
            }
        }

        private void ExecuteExecuteCommand()
        {
            int selCnt = 0;
            foreach (StaTargetDevice item in RemoteServiceOperation.Devices)
            {
                // A target must be enabled, selected and given an operation other than None. Error
                // status is accepted alongside Ready, so failed targets can be run again.
                if (item.IsEnabled && item.IsSelected && item.SelectedOperation != null && item.SelectedOperation.Operation != StaOperation.None)
                {
                    if (item.Status == TargetDeviceStatus.Ready || item.Status == TargetDeviceStatus.Error)
                    {   // ready to be updated
                        // Targets whose device lacks the remote-change interface are skipped
                        // without any status change.
                        if (item.Device is IPowerProfileRemoteChangeableDevice pwd)
                        {
                            SetTargetDeviceStatus(item, TargetDeviceStatus.Running);
                            item.RunningPhase = TargetDevice.ExecutionPhase.GetToken;
                            pwd.SendCmd_GetTemporaryToken();
                            ++selCnt;
                        }
                    }
                }
            }
            // Overwrites the value computed per device: it is false when no target was started.
            IsRunning = selCnt > 0;
        }

        protected override bool CheckRequestedOperationSuccessOnTarget(TargetDevice device, out string errorMessage)
        {
            if (device is StaTargetDevice staDevice && device.Device is IStaPowerProfileDevice staProfile)
            {
                errorMessage = "";
                bool verified;

                // Deactivate is verified by STA being inactive. Any other operation needs STA
                // active with an ID equal to the auth number from the server's response. Example:
                // auth_number 1234, StaId 1234 and STA active passes.
                if (staDevice.SelectedOperation.Operation == StaOperation.Deactivate)
                    verified = !staProfile.IsStaActive;
                else
                    verified = staProfile.IsStaActive && staProfile.StaId == staDevice.RequestResponse.service_request_sta.sta.auth_number;

                // The read-back STA state is stored on the target whether or not verification
                // passed.
                staDevice.SetStaInfo(staProfile.StaId, staProfile.IsStaActive, true);

                // I could signal update of DB on server, but...
                // if verified == false, activation/deactivation is still running, so I don't want the service shows success

                return verified;
            }
            else
            {
                errorMessage = "ERROR: STA after reboot not as expected.";
                return false;
            }
        }

        public override void Dispose()
        {
            // After base disposal, the handlers for data, errors, connection opened and browse
            // completed are removed from every matched device. This covers handlers added at
            // construction and handlers added during a run.
            base.Dispose();

            // unsubscribe from events
            foreach (StaTargetDevice device in RemoteServiceOperation.Devices)
            {
                if (device.Device != null)
                {
                    device.Device.MainProcessor.DataChanged -= MainProcessor_DataChanged;
                    device.Device.MainProcessor.ErrorResponse -= MainProcessor_ErrorResponse;

                    if (device.Device is IDeviceConnection dConn)
                        dConn.ConnectionOpened -= Proc_Opened;
                    device.Device.MainProcessor.BrowseCompleted -= Proc_BrowseCompleted;
                }
            }
        }
    }
}
