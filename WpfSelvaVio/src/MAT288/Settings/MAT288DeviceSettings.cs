using SeldeVo.MAT2xx;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT288.Settings
{
    /// <summary>
    /// Base for the MAT288 settings pages; caches the unit's processor, whose events reach the
    /// page's _OnDeviceDataChanged, and the antenna of the page's channel (ChIndex).
    /// </summary>
    public abstract class MAT288DeviceSettings : DeviceSetting
    {
        protected TIProc _proc;
        protected int _chIndex;
        protected SeldeVo.MAT2xx.Antenna _antenna;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as TIProc;
            ExceptionHandler.Assert(_proc != null, "");
            _chIndex = ChIndex;
            _antenna = _chIndex < _proc.Antennas.Count ? _proc.Antennas[_chIndex] : null;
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
