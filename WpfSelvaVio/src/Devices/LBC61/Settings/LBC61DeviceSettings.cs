using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.LBC61.Settings
{
    /// <summary>
    /// Base of the LBC61 charger pages: resolves the charger's processor and wires its data and
    /// error events.
    /// </summary>
    public abstract class LBC61DeviceSettings : DeviceSetting
    {
        protected SeldeVo.LBC61.Proc _proc;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as SeldeVo.LBC61.Proc;
            ExceptionHandler.Assert(_proc != null, "");
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
    }
}
