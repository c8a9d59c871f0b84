/*
 * Gives every MCR54 settings page the unit's main processor and its channel's receiver, chosen by
 * ChIndex in InitDevice, and subscribes the page's handlers to the events of both. AttachEvents
 * and DetachEvents use the cached _proc and _receiver, so InitDevice must run first.
 */
using System;
using System.Windows.Controls;

using SeldeVo.MCR54;
using SeldeVo.DataList;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Base of the MCR54 settings pages: the unit's main processor and the receiver of the page's
    /// channel, whose data and errors the page follows.
    /// </summary>
    public abstract class MCR54DeviceSettings : DeviceSetting
    {
        protected Proc _proc;
        protected Receiver _receiver;

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as Proc;
            ExceptionHandler.Assert(_proc != null);

            // ChIndex picks the receiver: 0 gives the first.
            _receiver = _proc.Receivers[ChIndex];
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                // Processor and receiver events go to the same handlers, so a page sees changes at
                // both unit and receiver level.
                _proc.DataChanged += OnDeviceDataChanged;
                _proc.ErrorResponse += OnDeviceErrorResponse;
                _receiver.DataChanged += OnDeviceDataChanged;
                _receiver.ErrorResponse += OnDeviceErrorResponse;
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                // Mirrors AttachEvents exactly, so no handler stays subscribed.
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
                _receiver.DataChanged -= OnDeviceDataChanged;
                _receiver.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        protected void SetVolt(TextBlock control, Parameter param)
        {
            // The value is read as thousandths of a volt: 3300 gives 3.3, shown as "3.30 V".
            control.Text = $"{Math.Round((param as IntParameter).Value / 1000.0, 2):F2} V";
        }
    }
}
