/*
 * Shared base for the MCR54 dual settings pages. InitDevice binds the page to the device's Proc
 * and to the Receiver picked by ChIndex. AttachEvents and DetachEvents then route the data-change
 * and error events of both objects to the page's handlers. The class also holds a list of controls
 * that subclasses register, and EnableControlsOnSquelchMode turns them on or off together.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Norberio;
using SeldeVo;
using SeldeVo.MCR54_Dual;
using SeldeVo.DataList;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    public abstract class MCR54DualDeviceSettings : DeviceSetting
    {
        protected Proc _proc;
        protected Receiver _receiver;

        /// <summary>
        /// AttachEvents and DetachEvents dereference both fields set here, so this has to run
        /// first.
        /// </summary>
        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as Proc;
            ExceptionHandler.Assert(_proc != null);

            _receiver = _proc.Receivers[ChIndex];
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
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
				// The background reader is stopped before the handlers are removed.
				if(_proc != null)
				{
					((IBackgroundReader)_proc).BackgroundReaderStop();
				}

                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse;
                _receiver.DataChanged -= OnDeviceDataChanged;
                _receiver.ErrorResponse -= OnDeviceErrorResponse;
            }
        }

        protected List<Control> _controlsOnSquelchMode = new List<Control>();

        protected void UpdateChannelEnable()
        {
        }

        protected void SetVolt(TextBlock control, Parameter param)
        {
            // Divides the raw value by 1000 and rounds to two places, so 3456 becomes 3.456 and is
            // shown as "3.46 V".
            control.Text = $"{Math.Round((param as IntParameter).Value / 1000.0, 2):F2} V";
        }

        protected void EnableControlsOnSquelchMode( bool modeIsUser )
        {
            foreach (var control in _controlsOnSquelchMode)
            {
                control.IsEnabled = modeIsUser;
            }

        }
    }
}
