using System;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.BFLx2;
using Brarolio.Core.DataList;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    public abstract class BFLx2DeviceSettings : DeviceSetting
    {
        protected Proc _proc;
        #region Overrides
        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as Proc;

            // Members of this class and its pages use _proc without null checks, so the main
            // processor must be a Proc.
            ExceptionHandler.Assert((_proc != null), "");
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
                // Background reading stops first, and only if the processor supports it. The
                // events are unhooked after that.
                IBackgroundReader br = _proc as IBackgroundReader;
                if (br != null)
                    br.BackgroundReaderStop();

                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        #endregion

        protected void SetVolt(TextBlock control, Parameter param)
        {
            // The parameter value is divided by 1000 and shown with two decimals, e.g. 12340 →
            // "12.34 V".
            control.Text = string.Format("{0:F2} V", Math.Round(param.GetDoubleValue() / 1000d, 2));
        }

        /// <summary>
        /// Shows the voltage parameter held in the field's Tag; a field with no Tag is left as it is.
        /// </summary>
        protected void UpdateVolt(TextBlock control)
        {
            if (control.Tag is Parameter param)
                SetVolt(control, param);
        }

        /// <summary>
        /// Shows the current parameter (mA) held in the field's Tag; a field with no Tag is left as it is.
        /// </summary>
        protected void UpdateCurrentMilliAmpere(TextBlock control)
        {
            if (control.Tag is Parameter param)
                control.Text = string.Format("{0:F0} mA", param.GetDoubleValue());
        }
    }
}
