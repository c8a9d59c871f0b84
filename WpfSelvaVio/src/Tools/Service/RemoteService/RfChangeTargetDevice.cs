/*
 * Target device for an RF power-profile change request: the required profile id and label come
 * from the request response at construction, the current profile is set later through
 * SetCurrentProfileInfo, and the minimum firmware comes from the device when it supports remote
 * profile change.
 */
using ReactiveUI;
using SeldeVo;

namespace Wpf_SelvaVio.Tools.Service.RemoteService
{
    public class RfChangeTargetDevice : TargetDevice
    {
        public RfChangeTargetDevice(RequestResponse requestResponse) : base(requestResponse)
        {
            RequiredRfProfileId = this.RequestResponse.service_request_pwr.pwr.id;

            // For example, complete name "Standard" with id 4 gives "Standard (4)"; the current
            // profile uses the same format.
            RequiredRfProfile = $"{this.RequestResponse.service_request_pwr.pwr.complete_name} ({RequiredRfProfileId})";
        }

        [ReactiveUI.Fody.Helpers.Reactive] public int CurrentRfProfileId { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive] public string CurrentRfProfile { get; set; }

        public int RequiredRfProfileId { get; private set; }

        public string RequiredRfProfile { get; private set; }

        public void SetCurrentProfileInfo(int index, string name)
        {
            this.CurrentRfProfileId = index;
            this.CurrentRfProfile = $"{name} ({index})";
        }

        protected override string GetMinimumFwToExecuteRequest()
        {
            // Devices not implementing the interface fall back to the base requirement.
            if (this.Device is IPowerProfileRemoteChangeableDevice tgDevice)
            {
                return tgDevice.RemoteProfileChangeMinimumSupportedFw.ToString();
            }

            return base.GetMinimumFwToExecuteRequest();
        }
    }
}
