/*
 * Abstract base for MATF settings pages: InitDevice stores the device's main processor as a Proc,
 * AttachEvents and DetachEvents wire its DataChanged and ErrorResponse events to the page's
 * handlers, and helpers pick a changed-value brush and format voltages.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MATF;
using SeldeVo.MATF.Data;
using static Norberio.Protocol.Msg;
using Brarolio.Core.DataList;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MATF.Settings
{
    public abstract class MATFDeviceSettings : DeviceSetting
    {
        protected Proc _proc;

        protected override void InitDevice()
        {
            // Cast to specific type
            _proc = _device.MainProcessor as Proc;
            // The as cast yields null when the main processor is not a Proc, and the event methods
            // dereference _proc with no null check of their own.
            ExceptionHandler.Assert(_proc != null,"");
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
                // Stop background reader if active
                var reader = _proc as IBackgroundReader;
                // A processor without IBackgroundReader gives null here, so the call is skipped;
                // otherwise reading stops before the handlers are removed.
                reader?.BackgroundReaderStop();

                // Detach events
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        /// <summary>
        /// Foreground of an input whose value differs from the unit's (the view models' brushes).
        /// </summary>
        protected static System.Windows.Media.Brush IsChangedBrush(bool isChanged)
        {
            return (System.Windows.Media.Brush)System.Windows.Application.Current.FindResource(isChanged ? "ForegroundParamValueChanged" : "ForegroundParamBrush");
        }

        protected void SetVolt(TextBlock control, Parameter param)
        {
            // The raw value is divided by 1000 and shown with two decimals, e.g. 3300 becomes
            // "3.30 V".
            control.Text = String.Format("{0:F2} V", Math.Round(param.GetDoubleValue() / 1000, 2));
        }
    }
}
