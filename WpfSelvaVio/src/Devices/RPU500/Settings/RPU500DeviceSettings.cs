/*
 * Gives the RPU500 settings pages their device parts. InitDevice casts the device's main processor
 * to the RPU500 processor and takes its transmitter and receiver from it. AttachEvents and
 * DetachEvents then subscribe and unsubscribe the same two base handlers on all three parts.
 * InitDevice must run first, since both event methods use the fields it sets.
 */
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.RPU500
{
    /// <summary>
    /// Base of the RPU500 pages: resolves the RPU500 processor, its transmitter and its receiver
    /// from the device and wires their data and error events.
    /// </summary>
    public abstract class RPU500DeviceSettings : DeviceSetting
    {
        protected SeldeVo.RPU500.Proc _proc;
        protected SeldeVo.RPU500.Transmitter _transmitter;
        protected SeldeVo.RPU500.Receiver _receiver;

        protected override void InitDevice()
        {
            // A main processor of another type leaves _proc null, and the assert below stops only
            // a debug build.
            _proc = _device.MainProcessor as SeldeVo.RPU500.Proc;
            ExceptionHandler.Assert(_proc != null, "");

            _transmitter = _proc.Transmitter;
            _receiver = _proc.Receiver;
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                // The processor, transmitter and receiver all feed the same data and error
                // handlers, so calling this twice would add each handler twice.
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
                _transmitter.DataChanged += OnDeviceDataChanged;
                _transmitter.ErrorResponse += OnDeviceErrorResponse;
                _receiver.DataChanged += OnDeviceDataChanged;
                _receiver.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                // Mirrors AttachEvents; removing a handler that was never added leaves the event
                // unchanged.
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
                _transmitter.DataChanged -= OnDeviceDataChanged;
                _transmitter.ErrorResponse -= OnDeviceErrorResponse;
                _receiver.DataChanged -= OnDeviceDataChanged;
                _receiver.ErrorResponse -= OnDeviceErrorResponse;
            }
        }
    }
}
