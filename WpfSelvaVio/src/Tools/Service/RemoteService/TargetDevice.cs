/*
 * Holds one device targeted by a remote service request and turns its state into what the UI
 * shows. The constructor copies id, serial and request date from the request response. It then
 * wires three reactive subscriptions: disabling a target clears its selection, each Status change
 * picks a description and a brush, and each RunningPhase change while Running shows the phase text
 * and a progress percentage. Callers drive a target by setting Status and RunningPhase. SetFailed
 * and SetRunningPercentage go through the same Status rules.
 */
using Abt.Controls.SciChart.Model.DataSeries;
using MahApps.Metro.Controls;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Windows;
using System.Windows.Media;
using SeldeVo;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    public abstract class TargetDevice : ViewModelBase
    {
        /// <summary>
        /// Steps of a remote operation in order; their numeric values 0 to 5 are used directly to
        /// compute progress, so reordering or inserting members changes the percentages.
        /// </summary>
        public enum ExecutionPhase
        {
            GetToken,
            GetActivationCode,
            SetActivationCode,
            WaitForReboot,
            WaitForBrowseCompleted,
            OpDone
        }

        /// <summary>
        /// Progress text shown per phase while Running; every ExecutionPhase member has an entry
        /// here, so the ContainsKey check only matters for a phase added without one.
        /// </summary>
        protected static Dictionary<ExecutionPhase, string> _executionDescriptions = new Dictionary<ExecutionPhase, string>()
        {
            { ExecutionPhase.GetToken, "Getting token from device..." },
            { ExecutionPhase.GetActivationCode, "Getting activation code from server..." },
            { ExecutionPhase.SetActivationCode, "Setting activation code on device..." },
            { ExecutionPhase.WaitForReboot, "Waiting for device reboot..." },
            { ExecutionPhase.WaitForBrowseCompleted, "Waiting for device browse completion..." },
            { ExecutionPhase.OpDone, "Operation done successfully." }
        };

        #region Public properties
        public RequestResponse RequestResponse { get; private set; }

        [Reactive]
        public bool IsSelected { get; set; } = false;

        [Reactive]
        public bool IsEnabled { get; set; } = false;

        [Reactive]
        public TargetDeviceStatus Status { get; set; }

        public int OperationId { get; private set; }
        public WDevice Device { get; set; } = null;


        [Reactive]
        public string Model { get; set; }
        public string Serial { get; protected set; }
        public DateTime RequestDate { get; protected set; }
        public string Link { get; set; }
        public string FwVersion { get; set; }

        [Reactive]
        public string StatusDescription { get; protected set; }

        [Reactive]
        public Brush StatusForeground { get; private set; } = (Brush)Application.Current.Resources["ForegroundControlBrush"];

        [Reactive]
        public int ExecutionPercentage { get; private set; } = 0;

        [Reactive]
        public ExecutionPhase RunningPhase { get; set; }
        #endregion

        public TargetDevice(RequestResponse requestResponse)
        {
            // The request response is required; the identity fields below are read from it once,
            // here, and not refreshed later.
            this.RequestResponse = requestResponse 
                ?? throw new NullReferenceException("requestResponse");
            OperationId = this.RequestResponse.id;
            Serial = this.RequestResponse.device_sn;
            RequestDate = this.RequestResponse.requested_at;

            // Turning a target off also deselects it, so a disabled target never stays selected.
            this.WhenAnyValue(x => x.IsEnabled).Subscribe(x =>
                {
                    if (!x) 
                    { 
                        IsSelected = false; 
                    }
                });

            // WhenAnyValue also fires with the initial Status, so StatusDescription and
            // StatusForeground are set during construction.
            this.WhenAnyValue(x => x.Status).Subscribe(x =>
            {
                string statusDescription;
                Brush foreground = (Brush)Application.Current.Resources["ForegroundControlBrush"];
                switch (x)
                {
                    case TargetDeviceStatus.FwNotValid:
                        statusDescription = "FW not supported.";
                        // The minimum firmware hint is appended only when the device supports
                        // remote power profile change; otherwise the message stays generic.
                        if (this.Device is SeldeVo.IPowerProfileRemoteChangeableDevice)
                        {
                            statusDescription += $" Please update FW to {GetMinimumFwToExecuteRequest()} or grater.";
                        }
                        foreground = Brushes.Orange;
                        break;
                    case TargetDeviceStatus.Offline:
                        statusDescription = "OFFLINE";
                        foreground = Brushes.Orange;
                        break;
                    case TargetDeviceStatus.OperationNotRequired:
                        statusDescription = "Operation not necessary";
                        break;
                    case TargetDeviceStatus.Ready:
                        statusDescription = "Ready";
                        break;
                    case TargetDeviceStatus.Running:
                        statusDescription = "Running";
                        break;
                    case TargetDeviceStatus.Success:
                        statusDescription = "Operation completed successfully";
                        foreground = Brushes.Green;
                        break;
                    case TargetDeviceStatus.Error:
                        statusDescription = "Failed";
                        foreground = Brushes.Red;
                        break;
                    default:
                        statusDescription = "";
                        break;
                }
                StatusDescription = statusDescription;
                StatusForeground = foreground;
                // Leaving Running for any status resets progress to 0, so a finished or failed
                // target does not keep a stale value.
                if(x != TargetDeviceStatus.Running)
                {
                    ExecutionPercentage = 0;
                }
            });

            // Phase changes are applied on the main scheduler and ignored unless Status is
            // Running.
            this.WhenAnyValue(x => x.RunningPhase).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                if (Status == TargetDeviceStatus.Running)
                {
                    if (_executionDescriptions.ContainsKey(x))
                    {
                        StatusDescription = _executionDescriptions[x];
                    }

                    // Phase value times 100 over the last phase index gives the progress: GetToken
                    // 0 gives 0%, SetActivationCode 2 gives 200/5 = 40%, OpDone 5 gives 100%.
                    SetRunningPercentage((100 * (int)x) / 5);
                }
            });
        }

        public void SetFailed(string reason)
        {
            // Status is set first because its subscription writes "Failed" into StatusDescription;
            // the reason then replaces it, and swapping the two lines would lose the reason.
            Status = TargetDeviceStatus.Error;
            StatusDescription = reason;
        }

        protected void SetRunningPercentage(int value)
        {
            // Outside Running the value is dropped, preserving the reset to 0 done by the Status
            // subscription.
            if(Status == TargetDeviceStatus.Running)
            {
                ExecutionPercentage = value;
            }
        }

        /// <summary>
        /// Base text used in the FwNotValid message; derived types can override it to name a real
        /// version.
        /// </summary>
        protected virtual string GetMinimumFwToExecuteRequest()
        {
            return "?";
        }
    }
}
