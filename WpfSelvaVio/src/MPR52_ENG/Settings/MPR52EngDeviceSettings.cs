using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Base for the settings pages; caches the TIProc processor and follows the replies of the
    /// unit, or of the receiver ChIndex for a page of one receiver.
    /// </summary>
    public abstract class MPR52EngDeviceSettings : DeviceSetting
    {
        protected TIProc _proc;

        /// <summary>
        /// True for a page of the receiver ChIndex.
        /// </summary>
        protected virtual bool PerReceiver => false;

        protected Rx Receiver
        {
            get { return _proc.Receivers[ChIndex]; }
        }

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as TIProc;
            ExceptionHandler.Assert(_proc != null, "");
        }

        public override void AttachEvents()
        {
            if (_device == null)
                return;
            if (PerReceiver)
            {
                Receiver.DataChanged += OnDeviceDataChanged;
                Receiver.ErrorResponse += OnDeviceErrorResponse;
            }
            else
            {
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device == null)
                return;
            if (PerReceiver)
            {
                Receiver.DataChanged -= OnDeviceDataChanged;
                Receiver.ErrorResponse -= OnDeviceErrorResponse;
            }
            else
            {
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
    }
}
