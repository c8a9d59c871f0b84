using SeldeVo.MtpMth;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MtpMth
{
    /// <summary>
    /// Base of the MTP/MTH settings pages: the main processor of the device, its transmitter and,
    /// on models that have one, the advanced processor (menu locks, presets, power table).
    /// </summary>
    public abstract class MtpMthDeviceSettings : DeviceSetting
    {
        protected Proc _proc;
        protected Transmitter _transmitter;
        protected IAdvanceProc _advanceProc;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as Proc;
            ExceptionHandler.Assert(_proc != null, "");

            _transmitter = _proc.Transmitter;
            _advanceProc = _proc as IAdvanceProc;
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
                _transmitter.DataChanged += OnDeviceDataChanged;
                _transmitter.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
                _transmitter.DataChanged -= OnDeviceDataChanged;
                _transmitter.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
    }
}
