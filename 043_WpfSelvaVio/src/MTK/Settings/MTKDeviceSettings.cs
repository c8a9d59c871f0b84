using System.Windows.Controls;
using SeldeVo.MTK952;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MTK.Settings
{
    /// <summary>
    /// Base for the MTK952 settings pages; caches the FSProc processor, whose events reach the
    /// page's _OnDeviceDataChanged, and the transmitter of the page's channel (ChIndex).
    /// </summary>
    public abstract class MTKDeviceSettings : DeviceSetting
    {
        protected FSProc _proc;
        protected RfTx _tx;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as FSProc;
            ExceptionHandler.Assert(_proc != null, "");
            _tx = ((MTK952)_device).GetTransmitter((FSProc.TX)ChIndex);
        }

        /// <summary>
        /// A control that may change a setting only while the page's transmitter is master.
        /// </summary>
        protected void AddMasterEnabledControl(Control control)
        {
            control.IsEnabled = _tx.IsMasterMode;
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
