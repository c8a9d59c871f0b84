/*
 * Base class for the SPL22xx settings pages. InitDevice binds the device's main processor as
 * _proc, which the pages read their parameters from, and AttachEvents and DetachEvents route its
 * data and error events to the DeviceSetting handlers. Those two methods check only _device, so
 * InitDevice must set _proc first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;

namespace Wpf_SelvaVio.SPL22xx.Settings {
    public class SPL22xxDeviceSettings : DeviceSetting {
        /// <summary>
        /// Gerätespezifisches Modul
        /// </summary>
        protected SeldeVo.SPL22xx.Proc _proc;

        protected override void InitDevice() {
            _proc = _device.MainProcessor as SeldeVo.SPL22xx.Proc;
            ExceptionHandler.Assert(_proc != null, "");
            _proc.Activity += OnProcessorActivity;
        }
        public override void AttachEvents() { 
            if (_device != null) {
                _proc.DataChanged += OnDeviceDataChanged; 
                _proc.ErrorResponse += OnDeviceErrorResponse; 
            }
        }
        public override void DetachEvents() {
            if (_device != null) { 
                _proc.DataChanged -= OnDeviceDataChanged;
                _proc.ErrorResponse -= OnDeviceErrorResponse; 
            }
        }
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e) { }

        #region Update helper functions
        protected void SetVolt(TextBlock control, Parameter param) {
            // Divides by 1000 and rounds to two places, so 4987 shows as 4.99 V with the current
            // culture's decimal separator.
            control.Text = string.Format("{0:F2} V", Math.Round(((IntParameter)param).Value / 1000d, 2));
        }
        #endregion
    }
}
