/*
 * Shows and writes a device's display brightness and timeout, front panel lock, identify blink and
 * high optical power alarm enable, all read from and sent through `_proc`. `UpdateParameters`
 * loads every control from the device, while `_OnDeviceDataChanged` refreshes only the group named
 * by an incoming command. `EvidenceChanges` marks controls whose value differs from the device.
 * `Apply` sends a write only for a group that differs and reports whether any write was sent. When
 * the target lacks the high optical power alarm, its row is hidden and that setting is skipped in
 * every read, comparison and write.
 */
using System;
using System.Windows;
using SeldeVo;
using SeldeVo.MTP60;
using static Norberio.Protocol.NETv2Msg;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for Misc.xaml
    /// </summary>
    public partial class Misc : MFLCDeviceSettings
    {
        #region Constructors
        //-------------------------------------------------------------------------------------------------
        public Misc()
        {
            InitializeComponent();
        }
        //-------------------------------------------------------------------------------------------------
        protected override void IntilizeControls()
        {
            // Set the spin box ranges before the alarm row is hidden, so both are in place before
            // any value is loaded.
            InitilizeDisplay();

            // if the transmitter hadn't the out high power alarm
            if (!_proc.IsHighOpticalPwrAlarmSupported)
                rowHiOptPwr.Height = new System.Windows.GridLength(0); // we must to hide the row element from screen
        }
        //-------------------------------------------------------------------------------------------------
        private void InitilizeDisplay()
        {
            // Brightness is shown and written as `Display.Contrast`, a whole number from 1 to 15.
            updDisBrightness.Minimum = 1;
            updDisBrightness.Maximum = 15;
            updDisBrightness.Interval = 1;

            // The timeout uses two ranges with their own step: 5 to 60 by 5, then 70 to 120 by 10,
            // so 60 is followed by 70 and not 65.
            updDisTimeout.RangeSteps.Add(new NumericUpDownRangeStep() { Min = 5, Max = 60, Step = 5 });
            updDisTimeout.RangeSteps.Add(new NumericUpDownRangeStep() { Min = 70, Max = 120, Step = 10 });

            // The label and the button always share one visibility; both collapse when there is no
            // `_proc` or the target cannot blink.
            txtIdentify.Visibility = btnIdentify.Visibility = ((_proc != null) && (_proc.IsBlinkSupportedByTarget) ? Visibility.Visible : Visibility.Collapsed);
        }
        #endregion

        #region Methods
        //-------------------------------------------------------------------------------------------------
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            // Commands not listed here are ignored and leave every control as it is.
            switch ((Cmd)e.Command)
            {
                case Cmd.DISPLAY:
                    UpdateDisplay();
                    break;

                case Cmd.LOCK:
                    UpdateMiscLock();
                    break;

                case Cmd.BLINK:
                case Cmd.ALARM:
                    // The blink state and the alarm enable come with their own commands; the
                    // sub-command selects which control to refresh.
                    if ((Cmd)e.Command == Cmd.BLINK && e.SubCommand == (int)SubCmd.BLINK_ACTIVATE) UpdateIdentify();
                    else if ((Cmd)e.Command == Cmd.ALARM && e.SubCommand == (int)SubCmd.ALARM_ENABLE) UpdateHiOptPwrAlarmEnable();
                    // Any other sub-command of BLINK or ALARM refreshes nothing.
                    break;
            }
        }
        //-------------------------------------------------------------------------------------------------
        protected override void EvidenceChanges()
        {
            // Each control is compared with the value it was loaded from, so the marks match what
            // `Apply` would write.
            Plugin.DeviceSetting.CheckChanged(updDisBrightness, _proc.Display.Contrast);
            Plugin.DeviceSetting.CheckChanged(updDisTimeout, _proc.Display.Timeout);
            Plugin.DeviceSetting.CheckChanged(chkLocked, _proc.IsPanelLocked);

            // it's to avoid check the Optical Pwr Alarm when the transmitter is a MTP
            if (_proc.IsHighOpticalPwrAlarmSupported)
                Plugin.DeviceSetting.CheckChanged(chkHiOptPwrAlarmEnabled, _proc.HighOpticalPwrAlarmEnabled.Value);

            // The base comparison runs after this panel's own checks.
            base.EvidenceChanges();
        }
        //-------------------------------------------------------------------------------------------------
        protected override void UpdateParameters()
        {
            // This is a full refresh; `UpdateHiOptPwrAlarmEnable` checks alarm support itself, so
            // it is safe to call on any target.
            UpdateDisplay();
            UpdateMiscLock();
            UpdateIdentify();
            UpdateHiOptPwrAlarmEnable();
        }
        //-------------------------------------------------------------------------------------------------
        private void UpdateDisplay()
        {
            // The spin box values are assigned directly here, unlike the lock checkbox, which goes
            // through `DeviceSetting.SetValue`.
            updDisBrightness.Value = _proc.Display.Contrast;
            updDisTimeout.Value = _proc.Display.Timeout;
        }
        //-------------------------------------------------------------------------------------------------
        private void UpdateMiscLock()
        {
            Plugin.DeviceSetting.SetValue(chkLocked, _proc.IsPanelLocked);
        }

        //-------------------------------------------------------------------------------------------------
        private void UpdateIdentify()
        {
            // The button's caption and its toggle state both follow `IsBlinking`, so a device-side
            // change updates both together.
            btnIdentify.Content = (_proc.IsBlinking ? "Active" : "Not active");
            btnIdentify.IsOn = _proc.IsBlinking;
        }
        //-------------------------------------------------------------------------------------------------
        // updates the high optical power alarm enabled/disabled status
        private void UpdateHiOptPwrAlarmEnable()
        {
            // If the alarm is not supported, the checkbox keeps whatever it held, and its row is
            // hidden.
            if (_proc.IsHighOpticalPwrAlarmSupported)
                chkHiOptPwrAlarmEnabled.IsChecked = _proc.HighOpticalPwrAlarmEnabled.Value;
        }
        //-------------------------------------------------------------------------------------------------
        public override bool Apply()
        {
            // `result` becomes true when at least one write command is sent. Each group is tried
            // on its own, so a failure in one still lets the later groups go out.
            bool result = false;
            string message;
            
            try
            {
                // Brightness and timeout are sent in one command whenever either differs. For
                // example, brightness 8 against contrast 8 and timeout 30 against 20 sends (30,
                // 8), with timeout first. Both values fit in a byte because of the ranges set
                // above.
                if (!((updDisBrightness.Value == _proc.Display.Contrast) && (updDisTimeout.Value == _proc.Display.Timeout)))
                {
                    _proc.SendCmd_WriteDisplay((byte)updDisTimeout.Value, (byte)updDisBrightness.Value);

                    result = true;
                }
            }
            catch (Exception e)
            {
                // The error is logged and shown, and execution goes on to the lock write with
                // `result` unchanged.
                Log.WriteStringToLog(e);

                message = "Error writing display settings:\n";
                message += e.Message;

                MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
            }//try

            try
            {
                // `IsChecked.Value` reads the nullable checkbox state as a plain bool.
                if (chkLocked.IsChecked.Value != _proc.IsPanelLocked)
                {
                    _proc.SendCmd_WriteRemoteLock(chkLocked.IsChecked.Value);

                    result = true;
                }
            }
            catch (Exception e)
            {
                Log.WriteStringToLog(e);

                message = "Error writing panel lock settings:\n";
                message += e.Message;

                MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
            }//try
            
            // it's to avoid check the Optical Pwr Alarm when the transmitter is a MTP
            if (_proc.IsHighOpticalPwrAlarmSupported)
            {
                // This write has no try/catch, so an exception here leaves `Apply` after any
                // earlier writes have already been sent.
                if (chkHiOptPwrAlarmEnabled.IsChecked.Value != _proc.HighOpticalPwrAlarmEnabled.Value)
                {
                    _proc.SendCmd_WriteEnableHiOpticalPwr(chkHiOptPwrAlarmEnabled.IsChecked.Value);

                    result = true;
                }
            }

            // Returns false when nothing differed or when every attempted write failed.
            return result;
        }
        //-------------------------------------------------------------------------------------------------
        private void BtnIdentify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `Blink` receives the toggle state the button has after the click. Any error is
                // logged and shown, and the button is not reset.
                if ((_proc != null) && (_proc.IsBlinkSupportedByTarget))
                    _proc.Blink(btnIdentify.IsOn);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex);

                string message = "Error on device identify activation:\n";
                message += ex.Message;

                MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
