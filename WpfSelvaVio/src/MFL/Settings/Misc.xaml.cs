/*
 * Settings page for the device's front panel and general options: display brightness and timeout,
 * panel lock, the high optical power alarm enable and the identify (blink) function.
 * UpdateParameters loads every section from the processor. _OnDeviceDataChanged refreshes only the
 * section matching each reply, and EvidenceChanges compares controls with device values. Apply
 * sends a write command only for the settings that differ and reports whether any was sent. The
 * identify button is the exception: it sends its command at once on click instead of through
 * Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.NETv2Msg;
using SeldeVo.MFL;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for Misc.xaml
    /// </summary>
    public partial class Misc : MFLDeviceSettings
    {
        public Misc()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // The display ranges are set first; the alarm row is then collapsed to zero height
            // when the processor does not support that alarm.
            InitilizeDisplay();

            // Disable High Optical Power Alarm management 
            if (!_proc.IsHighOpticalPwrAlarmSupported)
                rowHiOptPwr.Height = new GridLength(0); 
            
        }

        private void InitilizeDisplay()
        {
            // Brightness is edited in whole steps from 1 to 15 and corresponds to
            // Display.Contrast.
            updDisBrightness.Minimum = 1; 
            updDisBrightness.Maximum = 15;
            updDisBrightness.Interval = 1;

            // The timeout is given two step ranges: 5 to 60 in steps of 5, then 70 to 120 in steps
            // of 10.
            updDisTimeout.RangeSteps.Add(new NumericUpDownRangeStep(){Min = 5, Max = 60, Step = 5});
            updDisTimeout.RangeSteps.Add(new NumericUpDownRangeStep(){Min = 70, Max= 120, Step=10});

            // Hide identify button for no BraroLio compatible product
            txtIdentify.Visibility = btnIdentify.Visibility = ( _proc != null && _proc.IsBlinkSupportedByTarget) ? 
                                                                            Visibility.Visible :
                                                                            Visibility.Collapsed;
        }

        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
			// The command byte is cast to Cmd; commands not listed here are ignored.
			switch ((Cmd) e.Command )
			{
                case Cmd.DISPLAY:
                    // DISPLAY replies carry both brightness and timeout, so both are refreshed
                    // together.
                    UpdateDisplay();
                    break;

                case Cmd.LOCK:
                    UpdateMiscLock();
                    break;

                case Cmd.BLINK:
                {
                    // Blink replies refresh the button only for the activate subcommand.
                    if(e.SubCommand == (byte)SubCmd.BLINK_ACTIVATE)
                        UpdateIdentify();
                }
                break;

                case Cmd.ALARM:
                    // Only the alarm enable subcommand concerns this page.
                    if( e.SubCommand == (byte) SubCmd.ALARM_ENABLE )
                    {
                        // The alarm state is written to the checkbox only when the processor
                        // supports it.
                        UpdateHiOptPwrAlarmEnable();
                    }
                    break;

                
            }
        }

        /// <summary>
        /// Each editable control is passed to CheckChanged with the device value it mirrors. The
        /// alarm value is read only when supported, and the base implementation runs last.
        /// </summary>
        protected override void EvidenceChanges()
        {
            CheckChanged(updDisBrightness, _proc.Display.Contrast);
            CheckChanged(updDisTimeout, _proc.Display.Timeout);

            if( _proc.IsHighOpticalPwrAlarmSupported)
            {
                CheckChanged(chkHiOptPwrAlarmEnabled, _proc.HighOpticalPwrAlarmEnabled.Value); 
            }

            // Panel Lock
            CheckChanged(chkLocked, _proc.IsPanelLocked);

            base.EvidenceChanges();
        }

        /// <summary>
        /// Loads every section from the processor; UpdateHiOptPwrAlarmEnable does nothing when the
        /// alarm is unsupported.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateDisplay();
            UpdateMiscLock();
            UpdateIdentify();

            UpdateHiOptPwrAlarmEnable();
        }

        private void UpdateDisplay()
        {
            // Display
            updDisBrightness.Value = _proc.Display.Contrast;
            updDisTimeout.Value = _proc.Display.Timeout;
        }

        private void UpdateHiOptPwrAlarmEnable()
        {
            if( _proc.IsHighOpticalPwrAlarmSupported)
            {
                chkHiOptPwrAlarmEnabled.IsChecked = _proc.HighOpticalPwrAlarmEnabled.Value; 
            }
        }

        /// <summary>
        /// Panel lock is shown in chkLocked through SetValue, the same control that EvidenceChanges
        /// and Apply use.
        /// </summary>
        private void UpdateMiscLock()
        {
            // Panel Lock
            SetValue(chkLocked, _proc.IsPanelLocked);
        }

        private void UpdateIdentify()
        {
            // The button caption and its on state both follow the processor's IsBlinking flag.
            btnIdentify.Content = _proc.IsBlinking ? "Active" : "Not active";
            btnIdentify.IsOn = _proc.IsBlinking;
        }

        /// <summary>
        /// Display and panel-lock writes each have their own try block. A failure in one is logged
        /// and shown in a message box, and the next write is still attempted. isChanged is set only
        /// after a write command returns, so a failed write does not count.
        /// </summary>
        public override bool Apply()
        {
            bool isChanged = false;
            string errMessage;

            // Display
            try
            {
                // A change to either value sends one command carrying both.
                if ( updDisBrightness.Value != _proc.Display.Contrast || 
					 updDisTimeout.Value != _proc.Display.Timeout)
				{
                    // The argument order is timeout, then brightness; both fit in a byte because
                    // their ranges end at 120 and 15.
                    _proc.SendCmd_WriteDisplay( (byte) updDisTimeout.Value, (byte) updDisBrightness.Value);
					isChanged = true;
				}
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog( ex, "Apply");

                errMessage = "Error writing display settings:\n";
				errMessage += ex.Message;

                MyMessageBox.Show(this, errMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Panel locked
            try
            {
                // The lock command is sent only when the checkbox differs from the device state.
                if (chkLocked.IsChecked.Value != _proc.IsPanelLocked)
				{
                    _proc.SendCmd_WriteRemoteLock(chkLocked.IsChecked.Value);
					isChanged = true;
				}
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog( ex, "Apply");

                errMessage = "Error writing panel lock settings:\n";
				errMessage += ex.Message;

                MyMessageBox.Show(this, errMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // High Optical Power Alarm Enable
            if( _proc.IsHighOpticalPwrAlarmSupported )
            {
                // The alarm enable is compared and written only on processors that support it.
                if (chkHiOptPwrAlarmEnabled.IsChecked.Value != _proc.HighOpticalPwrAlarmEnabled.Value)
                {
                    _proc.SendCmd_WriteEnableHiOpticalPwr( (bool) chkHiOptPwrAlarmEnabled.IsChecked);
                    isChanged = true;
                }
            }

            // True when at least one write command was sent without an exception.
            return isChanged;
        }

        /// <summary>
        /// The button's new IsOn state is sent at once. The caption is set again from IsBlinking
        /// when a BLINK_ACTIVATE reply reaches _OnDeviceDataChanged.
        /// </summary>
        private void BtnIdentify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same support check that decides the button's visibility also guards the
                // command.
                if( _proc != null && _proc.IsBlinkSupportedByTarget)
                {
                    _proc.Blink(btnIdentify.IsOn);
                }
            }
            catch(Exception ex)
            {
                Log.WriteStringToLog( ex, "BtnIdentify_Click");

                string errMessage = "Error on device identify activation:\n";
				errMessage += ex.Message;

                MyMessageBox.Show(this, errMessage, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
