/*
 * Shared base for MRK16 settings pages. InitDevice binds the device's main processor as a Proc,
 * and the attach and detach pair subscribe to and unsubscribe from its data and error events. The
 * helpers format parameter values into text blocks.
 */
using System;
using Brarolio.Core.DataList;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MRK16;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    public abstract class MRK16DeviceSettings : DeviceSetting
    {
        protected Proc _proc;
        protected int _chIndex => ChIndex;

        protected override void InitDevice()
        {
            // AttachEvents and DetachEvents dereference _proc without a null check, so InitDevice
            // must run first and the main processor must be a Proc.
            _proc = _device.MainProcessor as Proc;
            ExceptionHandler.Assert(_proc != null);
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
                // A processor that also reads in the background is stopped before the handlers are
                // removed.
                if (_proc is IBackgroundReader proc)
                {
                    proc.BackgroundReaderStop();
                }
                
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        protected void SetVolt(TextBlock control, Parameter param)
        {
            // The raw value is divided by 1000 and shown with two decimals, e.g. 3300 becomes
            // "3.30 V".
            control.Text = $"{Math.Round(param.GetDoubleValue() / 1000, 2):F2} V";
        }

        protected static void UpdateTemp(TextBlock control, Parameter param)
        {
            control.Text = Formatter.Temperature(param.GetDoubleValue());
        }

        protected void UpdateCurrentMilliAmpere(TextBlock control, Parameter param)
        {
            control.Text = Formatter.MilliAmpere(param.GetDoubleValue(), 0);
        }
    }
}
