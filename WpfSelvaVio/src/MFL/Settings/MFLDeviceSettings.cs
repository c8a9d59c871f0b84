/*
 * Base class for the settings pages of this device family. InitDevice resolves the main processor
 * as an FSProc and picks the optical channel at ChIndex. AttachEvents and DetachEvents then
 * subscribe the shared data-changed and error handlers to both of them, so InitDevice must run
 * before events are attached. Detaching first stops any background reading on the processor.
 * Derived pages share helpers for channel enable state, tunable-filter detection and voltage
 * formatting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MFL;
using SeldeVo;
using static Norberio.Protocol.Msg;
   

namespace Wpf_SelvaVio.MFL.Settings
{

public abstract class MFLDeviceSettings : DeviceSetting
{
    protected FSProc _proc;
    protected OpticalCh _opticalChannel;

    protected override void InitDevice()
    {
        _proc = _device.MainProcessor as FSProc;
        // The processor must be an FSProc, because every derived page reads it through _proc.
        ExceptionHandler.Assert( (_proc != null), "");

        // ChIndex selects which channel of the processor this page shows; all channel-level pages
        // read _opticalChannel.
        _opticalChannel = _proc.OpticalChannels[ChIndex];
    }

    public override void AttachEvents()
    {
        if (_device != null)
        {
            // The processor and the channel each raise their own events, so both are wired to the
            // same two handlers.
            _proc.DataChanged += OnDeviceDataChanged;
            _proc.ErrorResponse += OnDeviceErrorResponse;

            _opticalChannel.DataChanged += OnDeviceDataChanged;
            _opticalChannel.ErrorResponse += OnDeviceErrorResponse;
        }
    }
    public override void DetachEvents()
    {
        if (_device != null)
        {
            // Background reading is stopped before unsubscribing, and only when the processor
            // implements IBackgroundReader.
            IBackgroundReader br = _proc as IBackgroundReader;

            if( br != null)
            {
                // Stop current background read
                br.BackgroundReaderStop();
            }

            _proc.DataChanged -= OnDeviceDataChanged;
            _proc.ErrorResponse -= OnDeviceErrorResponse;

            _opticalChannel.DataChanged -= OnDeviceDataChanged;
            _opticalChannel.ErrorResponse -= OnDeviceErrorResponse;
        }
    }

	protected void UpdateChannelEnable()
    {
        // The whole page is enabled only while the channel is powered.
        IsEnabled = _opticalChannel.IsPowered;
    }

    protected bool IsTunableFilterAvailable()
    {
        if( _opticalChannel.Type == ChType.TX)
        {
            OptChTx optChTx = _opticalChannel as OptChTx;

            // The presence check is evaluated first, so BandPassFilter is read only when a filter
            // is present, and tunability is reported only for a validated board.
            if( optChTx.IsBPFilterPresent && optChTx.BandPassFilter.Info.Validated)
            {
                return optChTx.BandPassFilter.Info.IsTunableFilterAvailable;   
            }
        }

        return false;
    }

    protected void SetVolt(TextBlock control, double value)
    {
        // Values are rounded to two decimals and always printed with two; for example, 11.996
        // becomes "12.00 V".
        control.Text = string.Format("{0:F2} V", Math.Round(value, 2));    
    }
}
}
