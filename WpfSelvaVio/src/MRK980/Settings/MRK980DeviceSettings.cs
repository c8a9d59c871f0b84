using System;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;

namespace Wpf_SelvaVio.MRK980
{
    /// <summary>
    /// Base for MRK980 pages: _proc is the device's main processor, whose data and error events
    /// reach the page.
    /// </summary>
    public class MRK980DeviceSettings : DeviceSetting
    {
        protected SeldeVo.MRK980.Proc _proc;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as SeldeVo.MRK980.Proc;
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

        /// <summary>
        /// The parameter holds millivolts: 12500 shows as "12.50 V".
        /// </summary>
        protected void SetVolt(TextBlock control, Parameter param)
        {
            control.Text = string.Format("{0:F2} V", Math.Round(param.GetIntValue() / 1000d, 2));
        }
    }
}
