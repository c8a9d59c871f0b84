/*
 * Shared base for the MPA221 settings panels. InitDevice resolves the main processor and the
 * transmitter for this panel's channel. AttachEvents and DetachEvents connect that processor's
 * change and error events to the base handlers. Subclasses read _proc and _transmitter, so
 * InitDevice must run before either event method.
 */
using SeldeVo.MPA221;

namespace Wpf_SelvaVio.MPA221.Settings
{
    /// <summary>
    /// Base class per MPA221
    /// </summary>

    public abstract class MPA221DeviceSettings : Wpf_SelvaVio.Plugin.DeviceSetting
    {
        #region -=[ Properties ]=-

        protected FSProc _proc;

        protected RfTx _transmitter;

        #endregion -=[ Properties ]=-

        #region -=[ DeviceSetting ]=-

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as FSProc;
            ExceptionHandler.Assert(_proc != null);

            // ChIndex is cast to the processor's TX enum to pick the transmitter.
            _transmitter = ((SeldeVo.MPA221.MPA221)this._device).GetTransmitter((SeldeVo.MPA221.FSProc.TX)this.ChIndex);
            ExceptionHandler.Assert(_transmitter != null);
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                this._proc.DataChanged += OnDeviceDataChanged;
                this._proc.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                // A processor that implements IBackgroundReader has its background reading stopped
                // before the handlers are removed.
                var _discover = _proc as SeldeVo.IBackgroundReader;

                if (_discover != null) _discover.BackgroundReaderStop();

                this._proc.DataChanged -= OnDeviceDataChanged;
                this._proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        #endregion -=[ DeviceSetting ]=-
    }
}
