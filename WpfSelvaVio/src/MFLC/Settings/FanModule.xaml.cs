/*
 * Shows the fan module of an MFLC processor: inlet and outlet temperatures, five alarm LEDs, a
 * status LED and duty percentage per fan, a data-valid LED, and a checkbox for whether the module
 * is connected. UpdateParameters redraws everything at once. After that, two event paths keep the
 * view current: the _OnDeviceDataChanged override reacts to processor commands, and a handler on
 * the fan module's own DataChanged redraws temperatures and fans on STATUS after moving to the GUI
 * thread. When the module is unsupported or its data is flagged invalid, each display helper falls
 * back to "-" and dark gray. Apply writes the checkbox to the device only when it differs from the
 * processor's flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf_SelvaVio.Plugin;
using static Norberio.Protocol.NETv2Msg;
using SeldeVo.MFLC;
using static Norberio.Protocol.Msg;


namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for FanModule.xaml
    /// </summary>
    public partial class FanModule : MFLCDeviceSettings
    {
        public FanModule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the front-panel fan row when the module reports fewer than seven fans. For
        /// example, with 6 fans the row height becomes 0, so only the three inlet and three outlet
        /// fans stay visible.
        /// </summary>
        protected override void IntilizeControls()
        {
            if (_proc.FanModule.FansCount < 7)
            {
                rowFanFrontPanel.Height = new GridLength(0);
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            if (_device != null)
            {
                // Adds the fan module's own DataChanged on top of the processor and channel events
                // the base class wires. DetachEvents removes the same handler, which keeps
                // subscribe and unsubscribe paired.
                _proc.FanModule.DataChanged += FanModule_DataChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            if (_device != null)
            {
                _proc.FanModule.DataChanged -= FanModule_DataChanged;
            }
        }

        /// <summary>
        /// STATUS and STATUS_EXT refresh only the data-valid LED. FAN_MOD with subcommand 0
        /// refreshes the connected checkbox, and through it the temperatures and fans. Any other
        /// command is ignored here.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            Cmd cmd = (Cmd)e.Command;
            switch (cmd)
            {
                case Cmd.STATUS:
                case Cmd.STATUS_EXT:
                    {
                        this.UpdateDataValidLed();
                    }
                    break;
                case Cmd.FAN_MOD:
                    {
                        if (e.SubCommand == 0)
                        {
                            this.UpdateModuleControlEnabled();
                        }
                    }
                    break;
            }
        }

        private void FanModule_DataChanged(object sender, DataChangedEventArgs e)
        {
            // the following piece of code is to ensure that the event is handled on the correct thread
            if (!this.Dispatcher.CheckAccess())
            {
                // the event is fired from the processor thread and not from the GUI thread
                // then it must be dispatched to GUI thread
                this.Dispatcher.Invoke(() => FanModule_DataChanged(sender, e));
                // Invoke runs the re-entrant call on the GUI thread and waits for it, so returning
                // here stops the body from also running on the calling thread.
                return;
            }

            // Only a STATUS update from the fan module redraws the readings; other commands from
            // this source change nothing on screen.
            if ((Cmd)e.Command == Cmd.STATUS)
            {
                this.UpdateTemperatures();
                this.UpdateFans();
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(chkFanModuleEnabled, _proc.IsFanModuleSupported);
            base.EvidenceChanges();
        }

        protected override void UpdateParameters()
        {
            UpdateDataValidLed();
            UpdateModuleControlEnabled();
            this.UpdateTemperatures();
            this.UpdateFans();
        }

        /// <summary>
        /// The checkbox is set first because both redraws below are gated on the same
        /// IsFanModuleSupported flag.
        /// </summary>
        private void UpdateModuleControlEnabled()
        {
            DeviceSetting.SetValue(chkFanModuleEnabled, _proc.IsFanModuleSupported);
            this.UpdateTemperatures();
            this.UpdateFans();
        }

        private void UpdateTemperatures()
        {
            // Real readings need both the supported flag and the valid-data flag; if either is
            // false, the values are blanked and every alarm LED turns gray.
            if (_proc.IsFanModuleSupported && _proc.Status.FanModuleDataValid)
            {
                DeviceSetting.UpdateTemp(txtTempIn, _proc.FanModule.Status.TempIn);
                DeviceSetting.UpdateTemp(txtTempOut, _proc.FanModule.Status.TempOut);
                UdateAlarmLed(ledOverTempAlarm, _proc.FanModule.Status.OverTempAlarm);
                UdateAlarmLed(ledDeltaTempAlarm, _proc.FanModule.Status.DeltaTempAlarm);
                UdateAlarmLed(ledTempSensInAlarm, _proc.FanModule.Status.TempSensInAlarm);
                UdateAlarmLed(ledTempSensOutAlarm, _proc.FanModule.Status.TempSensOutAlarm);
                UdateAlarmLed(ledTempExtSupplyAlarm, _proc.FanModule.Status.TempExtSupplyAlarm);
            }
            else
            {
                this.txtTempIn.Text = "-";
                this.txtTempOut.Text = "-";
                UdateAlarmLed(ledOverTempAlarm, false);
                UdateAlarmLed(ledDeltaTempAlarm, false);
                UdateAlarmLed(ledTempSensInAlarm, false);
                UdateAlarmLed(ledTempSensOutAlarm, false);
                UdateAlarmLed(ledTempExtSupplyAlarm, false);
            }
        }

        private void UpdateFans()
        {
            if (_proc.IsFanModuleSupported && _proc.Status.FanModuleDataValid)
            {
                // Fans[0] to Fans[2] feed the inlet controls and Fans[3] to Fans[5] feed the
                // outlet controls.
                this.UpdateFan(_proc.FanModule.Status.Fans[0], ledFanIn1Status, txtFanIn1Duty);
                this.UpdateFan(_proc.FanModule.Status.Fans[1], ledFanIn2Status, txtFanIn2Duty);
                this.UpdateFan(_proc.FanModule.Status.Fans[2], ledFanIn3Status, txtFanIn3Duty);
                this.UpdateFan(_proc.FanModule.Status.Fans[3], ledFanOut1Status, txtFanOut1Duty);
                this.UpdateFan(_proc.FanModule.Status.Fans[4], ledFanOut2Status, txtFanOut2Duty);
                this.UpdateFan(_proc.FanModule.Status.Fans[5], ledFanOut3Status, txtFanOut3Duty);
                // The seventh, front-panel fan is read only when the count is exactly 7; otherwise
                // its row is hidden by IntilizeControls and its controls are left as they are.
                if (_proc.FanModule.FansCount == 7)
                {
                    this.UpdateFan(_proc.FanModule.Status.Fans[6], ledFanFPStatus, txtFanFPDuty);
                }
            }
            else
            {
                // This fallback blanks all seven fan displays, including the front-panel one,
                // whatever the fan count.
                ledFanIn1Status.ColorOn = Colors.DarkGray;
                txtFanIn1Duty.Text = "-";
                ledFanIn2Status.ColorOn = Colors.DarkGray;
                txtFanIn2Duty.Text = "-";
                ledFanIn3Status.ColorOn = Colors.DarkGray;
                txtFanIn3Duty.Text = "-";
                ledFanOut1Status.ColorOn = Colors.DarkGray;
                txtFanOut1Duty.Text = "-";
                ledFanOut2Status.ColorOn = Colors.DarkGray;
                txtFanOut2Duty.Text = "-";
                ledFanOut3Status.ColorOn = Colors.DarkGray;
                txtFanOut3Duty.Text = "-";
                ledFanFPStatus.ColorOn = Colors.DarkGray;
                txtFanFPDuty.Text = "-";
            }
        }
        
        /// <summary>
        /// Turns red only when the module data is valid and the alarm is set; for example, valid
        /// data with the alarm off gives dark gray. The red comes from this control's "LedRedColor"
        /// resource.
        /// </summary>
        protected void UdateAlarmLed(UC.Led led, bool on)
        {
            led.ColorOn = _proc.Status.FanModuleDataValid & on ? (Color)this.Resources["LedRedColor"] : Colors.DarkGray;
        }

        /// <summary>
        /// Maps the fan status to an LED color and tooltip, then writes the duty, e.g. Duty 45
        /// gives "45%". A status outside the four cases leaves the LED unchanged but still updates
        /// the duty.
        /// </summary>
        private void UpdateFan(SeldeVo.MFLC.FanModule.FanData data, UC.Led ledStatus, TextBlock txtDuty)
        {
            if (_proc.Status.FanModuleDataValid)
            {
                switch (data.Status)
                {
                    case SeldeVo.MFLC.FanModule.FanStatus.Stopped:
                        {
                            ledStatus.ColorOn = Colors.DarkGray;
                            ledStatus.ToolTip = "Fan stopped";
                        } break;
                    case SeldeVo.MFLC.FanModule.FanStatus.Running:
                        {
                            ledStatus.ColorOn = Colors.Green; 
                            ledStatus.ToolTip = "Fan is working properly";
                        }break;
                    case SeldeVo.MFLC.FanModule.FanStatus.IncDuty:
                        {
                            ledStatus.ColorOn = Colors.Yellow;
                            ledStatus.ToolTip = "Fan not working: incrementing speed...";
                        } break;
                    case SeldeVo.MFLC.FanModule.FanStatus.Alarm:
                        {
                            ledStatus.ColorOn = (Color)this.Resources["LedRedColor"];
                            ledStatus.ToolTip = "Fan not working";
                        } break;
                }
                txtDuty.Text = $"{data.Duty}%";
            }
            else
            {
                ledStatus.ColorOn = Colors.DarkGray;
                txtDuty.Text = "-";
            }
        }

        /// <summary>
        /// Three states: dark gray when the module is unsupported, green when its data is valid,
        /// red when it is supported but the data is invalid.
        /// </summary>
        private void UpdateDataValidLed()
        {
            if (_proc.IsFanModuleSupported)
            {
                ledDataValid.ColorOn = _proc.Status.FanModuleDataValid ? Colors.Green : (Color)this.Resources["LedRedColor"];
            }
            else
            {
                ledDataValid.ColorOn = Colors.DarkGray;
            }
        }

        /// <summary>
        /// Returns true only when the connected flag differed and the write command completed
        /// without an exception. On an exception, it logs the error, shows it in a message box and
        /// returns false.
        /// </summary>
        public override bool Apply()
        {
            bool sent = false;
            string message;
            try
            {
                if (this.chkFanModuleEnabled.IsChecked.Value != _proc.IsFanModuleSupported)
                {
                    _proc.SendCmd_WriteFanModConnected(this.chkFanModuleEnabled.IsChecked.Value);
                    sent = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "Apply");

                message = "Error writing fan module control enable:"
                                + "\n";
                message += ex.Message;
                MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);

            }
            return sent;
        }
    }
}
