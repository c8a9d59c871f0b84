/*
 * Shared flow for remote service operations on connected devices. A derived class marks targets
 * Running and asks each device for a temporary token. The reply arrives through
 * MainProcessor_DataChanged; the token is exchanged with the server for an activation code, and
 * the code is written to the device. The device's set-code reply registers the operation on the
 * server and reboots the device. After the device reconnects and finishes browsing, the derived
 * check decides success, which the server then verifies. IsRunning is recomputed from all targets
 * on every status change, and a 60-second watchdog fails any target still running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

using SeldeVo;

namespace Wpf_SelvaVio.Tools.Service.RemoteService.ViewModels
{
    public class ServiceRequestViewModelBase : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Connected devices handed in by the caller. Derived classes match them to operation
        /// targets.
        /// </summary>
        protected List<WDevice> _activeDevices;
        /// <summary>
        /// Runs its work on the UI thread. The top bit of the command is masked off, so 101 and 229
        /// are treated alike. Only command 101 with the set-code subcommands or the get-token
        /// subcommand is handled; everything else is ignored.
        /// </summary>
        protected void MainProcessor_DataChanged(object sender, DataChangedEventArgs e)
        {
            // device sent our token
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => {
                var command = e.Command & 0x7F;
                if (command == 101)
                {
                    switch ((NETv2Msg.SubCmd)e.SubCommand)
                    {
                        case NETv2Msg.SubCmd.ACT_CODE_SET:
                        case NETv2Msg.SubCmd.ACT_CODE_SET_PKT_LAST:
                            HandleSetActivationCodeResponse(sender);
                            break;
                        case NETv2Msg.SubCmd.ACT_CODE_GET_TEMP_TOKEN:
                            HandleGetTokenResponse(sender);
                            break;
                    }
                }
            }));
        }
        protected void MainProcessor_ErrorResponse(object sender, ErrorMsgEventArgs e)
        {
            TargetDevice targetDevice = null;
            try
            {
                // The lookup is wrapped in try, so a failure while scanning targets just drops the
                // error event.
                targetDevice = RemoteServiceOperation.Devices.FirstOrDefault(x => x.Device != null && x.Device.MainProcessor == sender);
            }
            catch { }

            if (targetDevice != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => {
                    // Both message formats carry the same information: NETv2Msg keeps the
                    // subcommand in its header, while NETv21Msg under group 0x42 keeps it in the
                    // first payload byte. Errors for other commands are ignored.
                    if (e.Message is NETv2Msg msg)
                    {
                        // Is response to SET_ACTIVATION or GET_TOKEN
                        if (msg.Command == (NETv2Msg.Cmd)101 && (NETv2Msg.SubCmd)msg.SubCommand == NETv2Msg.SubCmd.ACT_CODE_SET)
                            SetTargetFailure(targetDevice, "Device error response on set activation code.");
                        else if (msg.Command == (NETv2Msg.Cmd)101 && (NETv2Msg.SubCmd)msg.SubCommand == NETv2Msg.SubCmd.ACT_CODE_GET_TEMP_TOKEN)
                            SetTargetFailure(targetDevice, "Device error response on get temporary token.");
                    }
                    else if (e.Message is NETv21Msg msg2 && msg2.Header.Group == 0x42 && msg2.Header.Command == 101)
                    {
                        switch ((NETv2Msg.SubCmd)msg2.Payload[0])
                        {
                            case NETv2Msg.SubCmd.ACT_CODE_SET:
                                SetTargetFailure(targetDevice, "Device error response on set activation code.");
                                break;
                            case NETv2Msg.SubCmd.ACT_CODE_GET_TEMP_TOKEN:
                                SetTargetFailure(targetDevice, "Device error response on get temporary token.");
                                break;
                        }
                    }
                }));
            }
        }

        public bool IsRunning
        { 
            get { return _IsRunning; }
            protected set { this.RaiseAndSetIfChanged(ref _IsRunning, value); } 
        }
        private bool _IsRunning = false;

        public RemoteServiceRequestManager RemoteServiceRequestManager { get; private set;  }
        public RemoteServiceOperation RemoteServiceOperation { get; private set; }

        /// <summary>
        /// Handle to the 60-second completion watchdog. Null when no watchdog is active.
        /// </summary>
        private IDisposable _tmrOperationCompletion;

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectAllCommand { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> DeselectAllCommand { get; set; }

        public ServiceRequestViewModelBase(RemoteServiceRequestManager remoteServiceRequestManager, RemoteServiceOperation operation, List<WDevice> activeDevices)
        {
            RemoteServiceRequestManager = remoteServiceRequestManager;
            RemoteServiceOperation = operation;
            _activeDevices = activeDevices;

            // Every IsRunning change disposes the previous watchdog, and a change to true starts a
            // new one. The 60 s count therefore starts when a run begins, not for each device.
            this.WhenAnyValue(x => x.IsRunning).Subscribe(x => {
                if (_tmrOperationCompletion != null)
                {
                    _tmrOperationCompletion.Dispose();
                    _tmrOperationCompletion = null;
                }
                if (x)
                {
                    // Start a timer to monitor operation completion
                    _tmrOperationCompletion = Observable.Interval(TimeSpan.FromSeconds(60)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
                    {
                        // The watchdog is disposed on its first tick, so it fires once per run.
                        _tmrOperationCompletion.Dispose();
                        _tmrOperationCompletion = null;

                        // Devices still Running after 60 s are failed. Those at OpDone (verify)
                        // get "Verify failed", others a timeout. This relies on the ExecutionPhase
                        // ordering. Each failure recomputes IsRunning, so the last one ends the
                        // run.
                        var tmpdev = RemoteServiceOperation.Devices.Where(d => d.Status == TargetDeviceStatus.Running);
                        if (tmpdev.Count() > 0)
                        {
                            foreach (var tD in tmpdev)
                            {
                                if (tD.RunningPhase >= TargetDevice.ExecutionPhase.OpDone)
                                    SetTargetFailure(tD, "Operation done. Verify failed.");
                                else
                                    SetTargetFailure(tD, "Operation execution timeout.");
                            }
                        }
                    });
                }
            });

            // Only enabled targets are changed, so offline or unsupported devices keep their
            // selection.
            SelectAllCommand = ReactiveCommand.Create(() =>
            {
                foreach (TargetDevice device in RemoteServiceOperation.Devices)
                    if (device.IsEnabled)
                        device.IsSelected = true;
            });
            DeselectAllCommand = ReactiveCommand.Create(() =>
            {
                foreach (TargetDevice device in RemoteServiceOperation.Devices)
                    if (device.IsEnabled)
                        device.IsSelected = false;
            });
        }

        protected TargetDevice FindDevice(WDevice device)
        {
            return RemoteServiceOperation.Devices.FirstOrDefault(x => x.Device == device);
        }
        protected void SetTargetDeviceStatus(TargetDevice device, TargetDeviceStatus status)
        {
            device.Status = status;
            // Both status setters recompute IsRunning as "any target is Running", so the run ends
            // when the last running target leaves that state.
            IsRunning = RemoteServiceOperation.Devices.Where(x => x.Status == TargetDeviceStatus.Running).Any();
        }
        protected void SetTargetFailure(TargetDevice device, string failureMessage)
        {
            device.SetFailed(failureMessage);
            IsRunning = RemoteServiceOperation.Devices.Where(x => x.Status == TargetDeviceStatus.Running).Any();
        }

        /// <summary>
        /// Fires when a rebooted device reconnects. The handler detaches itself so it runs once per
        /// reboot, moves the target to waiting for browse, and hooks BrowseCompleted for the final
        /// check.
        /// </summary>
        protected virtual void Proc_Opened(object sender, EventArgs e)
        {
            if (sender is WDevice device)
            {
                if (device is IDeviceConnection dConn)
                    dConn.ConnectionOpened -= Proc_Opened;
                var targetDev = FindDevice(device);
                if (targetDev != null)
                    targetDev.RunningPhase = TargetDevice.ExecutionPhase.WaitForBrowseCompleted;
                device.MainProcessor.BrowseCompleted += Proc_BrowseCompleted;
            }
        }

        protected virtual void Proc_BrowseCompleted(object sender, EventArgs e)
        {
            // The async lambda is cast to Func<Task>, so Invoke returns once the first await
            // yields. The rest of the work resumes later on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke((Func<Task>)(async () =>
            {
                if (sender is Processor processor)
                {
                    processor.BrowseCompleted -= Proc_BrowseCompleted;

                    var targetDevice = FindDevice(processor.Parent);
                    if (targetDevice != null)
                    {
                        try
                        {
                            // Success on the device is not final until the server accepts
                            // OperationVerified. A false reply or an exception from the server
                            // marks the target as failed.
                            if (CheckRequestedOperationSuccessOnTarget(targetDevice, out string errorMessage))
                            {
                                try
                                {
                                    // register operation done on server
                                    var ok = await RemoteServiceRequestManager.OperationVerified(targetDevice.OperationId, processor.Parent.Serial.Value);
                                    if (ok)
                                        SetTargetDeviceStatus(targetDevice, TargetDeviceStatus.Success);
                                    else
                                        SetTargetFailure(targetDevice, "ERROR: failed to register required operation on server.");
                                }
                                catch (Exception ex)
                                {
                                    SetTargetFailure(targetDevice, "ERROR: failed to register required operation on server.\n" + ex.Message + ".");
                                }
                                return;
                            }
                            else
                                SetTargetFailure(targetDevice, errorMessage);
                        }
                        catch (Exception ex)
                        {
                            SetTargetFailure(targetDevice, "ERROR: failed to check required operation on target.\n" + ex.Message + ".");
                        }
                    }
                    else
                        SetTargetFailure(targetDevice, "ERROR: failed find device.");
                }
            }));
        }
        /// <summary>
        /// The default check always fails. Derived classes override it to compare the device state
        /// read after reboot with what was requested.
        /// </summary>
        protected virtual bool CheckRequestedOperationSuccessOnTarget(TargetDevice targetDevice, out string errorMessage)
        {
            errorMessage = "Requested operation failed";
            return false;
        }


        /// <summary>
        /// Runs after the device acknowledges the written activation code. The server is told the
        /// operation was done, and the device is rebooted only on a true reply. Exceptions thrown
        /// by RebootDevice reach the outer catch.
        /// </summary>
        protected virtual async void HandleSetActivationCodeResponse(object sender)
        {
            if (sender is Processor processor)
            {
                var device = processor.Parent;
                // Only devices that implement IPowerProfileRemoteChangeableDevice are handled.
                // Replies from other devices are ignored.
                if (device != null && device is IPowerProfileRemoteChangeableDevice pwd)
                {
                    var targetDevice = RemoteServiceOperation.Devices.FirstOrDefault(x => x.Device == device);
                    if (targetDevice != null)
                    {
                        try
                        {
                            try
                            {
                                var ok = await RemoteServiceRequestManager.OperationDone(targetDevice.OperationId, processor.Parent.Serial.Value);
                                if (ok)
                                {
                                    RebootDevice(targetDevice);
                                }
                                else
                                    SetTargetFailure(targetDevice, "ERROR: failed to register profile change on server.");
                            }
                            catch (Exception e)
                            {
                                SetTargetFailure(targetDevice, "ERROR: failed to register profile change on server.\n" + e.Message + ".");
                            }
                        }
                        catch (Exception e)
                        {
                            SetTargetFailure(targetDevice, "Failed to reset device: " + e.Message + ".");
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles the token reply. It sends the operation id, serial, byte order and temporary
        /// token to the server, converts the returned code with ProcessCodeString, and writes the
        /// result to the device.
        /// </summary>
        protected virtual async void HandleGetTokenResponse(object sender)
        {
            if (sender is Processor processor)
            {
                var device = processor.Parent;
                if (device != null)
                {
                    if(processor.Parent is IPowerProfileRemoteChangeableDevice pwd)
                    {
                        var targetDevice = RemoteServiceOperation.Devices.FirstOrDefault(x => x.Device == device);
                        if (targetDevice != null)
                        {
                            try
                            {
                                targetDevice.RunningPhase = TargetDevice.ExecutionPhase.GetActivationCode;

                                var code = await RemoteServiceRequestManager.GetActivationToken(targetDevice.OperationId, device.Serial.Value, pwd.IsBigEndian, pwd.TemporaryToken);
                                if (!string.IsNullOrEmpty(code))
                                {
                                    var err = "";
                                    var finalCode = Wpf_SelvaVio.Plugin.ActivationCodeMgr.ProcessCodeString(code, ref err);
                                    // A null result from ProcessCodeString leaves the target
                                    // Running without a failure message, and only the watchdog
                                    // ends it.
                                    if (finalCode != null)
                                    {
                                        targetDevice.RunningPhase = TargetDevice.ExecutionPhase.SetActivationCode;
                                        pwd.SendCmd_WriteActivationCode(finalCode);
                                    }
                                } 
                                else
                                    SetTargetFailure(targetDevice, "Get invalid activation code from server: '" + code + "'.");
                            }
                            catch (Exception e)
                            {
                                SetTargetFailure(targetDevice, "Failed to get activation code: " + e.Message + ".");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the target into WaitForReboot and hooks ConnectionOpened before sending the reset,
        /// so the reconnection is not missed. It also starts a shared 6-second poll if none is
        /// running.
        /// </summary>
        protected void RebootDevice(TargetDevice device)
        {
            device.RunningPhase = TargetDevice.ExecutionPhase.WaitForReboot;

            if (device.Device is IDeviceConnection connection)
                connection.ConnectionOpened += Proc_Opened;
            device.Device.MainProcessor.SendCmd_Reset(false);

            // Start device monitor timer
            if (_tmrDevicesReconnection == null)
            {
                // While any target is Running, each tick restarts discovery on the main window
                // through the UI dispatcher so that rebooted devices are found again. When no
                // target is Running, the poll disposes itself.
                _tmrDevicesReconnection = System.Reactive.Linq.Observable.Interval(TimeSpan.FromSeconds(6)).Subscribe(_ =>
                {
                    var itemsRunning = RemoteServiceOperation.Devices.Where(x => x.Status == TargetDeviceStatus.Running).Count();
                    if (itemsRunning > 0)
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() => { ((MainWindow)System.Windows.Application.Current.MainWindow).RestartDiscovery(); }));
                    else
                    {
                        _tmrDevicesReconnection.Dispose();
                        _tmrDevicesReconnection = null;
                    }

                });
            }
        }

        /// <summary>
        /// One poll serves all rebooting targets. Null means no poll is active.
        /// </summary>
        private IDisposable _tmrDevicesReconnection;

    }
}
