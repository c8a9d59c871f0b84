/*
 * Base for the MFLC settings panels. InitDevice resolves the FSProc processor and the optical
 * channel selected by ChIndex. AttachEvents and DetachEvents then connect and disconnect their
 * DataChanged and ErrorResponse to the inherited handlers. Because both use _proc without a null
 * check, they depend on InitDevice having run first. Small helpers cover channel enabling, the
 * tunable-filter check and unit formatting.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SeldeVo;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.Msg;
using SeldeVo.MFLC;


namespace Wpf_SelvaVio.MFLC.Settings
{
    public abstract class MFLCDeviceSettings : DeviceSetting
    {
        protected FSProc _proc;
        protected OpticalCh _opticalChannel;

        /// <summary>
        /// The main processor must be an FSProc, which the assert checks. The channel is indexed by
        /// ChIndex, so that index must be within OpticalChannels.
        /// </summary>
        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as FSProc;
            ExceptionHandler.Assert(_proc != null, "");
            _opticalChannel = _proc.OpticalChannels[this.ChIndex];
        }

        public override void AttachEvents()
        {
            if (_device != null)
            {
                _proc.DataChanged += this.OnDeviceDataChanged;
                _proc.ErrorResponse += this.OnDeviceErrorResponse;
                // The channel can be null, so its events are wired only when it exists.
                if (_opticalChannel != null)
                {
                    _opticalChannel.DataChanged += this.OnDeviceDataChanged;
                    _opticalChannel.ErrorResponse += this.OnDeviceErrorResponse;
                }
            }
        }

        public override void DetachEvents()
        {
            if (_device != null)
            {
                // Any background reading on the processor is stopped before the handlers are
                // removed.
                if (_proc is IBackgroundReader)
                {
                    ((IBackgroundReader)_proc).BackgroundReaderStop();
                }
                _proc.DataChanged -= this.OnDeviceDataChanged;
                _proc.ErrorResponse -= this.OnDeviceErrorResponse;
                if (_opticalChannel != null)
                {
                    _opticalChannel.DataChanged -= this.OnDeviceDataChanged;
                    _opticalChannel.ErrorResponse -= this.OnDeviceErrorResponse;
                }
            }
        }

        protected void UpdateChannelEnable()
        {
            // The panel is disabled when there is no channel or the channel is not powered.
            this.IsEnabled = (_opticalChannel != null) && _opticalChannel.IsPowered;
        }

        /// <summary>
        /// True only for a TX channel whose band-pass filter is present, validated and reported as
        /// tunable; RX channels and a null channel give false.
        /// </summary>
        protected bool IsTunableFilterAvailable()
        {
            bool retValue = false;

            if (_opticalChannel != null && _opticalChannel.Type == ChType.TX)
            {
                OptChTx optChTx = _opticalChannel as OptChTx;
                retValue = optChTx.IsBPFilterPresent
                           && optChTx.BandPassFilter.Info.Validated
                           && optChTx.BandPassFilter.Info.IsTunableFilterAvailable;
            }

            return retValue;
        }


        /// <summary>
        /// Rounds to two decimals, e.g. 3.456 gives "3.46 V".
        /// </summary>
        protected static void SetVolt(TextBlock control, double value)
        {
            control.Text = string.Format("{0:F2} V", Math.Round(value, 2));
        }

        protected static void SetCurrent(TextBlock control, double value)
        {
            // The current is shown in default numeric format with no rounding.
            control.Text = $"{value} mA";
        }

        protected static void SetPower(TextBlock control, double value)
        {
            // Uses one decimal, e.g. 12.34 gives "12.3 W".
            control.Text = $"{value:F1} W";
        }
    }
}
