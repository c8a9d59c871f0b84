/*
 * Binds a settings panel to the audio parameters of the transmitter in _tx: audio source,
 * modulation gain, left and right analog and digital input levels, mono modulation source and the
 * left/right link. IntilizeControls registers the controls, fills the combo boxes and sets spinner
 * ranges from the device's limits. UpdateParameters refreshes every control from the device, while
 * _OnDeviceDataChanged refreshes only the part named by each incoming command. EvidenceChanges
 * marks controls that differ from the device, and Apply writes each differing value back with its
 * own SendCmd call, but only while the transmitter is in master mode. Level spinners keep their
 * channel's 0 dB offset in Tag, so handlers and Apply can convert between spinner and device
 * values.
 */
#region Using Directives

using System;
using System.Windows;
using System.Reactive.Linq;

using SeldeVo;
using SeldeVo.MTK952;
using Preset = SeldeVo.MTK952.Preset;
using static SeldeVo.MTK952.RfTx;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;
using Norberio.Transport;

using Wpf_SelvaVio.Plugin;

#endregion Using Directives

namespace Wpf_SelvaVio.MTK.Settings
{
	/// <summary>
	/// Interaction logic for Audio.xaml
	/// </summary>
	public partial class Audio : MTKDeviceSettings
	{
		/// <summary>
		/// Hands the generated gridMain to the base class through _gridMain and sets _columnsToHide
		/// to zero; InitializeComponent has to run first or gridMain is still null.
		/// </summary>
		public Audio()
		{
			InitializeComponent ();

			_gridMain = gridMain;
			_columnsToHide = 0;
		}

        /// <summary>
        /// Runs the one-time setup in a fixed order. All eight editable controls are registered for
        /// master-enabled handling before UpdateMasterEnabledControls runs at the end. Combo items,
        /// spinner ranges and Tags are set before anything reads them.
        /// </summary>
        protected override void IntilizeControls()
        {
            AddMasterEnabledControl(cbAudioSrc);
            AddMasterEnabledControl(updMaxINLev);
            AddMasterEnabledControl(updAnLeftLev);
            AddMasterEnabledControl(updAnRightLev);
            AddMasterEnabledControl(updDigLeftLev);
            AddMasterEnabledControl(updDigRightLev);
            AddMasterEnabledControl(cbMono);
            AddMasterEnabledControl(chkLRLinked);

            InitializeAudioSource(cbAudioSrc);
            InitializeModGain();
            InitializeAnLevels();
            InitializeDigLevels();
            InitializeModSource(cbMono);
            // Preset lock state comes after the control setup, once every control it touches has
            // its items and ranges.
            UpdatePresetLoaded();
            UpdateMasterEnabledControls();
        }

        /// <summary>
        /// Fills the source combo in the order Analog, Digital, Auto. UpdateAudioSource and Apply
        /// treat SelectedIndex as the enum's numeric value, so this order has to match that enum's
        /// numbering. Clearing first means repeated calls leave three items, not duplicates.
        /// </summary>
        public static void InitializeAudioSource(System.Windows.Controls.ComboBox control)
        {
            control.Items.Clear();
            // Content and Tag both hold the enum value, but selection in this panel goes by index,
            // not by Tag.
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = RfTx.AudioSource.Source.Analog, Tag = RfTx.AudioSource.Source.Analog });
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = RfTx.AudioSource.Source.Digital, Tag = RfTx.AudioSource.Source.Digital });
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = RfTx.AudioSource.Source.Auto, Tag = RfTx.AudioSource.Source.Auto });
        }
        /// <summary>
        /// The modulation gain spinner is not inverted: it shows the device value minus Offset0DB.
        /// With Min 0, Max 30 and Offset0DB 10 it runs from -10 to 20.
        /// </summary>
        private void InitializeModGain()
        {
            updMaxINLev.Minimum = (int)_tx.Audio.ModulationGain.Min - (int)_tx.Audio.ModulationGain.Offset0DB;
            updMaxINLev.Maximum = (int)_tx.Audio.ModulationGain.Max - (int)_tx.Audio.ModulationGain.Offset0DB;
        }
        /// <summary>
        /// Sets each analog spinner's range from its channel's limits and stores that channel's
        /// Offset0DB in Tag. The value-changed handlers, EvidenceChanges and Apply read the offset
        /// back from there.
        /// </summary>
        private void InitializeAnLevels()
        {
            updAnLeftLev.Minimum = (int)_tx.Audio.Analog[0].Offset0DB - (int)_tx.Audio.Analog[0].Max;
            // The analog and digital spinners run from Offset0DB - Max to Offset0DB - Min and show
            // Offset0DB - device value, so a higher spinner value means a lower device value. With
            // Offset0DB 20, Min 0, Max 40 and a device value of 14, the spinner shows 6.
            updAnLeftLev.Maximum = (int)_tx.Audio.Analog[0].Offset0DB - (int)_tx.Audio.Analog[0].Min;
            updAnLeftLev.Tag = (int)_tx.Audio.Analog[0].Offset0DB;
            updAnRightLev.Minimum = (int)_tx.Audio.Analog[1].Offset0DB - (int)_tx.Audio.Analog[1].Max;
            updAnRightLev.Maximum = (int)_tx.Audio.Analog[1].Offset0DB - (int)_tx.Audio.Analog[1].Min;
            updAnRightLev.Tag = (int)_tx.Audio.Analog[1].Offset0DB;
        }
        /// <summary>
        /// Uses the same inverted mapping as the analog spinners. Index 0 feeds the left spinner
        /// and index 1 the right, the same pairing Apply uses with AudioSettings.Ch.Left and
        /// Ch.Right.
        /// </summary>
        private void InitializeDigLevels()
        {
            updDigLeftLev.Maximum = (int)_tx.Audio.Digital[0].Offset0DB - (int)_tx.Audio.Digital[0].Min;
            updDigLeftLev.Minimum = (int)_tx.Audio.Digital[0].Offset0DB - (int)_tx.Audio.Digital[0].Max;
            updDigLeftLev.Tag = (int)_tx.Audio.Digital[0].Offset0DB;
            updDigRightLev.Maximum = (int)_tx.Audio.Digital[1].Offset0DB - (int)_tx.Audio.Digital[1].Min;
            updDigRightLev.Minimum = (int)_tx.Audio.Digital[1].Offset0DB - (int)_tx.Audio.Digital[1].Max;
            updDigRightLev.Tag = (int)_tx.Audio.Digital[1].Offset0DB;
        }
        /// <summary>
        /// Shows L + R, L and R for Mono, MonoL and MonoR. Apply casts SelectedIndex to
        /// MonoConfig.Config, so as with the audio source, the item order must follow that enum's
        /// numbering.
        /// </summary>
        public static void InitializeModSource(System.Windows.Controls.ComboBox control)
        {
            control.Items.Clear();
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = "L + R", Tag = MonoConfig.Config.Mono });
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = "L", Tag = MonoConfig.Config.MonoL });
            control.Items.Add(new System.Windows.Controls.ComboBoxItem() { Content = "R", Tag = MonoConfig.Config.MonoR });
        }

        /// <summary>
        /// Refreshes every control from the device. UpdateVisibilityOnReceiver runs after
        /// UpdateLeftRightLinked and ends by calling LeftRightChanged again, so its enabling of the
        /// right spinners is the one that stays.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateAudioSource();
            UpdateModulationGain();
            UpdateAnLevel();
            UpdateDigLevel();
            UpdateModSource();
            UpdateLeftRightLinked();
            UpdateModSourceVisibility();
            UpdateVisibilityOnReceiver();
        }

        /// <summary>
        /// Refreshes only the controls tied to the notification's command and subcommand; any other
        /// combination changes nothing here. base._OnDeviceDataChanged runs afterwards in every
        /// case.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch (e.Command)
            {
                case (byte)Cmd.INPUT_LEVEL:
                    switch ((SubCmd)e.SubCommand)
                    {
                        // For each gain subcommand the range and Tag are rebuilt before the value
                        // is written. That way the value is placed against the device's current
                        // limits and offset.
                        case SubCmd.INPUT_LEVEL_MOD_GAIN:
                            {
                                // AudioModeGain values
                                // Updates Values
                                InitializeModGain();
                                // Updates display
                                UpdateModulationGain();
                                break;
                            }
                        case SubCmd.INPUT_LEVEL_DSP_ANALOG:
                            {
                                // AudioAnalogLevel values
                                // Updates values
                                InitializeAnLevels();
                                // Updates display
                                UpdateAnLevel();
                                break;
                            }
                        case SubCmd.INPUT_LEVEL_DSP_DIGITAL:
                            {
                                // AudioDigitalLevel values
                                // Updates values
                                InitializeDigLevels();
                                // Updates display
                                UpdateDigLevel();
                                break;
                            }
                        // Only the checkbox and the enabling of the right spinners change; level
                        // values are left as they are.
                        case SubCmd.INPUT_LEVEL_LINKED:
                            {
                                // AudioStereoLinked values
                                UpdateLeftRightLinked();
                                break;
                            }
                    }
                    break;
                case (byte)Cmd.MODE:
                    switch ((SubCmd)e.SubCommand)
                    {
                        // Re-evaluates the mono-dependent section and the receiver-dependent
                        // layout. The latter also re-runs LeftRightChanged.
                        case SubCmd.MODE_SELECT:
                        {
                            // OperatingActualMode values
                            UpdateModSourceVisibility();
                            UpdateVisibilityOnReceiver();
                            break;
                        }
                    }
                    break;
                case (byte)Cmd.AUDIO_SRC:
                    // AudioSource values
                    UpdateAudioSource();
                    break;
                case (byte)Cmd.MONO_CONFIG:
                    // MonoConfig values
                    UpdateModSource();
                    break;
                case (byte)Cmd.PRESET:
                    switch ((SubCmd)e.SubCommand)
                    {
                        case SubCmd.PRESET_LOAD:
                        {
                            UpdatePresetLoaded();
                            break;
                        }
                    }
                    break;
                // In master mode, the link flag passed on counts only in the Advance menu. In any
                // other menu the right spinners are enabled as if unlinked.
                case (byte)Cmd.MASTER_SLAVE:
                    // RfTxGroupEnable values
                    UpdateMasterEnabledControls();
                    LeftRightChanged(_proc.MenuType == MenuType.Advance ? _tx.Audio.Linked : false);
                    break;
                // A change to the load lock re-runs the same lock update as a preset load.
                case (byte)Cmd.PresetParametersLocked:
                    switch ((SubCmd)e.SubCommand)
                    {
                        case SubCmd.LoadLock:
                        {
                            UpdatePresetLoaded();
                            break;
                        }
                    }
                    break;
            }
            base._OnDeviceDataChanged(e);
        }
        /// <summary>
        /// The label shows Tag minus the spinner value, which turns the inverted spinner value back
        /// into the device value. With Tag 20 and spinner 6 it reads 14 followed by the unit.
        /// </summary>
        private void UpdAnRightLev_ValueChanged(object sender, RoutedEventArgs e)
        {
            lblAnRightDispLev.Text = $"{(int)updAnRightLev.Tag - (int)updAnRightLev.Value.Value} {_tx.Audio.Analog[1].Unit}"; // dB always
        }
        /// <summary>
        /// Besides updating the label, copies the left value into the right spinner while the
        /// device reports the channels linked. The Tag null check skips the copy until
        /// InitializeAnLevels has run. The inequality test stops the copy once both values match.
        /// Linking follows _tx.Audio.Linked, not the checkbox, so ticking the box does not start
        /// copying until the device reports the link.
        /// </summary>
        private void UpdAnLeftLev_ValueChanged(object sender, RoutedEventArgs e)
        {
            lblAnLeftDispLev.Text = $"{(int)updAnLeftLev.Tag - (int)updAnLeftLev.Value.Value} {_tx.Audio.Analog[0].Unit}";
            if (_tx.Audio.Linked && updAnRightLev.Tag != null && updAnLeftLev.Value != updAnRightLev.Value)
            {
                updAnRightLev.Value = updAnLeftLev.Value;
            }
        }
        private void UpdDigRightLev_ValueChanged(object sender, RoutedEventArgs e)
        {
            lblDigRightDispLev.Text = $"{(int)updDigRightLev.Tag - (int)updDigRightLev.Value.Value} {_tx.Audio.Digital[1].Unit}"; // dB always
        }
        /// <summary>
        /// Digital counterpart of the analog left handler, with the same linking rule based on the
        /// device flag.
        /// </summary>
        private void UpdDigLeftLev_ValueChanged(object sender, RoutedEventArgs e)
        {
            lblDigLeftDispLev.Text = $"{(int)updDigLeftLev.Tag - (int)updDigLeftLev.Value.Value} {_tx.Audio.Digital[0].Unit}";
            if (_tx.Audio.Linked && updDigRightLev.Tag != null && updDigLeftLev.Value != updDigRightLev.Value)
            {
                updDigRightLev.Value = updDigLeftLev.Value;
            }
        }
        /// <summary>
        /// Only in master mode, compares each control with the device value converted into that
        /// control's own scale; outside master mode no control is compared. Combo boxes are
        /// compared by index against the enum's numeric value.
        /// </summary>
        protected override void EvidenceChanges()
        {
            if (_tx.IsMasterMode)
            {
                double offset;

                DeviceSetting.CheckChanged(cbAudioSrc, (int)_tx.AudioSrc.Value);
                offset = _tx.Audio.ModulationGain.Offset0DB;
                DeviceSetting.CheckChanged(updMaxINLev, _tx.Audio.ModulationGain.Value - offset);
                // Offsets come from the Tags set during initialization, so this comparison needs
                // IntilizeControls to have run first.
                offset = (int)updAnLeftLev.Tag; DeviceSetting.CheckChanged(updAnLeftLev, offset - _tx.Audio.Analog[0].Value);
                offset = (int)updAnRightLev.Tag; DeviceSetting.CheckChanged(updAnRightLev, offset - _tx.Audio.Analog[1].Value);
                offset = (int)updDigLeftLev.Tag; DeviceSetting.CheckChanged(updDigLeftLev, offset - _tx.Audio.Digital[0].Value);
                offset = (int)updDigRightLev.Tag; DeviceSetting.CheckChanged(updDigRightLev, offset - _tx.Audio.Digital[1].Value);
                DeviceSetting.CheckChanged(cbMono, (int)_tx.Mono.Value);
                DeviceSetting.CheckChanged(chkLRLinked, _tx.Audio.Linked);
            }
            base.EvidenceChanges();
        }
        /// <summary>
        /// Outside the Advance menu the click counts as unlinked, so in master mode the right
        /// spinners are enabled.
        /// </summary>
        private void ChkLRLinked_Click(object sender, RoutedEventArgs e)
        {
            LeftRightChanged(_proc.MenuType == MenuType.Advance ? chkLRLinked.IsChecked.Value : false);
        }
        /// <summary>
        /// Sets only the enabled state of the two right-channel spinners. In master mode with an
        /// MRK920 receiver, analog right is enabled and digital right disabled, whatever the link.
        /// With other receivers both right spinners are disabled while linked. Outside master mode
        /// both are disabled. Apply skips disabled right spinners, so this also decides which right
        /// levels get written.
        /// </summary>
        private void LeftRightChanged(bool linked)
        {
            if (_tx.IsMasterMode)
            {
                if (_tx.SelectedReceiverCode == ReceiverCode.MRK920)
                {
                    updAnRightLev.IsEnabled = true;
                	updDigRightLev.IsEnabled = false;
                }
                else
                {
                    updAnRightLev.IsEnabled = !linked;
                    updDigRightLev.IsEnabled = !linked;
                }
            }
            else
            {
                updAnRightLev.IsEnabled = false;
                updDigRightLev.IsEnabled = false;
            }
        }
        /// <summary>
        /// Selects by index, relying on the item order set by InitializeAudioSource.
        /// </summary>
        private void UpdateAudioSource()
        {
            cbAudioSrc.SelectedIndex = (int)_tx.AudioSrc.Value;
        }
        /// <summary>
        /// A device value of 25 with Offset0DB 10 shows as 15.
        /// </summary>
        private void UpdateModulationGain()
        {
            updMaxINLev.Value = (int)_tx.Audio.ModulationGain.Value - (int)_tx.Audio.ModulationGain.Offset0DB;
        }
        /// <summary>
        /// Writes each spinner and then its label from Tag, so InitializeAnLevels must already have
        /// set Tag. The label is written directly here as well as in the value-changed handler.
        /// </summary>
        private void UpdateAnLevel()
        {
            updAnLeftLev.Value = (int)_tx.Audio.Analog[0].Offset0DB - (int)_tx.Audio.Analog[0].Value;
            lblAnLeftDispLev.Text = $"{(int)updAnLeftLev.Tag - (int)updAnLeftLev.Value.Value} {_tx.Audio.Analog[0].Unit}";
            updAnRightLev.Value = (int)_tx.Audio.Analog[1].Offset0DB - (int)_tx.Audio.Analog[1].Value;
            lblAnRightDispLev.Text = $"{(int)updAnRightLev.Tag - (int)updAnRightLev.Value.Value} {_tx.Audio.Analog[1].Unit}";
        }
        private void UpdateDigLevel()
        {
            updDigLeftLev.Value = (int)_tx.Audio.Digital[0].Offset0DB - (int)_tx.Audio.Digital[0].Value;
            lblDigLeftDispLev.Text = $"{(int)updDigLeftLev.Tag - (int)updDigLeftLev.Value.Value} {_tx.Audio.Digital[0].Unit}";
            updDigRightLev.Value = (int)_tx.Audio.Digital[1].Offset0DB - (int)_tx.Audio.Digital[1].Value;
            lblDigRightDispLev.Text = $"{(int)updDigRightLev.Tag - (int)updDigRightLev.Value.Value} {_tx.Audio.Digital[1].Unit}";
        }
        /// <summary>
        /// Selection is left to DeviceSetting.SetValue, which receives the enum's numeric value.
        /// </summary>
        private void UpdateModSource()
        {
            DeviceSetting.SetValue(cbMono, (int)_tx.Mono.Value);
        }
        /// <summary>
        /// The checkbox always shows the device's link flag but can be edited only in the Advance
        /// menu.
        /// </summary>
        private void UpdateLeftRightLinked()
        {
            chkLRLinked.IsChecked = _tx.Audio.Linked;
            chkLRLinked.IsEnabled = _proc.MenuType == MenuType.Advance;
            LeftRightChanged(_tx.Audio.Linked);
        }

        // Preset load lock
        private void UpdatePresetLoaded()
        {
            // New audio source
            UpdatePresetLockParameter(lockInput, Preset.LoadLockParam.InSel, cbAudioSrc, null);
            // New modulation gain
            UpdatePresetLockParameter(modgain_locked, Preset.LoadLockParam.ModGain, updMaxINLev, null);
            // New analog left level
            UpdatePresetLockParameter(lockAnLeftGain, Preset.LoadLockParam.AfGain, updAnLeftLev, null);
            // New analog right level
            UpdatePresetLockParameter(lockAnRightGain, Preset.LoadLockParam.AfGain, updAnRightLev, null);
            // New digital left level
            UpdatePresetLockParameter(lockDigLeftGain, Preset.LoadLockParam.AfGain, updDigLeftLev, null);
            // New digital right level
            UpdatePresetLockParameter(lockDigRightGain, Preset.LoadLockParam.AfGain, updDigRightLev, null);
            // New mod source
            UpdatePresetLockParameter(lockModSource, Preset.LoadLockParam.ModSource, cbMono, null);
            // Audio stereo linked
            UpdatePresetLockParameter(lockLRLinked, Preset.LoadLockParam.LRGainLinked, chkLRLinked, null);
        }

        /// <summary>
        /// In mono mode the modulation source picker is shown; otherwise lblModSourceNo takes its
        /// place.
        /// </summary>
        private void UpdateModSourceVisibility()
        {
            if (_tx.IsSelectedModeMono)
            {
                lblModSourceNo.Visibility = Visibility.Collapsed;
            	stkModSource.Visibility = Visibility.Visible;
            }
            else
            {
                lblModSourceNo.Visibility = Visibility.Visible;
            	stkModSource.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With an MRK920 receiver, the panel hides the digital right, link, mono and source
        /// controls and renames the level rows CH1 to CH3. Any other receiver gets the standard
        /// labels and everything shown again. Controls use Collapsed, which frees their layout
        /// space. Several labels use Hidden, which keeps their space.
        /// </summary>
        private void UpdateVisibilityOnReceiver()
        {
            if (_tx.SelectedReceiverCode == ReceiverCode.MRK920)
            {
                lblDigRightDispLev.Visibility = Visibility.Collapsed;
                updDigRightLev.Visibility = Visibility.Collapsed;
                chkLRLinked.Visibility = Visibility.Collapsed;
                cbMono.Visibility = Visibility.Collapsed;
                cbAudioSrc.Visibility = Visibility.Collapsed;
                lblAnLeftLev.Text = "CH1 Gain:";
                lblAnRightLev.Text = "CH2 Gain:";
                lblDigLeftLev.Text = "CH3 Gain:";
                txtInput.Visibility = Visibility.Hidden;
                lblDigRightLev.Visibility = Visibility.Hidden;
                lblModSource.Visibility = Visibility.Hidden;
                lblLRLinked.Visibility = Visibility.Hidden;
            }
            else
            {

                lblDigRightDispLev.Visibility = Visibility.Visible;
                updDigRightLev.Visibility = Visibility.Visible;
                chkLRLinked.Visibility = Visibility.Visible;
                cbMono.Visibility = Visibility.Visible;
                cbAudioSrc.Visibility = Visibility.Visible;
                lblAnLeftLev.Text = "An. Left Gain:";
                lblAnRightLev.Text = "An. Right Gain:";
                lblDigLeftLev.Text = "Dig. Left Gain:";
                txtInput.Visibility = Visibility.Visible;
                lblDigRightLev.Visibility = Visibility.Visible;
                lblModSource.Visibility = Visibility.Visible;
                lblLRLinked.Visibility = Visibility.Visible;
            }
            // Enabling is recomputed after the layout switch because the receiver decides which
            // right spinners may be edited. Unlike the MASTER_SLAVE path, the device link flag is
            // passed here without the Advance menu check.
            LeftRightChanged(_tx.Audio.Linked);
        }

        /// <summary>
        /// Writes back every control that differs from the device and returns true if at least one
        /// write went through. Outside master mode nothing is sent and false is returned. Each
        /// setting has its own try block, so a failed write is logged and shown in a message box
        /// while the remaining settings are still tried.
        /// </summary>
        public override bool Apply()
        {
            double offset;
            bool changed = false;
            if (_tx.IsMasterMode)
            {
                string message;
                try
                {
                    // SelectedIndex -1 means nothing is selected and is skipped; any other index
                    // is cast straight to the source enum.
                    if (cbAudioSrc.SelectedIndex >= 0 && cbAudioSrc.SelectedIndex != (int)_tx.AudioSrc.Value)
                    {
                        _tx.SendCmd_WriteAudioSource((RfTx.AudioSource.Source)cbAudioSrc.SelectedIndex);
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing audio input:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                try
                {
                    offset = _tx.Audio.ModulationGain.Offset0DB;
                    // Converts back by adding the offset, the reverse of UpdateModulationGain:
                    // spinner 3 with Offset0DB 10 sends 13.
                    if (updMaxINLev.Value != (int)(_tx.Audio.ModulationGain.Value - offset))
                    {
                        _tx.SendCmd_WriteInputLevelModGain((int)((double)updMaxINLev.Value + offset));
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing modulation gain:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The link flag is sent from the checkbox state, before any of the level values.
                try
                {
                    if (chkLRLinked.IsChecked.Value != _tx.Audio.Linked)
                    {
                        _tx.SendCmd_WriteInputLinked(chkLRLinked.IsChecked.Value);
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing left / right link:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                try
                {
                    // Level spinners are sent as Tag minus spinner value: Tag 20 and spinner 6
                    // sends 14 for that channel.
                    offset = (int)updDigLeftLev.Tag;
                    if (updDigLeftLev.Value != (int)(offset - _tx.Audio.Digital[0].Value))
                    {
                        _tx.SendCmd_WriteInputGainDigital(AudioSettings.Ch.Left, offset - (double)updDigLeftLev.Value);
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing left digital level:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // A disabled right spinner is never sent. In master mode, LeftRightChanged
                // disables digital right while linked, and always with an MRK920 receiver.
                if (updDigRightLev.IsEnabled)
                {
                    try
                    {
                        offset = (int)updDigRightLev.Tag;
                        if (updDigRightLev.Value != (int)(offset - _tx.Audio.Digital[1].Value))
                        {
                            _tx.SendCmd_WriteInputGainDigital(AudioSettings.Ch.Right, offset - (double)updDigRightLev.Value);
                            changed = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                        message = "Error writing right digital level:\n";
                        message += ex.Message;
                        MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                try
                {
                    offset = (int)updAnLeftLev.Tag;
                    if (updAnLeftLev.Value != (int)offset - (int)_tx.Audio.Analog[0].Value)
                    {
                        _tx.SendCmd_WriteInputGainAnalog(AudioSettings.Ch.Left, offset - (double)updAnLeftLev.Value);
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing left analog level:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The same rule applies to analog right, which LeftRightChanged keeps enabled with
                // an MRK920 receiver.
                if (updAnRightLev.IsEnabled)
                {
                    try
                    {
                        offset = (int)updAnRightLev.Tag;
                        if (updAnRightLev.Value != offset - (int)_tx.Audio.Analog[1].Value)
                        {
                            _tx.SendCmd_WriteInputGainAnalog(AudioSettings.Ch.Right, offset - (double)updAnRightLev.Value);
                            changed = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex);
                        message = "Error writing right analog level:\n";
                        message += ex.Message;
                        MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                try
                {
                    // Follows the audio source rule: -1 is skipped and the index is cast to
                    // MonoConfig.Config.
                    if (cbMono.SelectedIndex >= 0 && cbMono.SelectedIndex != (int)_tx.Mono.Value)
                    {
                        _tx.SendCmd_WriteMonoConfig((MonoConfig.Config)cbMono.SelectedIndex);
                        changed = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteStringToLog(ex);
                    message = "Error writing modulation source:\n";
                    message += ex.Message;
                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // True only if at least one SendCmd call returned without throwing.
            return changed;
        }
    }
}
