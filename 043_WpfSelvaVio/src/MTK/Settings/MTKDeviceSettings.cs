using SeldeVo.MTK952;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Base for the MTK952 settings pages; caches the FSProc processor, whose events reach the
    /// page's _OnDeviceDataChanged.
    /// </summary>
    public abstract class MTKDeviceSettings : DeviceSetting
    {
        protected FSProc _proc;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as FSProc;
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
