/*
 * Settings panel for one antenna channel of a MAT288 device. It builds the RF, booster and gain
 * controls from what the antenna model reports, then copies device values into them when
 * data-changed notifications arrive. On each EvidenceChanges tick it marks controls that differ
 * from the device and reads booster diagnostics at a reduced rate. Apply sends one write command
 * for each field whose control differs from the device value. PropertyChanged events on the device
 * switch which controls are editable according to the slave control mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SeldeVo.MAT2xx;
using Norberio.RemoteControl;

namespace Wpf_SelvaVio.MAT288.Settings
{
    public partial class Antenna : MAT288DeviceSettings
    {
        /// <summary>
        /// Countdown for the booster diagnostics read in EvidenceChanges. It starts at 1, so the
        /// first tick reads at once. After that the counter is reset to READ_DIAGNO_PRESCALER, so a
        /// read happens on every tenth tick.
        /// </summary>
        private int _rdDiagnoPrescaler = 1;
        private const int READ_DIAGNO_PRESCALER = 10;

        public Antenna()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            lblChId.Content = (_chIndex + 1).ToString(); //0-based to 1-based
            // The name box accepts no more characters than the device name field can hold.
            txtName.MaxLength = _antenna.Name.Size;
            InitializeRf();
            InitializeBooster();
            // Only the range and format are set here; the gain values themselves are filled in by
            // UpdateGain.
            InitializeGain(updGainA, _antenna.Gain[0]);
            InitializeGain(updGainB, _antenna.Gain[1]);
            // The order runs from diagnostics readout and LED colour to finally enabling or
            // disabling controls for the current slave control mode.
            UpdateDiagno();
            UpdateChId();
            UpdateSlaveMasterControl();
        }

        private void InitializeRf()
        {
            cmbRf.Items.Clear();
            // Content and Tag both hold the enum value. Apply casts Tag back to DiversitySel, so
            // Tag must stay of that type.
            cmbRf.Items.Add(new ComboBoxItem() { Content = SeldeVo.MAT2xx.Antenna.DiversitySel.A, Tag = SeldeVo.MAT2xx.Antenna.DiversitySel.A });
            cmbRf.Items.Add(new ComboBoxItem() { Content = SeldeVo.MAT2xx.Antenna.DiversitySel.B, Tag = SeldeVo.MAT2xx.Antenna.DiversitySel.B });
            cmbRf.Items.Add(new ComboBoxItem() { Content = SeldeVo.MAT2xx.Antenna.DiversitySel.AB, Tag = SeldeVo.MAT2xx.Antenna.DiversitySel.AB });
        }

        private void InitializeBooster()
        {
            cmbBooster.Items.Clear();
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "--", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.Off });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "A-", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.A_on });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "-B", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.B_on });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "AB", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.AB_on });
            // The high-boost entries are appended only when the model supports them, so the list
            // has either 4 or 9 items.
            if (_antenna.IsHighBoostSupported)
            {
                cmbBooster.Items.Add(new ComboBoxItem() { Content = "H-", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.H_on });
                cmbBooster.Items.Add(new ComboBoxItem() { Content = "-H", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.L_on });
                cmbBooster.Items.Add(new ComboBoxItem() { Content = "HB", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.LB_on });
                cmbBooster.Items.Add(new ComboBoxItem() { Content = "AH", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.AL_on });
                cmbBooster.Items.Add(new ComboBoxItem() { Content = "HH", Tag = SeldeVo.MAT2xx.Antenna.BoosterSel.LL_on });
            }
        }

        /// <summary>
        /// The range comes from the device's gain limits, with 0.5 steps and one decimal shown.
        /// This is called again whenever limits may have changed, before the value is set.
        /// </summary>
        private void InitializeGain(MahApps.Metro.Controls.NumericUpDown ctrl, SeldeVo.MAT2xx.Antenna.GainData gain)
        {
            ctrl.Maximum = gain.Max;
            ctrl.Minimum = gain.Min;
            ctrl.Interval = 0.5;
            ctrl.NumericInputMode = MahApps.Metro.Controls.NumericInput.Decimal;
            ctrl.StringFormat = "{0:F1}";
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            // The extra subscription must be removed in DetachEvents, or the device's event keeps
            // a reference to this panel.
            Device.PropertyChanged += OnDevice_PropertyChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            Device.PropertyChanged -= OnDevice_PropertyChanged;
        }

        private void OnDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged may be raised on another thread. The method re-invokes itself
            // synchronously on the UI thread and returns, so the code below only touches controls
            // on that thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnDevice_PropertyChanged(sender, e));
                return;
            }

            // Only a change of slave control mode is handled; other property names are ignored.
            if (e.PropertyName=="SlaveControlMode")
            {
                UpdateSlaveMasterControl();
            }
        }

        /// <summary>
        /// Routes each protocol notification to the refresh it needs. Commands and subcommands not
        /// listed here are ignored.
        /// </summary>
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
            {
                case Norberio.Protocol.NETv2Msg.Cmd.STATUS_EXT:
                    UpdateChId();
                    break;
                case Norberio.Protocol.NETv2Msg.Cmd.ANTENNA:
                    switch ((Norberio.Protocol.NETv2Msg.SubCmd)e.SubCommand)
                    {
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_NAME:
                            UpdateName();
                            break;
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_ON:
                        // Switching the antenna on or off also refreshes the voltage and current
                        // readout.
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_ON_AFTER_PWR_ON:
                            UpdateOn();
                            UpdateDiagno();
                            break;
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_DIV:
                            UpdateRf();
                            break;
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_BOOST:
                            UpdateBooster();
                            break;
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_DIAG:
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_BOOST_DIAG:
                            UpdateDiagno();
                            break;
                        // Limits are applied before values, so a new value is not clamped to a
                        // stale min/max range.
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_MATRIX_GAIN:
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_GAIN_LIMITS:
                        case Norberio.Protocol.NETv2Msg.SubCmd.ANTENNA_GAIN_A:
                            InitializeGain(updGainA, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A]);
                            InitializeGain(updGainB, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B]);
                            UpdateGain(updGainA, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A]);
                            UpdateGain(updGainB, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B]);
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs repeatedly. It first paces the diagnostics read, then compares every editable
        /// control with the current device value.
        /// </summary>
        protected override void EvidenceChanges()
        {
            //Refresh booster diagno (in a prescaled way)
            if (!_device.IsConnectedThroughSlaveManager)
            {
                // Example: with the counter at 1, the decrement gives 0, so a read is sent and the
                // counter becomes 10. Nine more ticks bring it back to 1, and the tenth sends the
                // next read.
                if (--_rdDiagnoPrescaler == 0)
                {
                    _rdDiagnoPrescaler = READ_DIAGNO_PRESCALER;
                    _antenna.SendCmd_ReadAntennaBoostDiagno();
                }
            }
            Plugin.DeviceSetting.CheckChanged(txtName, _antenna.Name.Value);
            Plugin.DeviceSetting.CheckChanged(chkOn, _antenna.IsOn);
            Plugin.DeviceSetting.CheckChanged(cmbRf, (int)_antenna.Diversity);
            Plugin.DeviceSetting.CheckChanged(cmbBooster, (int)_antenna.Booster);
            Plugin.DeviceSetting.CheckChanged(updGainA, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A].Value);
            Plugin.DeviceSetting.CheckChanged(updGainB, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B].Value);
            base.EvidenceChanges();
        }

        /// <summary>
        /// Full resync of every editable control from the device. As in the gain notification case,
        /// limits come before values.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateName();
            UpdateOn();
            UpdateRf();
            UpdateBooster();
            InitializeGain(updGainA, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A]);
            InitializeGain(updGainB, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B]);
            UpdateGain(updGainA, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A]);
            UpdateGain(updGainB, _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B]);
        }

        /// <summary>
        /// Colours the channel label like the device LED. An LED value not in the switch leaves the
        /// current background unchanged.
        /// </summary>
        private void UpdateChId()
        {
            // _chIndex is 0-based, matching the status antenna list.
            switch (_proc.Status.Antennas[_chIndex].Led)
            {
                case TIProc.DevStatus.Ant.LedColor.Off: lblChId.Background = (SolidColorBrush)Application.Current.FindResource("MAT2xx_OnOffBrush"); break;
                case TIProc.DevStatus.Ant.LedColor.Green: lblChId.Background = (SolidColorBrush)Application.Current.FindResource("MAT2xx_OnGreen"); break;
                case TIProc.DevStatus.Ant.LedColor.Blue:  lblChId.Background = (SolidColorBrush)Application.Current.FindResource("MAT2xx_OnBlue"); break;
                case TIProc.DevStatus.Ant.LedColor.Red:   lblChId.Background = (SolidColorBrush)Application.Current.FindResource("MAT2xx_OnRed"); break;
            }
        }

        private void UpdateName()
        {
            Plugin.DeviceSetting.SetValue(txtName, _antenna.Name.Value);
        }

        private void UpdateOn()
        {
            Plugin.DeviceSetting.SetValue(chkOn, _antenna.IsOn);
        }

        private void UpdateRf()
        {
            Plugin.DeviceSetting.SetValue(cmbRf, (int)_antenna.Diversity);
        }

        private void UpdateBooster()
        {
            Plugin.DeviceSetting.SetValue(cmbBooster, (int)_antenna.Booster);
        }

        private void UpdateGain(MahApps.Metro.Controls.NumericUpDown ctrl, SeldeVo.MAT2xx.Antenna.GainData gain)
        {
            Plugin.DeviceSetting.SetValue(ctrl, gain.Value);
        }

        private void UpdateDiagno()
        {
            UpdateDiagnoV(txtVoltA, _antenna.BoosterDiagno.VoltA);
            UpdateDiagnoA(txtCurrA, _antenna.BoosterDiagno.CurrentA);
            UpdateDiagnoV(txtVoltB, _antenna.BoosterDiagno.VoltB);
            UpdateDiagnoA(txtCurrB, _antenna.BoosterDiagno.CurrentB);
        }

        private void UpdateDiagnoV(TextBlock txt, SeldeVo.MAT2xx.Antenna.BoosterData.Data value)
        {
            // A reading flagged invalid shows "-" instead of a number.
            txt.Text = (value.IsValid ? Plugin.Formatter.Voltage(value.Value, 1) : "-");
        }

        private void UpdateDiagnoA(TextBlock txt, SeldeVo.MAT2xx.Antenna.BoosterData.Data value)
        {
            txt.Text = (value.IsValid ? Plugin.Formatter.MilliAmpere(value.Value, -1) : "-");
        }

        /// <summary>
        /// Each setting is written in its own try block. A failure is logged and shown to the user,
        /// and the remaining settings are still attempted. Returns true if at least one write
        /// command was sent. The on/off state is written last.
        /// </summary>
        public override bool Apply()
        {
            bool isChanged = false;
            string strMsg;

            try
            {
                if (txtName.Text != _antenna.Name.Value)
                {
                    _antenna.SendCmd_WriteName(txtName.Text);
                    isChanged = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
                strMsg = "Error writing antenna name settings:" + "\n";
                strMsg += e.Message;
                MyMessageBox.Show(this, strMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            try
            {
                // SelectedIndex -1 means nothing is selected, and the setting is skipped. The
                // selected item's Tag supplies the enum value sent to the device.
                if (cmbRf.SelectedIndex != -1 && (SeldeVo.MAT2xx.Antenna.DiversitySel)((ComboBoxItem)cmbRf.Items[cmbRf.SelectedIndex]).Tag != _antenna.Diversity)
                {
                    _antenna.SendCmd_WriteAntennaDiv((SeldeVo.MAT2xx.Antenna.DiversitySel)((ComboBoxItem)cmbRf.Items[cmbRf.SelectedIndex]).Tag);
                    isChanged = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
                strMsg = "Error writing antenna diversity settings:" + "\n";
                strMsg += e.Message;
                MyMessageBox.Show(this, strMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            try
            {
                if (cmbBooster.SelectedIndex != -1 && (SeldeVo.MAT2xx.Antenna.BoosterSel)((ComboBoxItem)cmbBooster.Items[cmbBooster.SelectedIndex]).Tag != _antenna.Booster)
                {
                    _antenna.SendCmd_WriteAntennaBooster((SeldeVo.MAT2xx.Antenna.BoosterSel)((ComboBoxItem)cmbBooster.Items[cmbBooster.SelectedIndex]).Tag);
                    isChanged = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
                strMsg = "Error writing antenna booster settings:" + "\n";
                strMsg += e.Message;
                MyMessageBox.Show(this, strMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            try
            {
                // Each gain side is sent only when it differs. Both sides share one try block, so
                // an exception while writing A skips B.
                if (updGainA.Value != _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.A].Value)
                {
                    _antenna.SendCmd_WriteAntennaGain(SeldeVo.MAT2xx.Antenna.DiversitySel.A, (double)updGainA.Value);
                    isChanged = true;
                }
                if (updGainB.Value != _antenna.Gain[(int)SeldeVo.MAT2xx.Antenna.DiversitySel.B].Value)
                {
                    _antenna.SendCmd_WriteAntennaGain(SeldeVo.MAT2xx.Antenna.DiversitySel.B, (double)updGainB.Value);
                    isChanged = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
                strMsg = "Error writing antenna gain settings:" + "\n";
                strMsg += e.Message;
                MyMessageBox.Show(this, strMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            try
            {
                if (chkOn.IsChecked.Value != _antenna.IsOn)
                {
                    _antenna.SendCmd_WriteAntennaOn(chkOn.IsChecked.Value);
                    isChanged = true;
                }
            }
            catch (System.Exception e)
            {
                Log.WriteStringToLog(e, "Apply");
                strMsg = "Error writing antenna activation settings:" + "\n";
                strMsg += e.Message;
                MyMessageBox.Show(this, strMsg, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return isChanged;
        }

        /// <summary>
        /// Monitoring locks everything, Control and None allow everything, and CustomControl allows
        /// only the on/off box. A mode not listed leaves both flags false, which locks all the
        /// controls.
        /// </summary>
        private void UpdateSlaveMasterControl()
        {
            var controlledDevice = Device as IRemotableDevice;
            bool allowMasterControl = false;
            bool allowAntennaActivationControl = false;
            switch (controlledDevice.SlaveControlMode) 
            {
                case SlaveControlMode.Monitoring:
                    allowMasterControl = false; allowAntennaActivationControl = false;
                break;

                case SlaveControlMode.Control: allowMasterControl = true; allowAntennaActivationControl = true; 
                break;
                
                case SlaveControlMode.CustomControl:
                    allowMasterControl = false;
                    allowAntennaActivationControl = true; 
                break;

                case SlaveControlMode.None:
                    allowMasterControl = true; allowAntennaActivationControl = true;
                break;
            }
            // A chained assignment gives every master-controlled input the same enabled state.
            updGainA.IsEnabled=
            updGainB.IsEnabled = cmbBooster.IsEnabled = cmbRf.IsEnabled = txtName.IsEnabled = allowMasterControl;
            chkOn.IsEnabled = allowAntennaActivationControl;
        }
    }
}
