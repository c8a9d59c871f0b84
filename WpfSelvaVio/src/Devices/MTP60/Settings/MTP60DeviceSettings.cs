/*
 * Shared base of the MTP60 settings pages. InitDevice takes the MTP60 processor from the device
 * and its transmitter from that processor; AttachEvents and DetachEvents subscribe both objects to
 * the same data-changed and error handlers. InitDevice must run before AttachEvents, since
 * attaching dereferences _proc and _transmitter whenever a device is set.
 */
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MTP60
{
    /// <summary>
    /// Base of the MTP60 pages: resolves the MTP60 processor and its transmitter from the device
    /// and wires their data and error events.
    /// </summary>
    public abstract class MTP60DeviceSettings : DeviceSetting
    {
        protected SeldeVo.MTP60.Proc _proc;
        protected SeldeVo.MTP60.Transmitter _transmitter;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as SeldeVo.MTP60.Proc;
            // Fails the assertion when the device's main processor is not an MTP60 processor.
            ExceptionHandler.Assert(_proc != null, "");

            _transmitter = _proc.Transmitter;
        }

        public override void AttachEvents()
        {
            // Without a device nothing is subscribed; DetachEvents checks the same condition, so
            // the subscriptions stay paired.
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
