/*
 * Binds the audio and microphone settings of an MtpMth device to a settings page. It builds the
 * combo box choices from what the device supports, copies device values into the controls, marks
 * controls that differ and writes edits back. IntilizeControls fills the choices with tags equal
 * to the stored setting values, so the SetValue, CheckChanged and TryGetValue calls can map
 * between controls and settings. UpdateParameters refreshes every control, while
 * _OnDeviceDataChanged refreshes only the group whose read reply arrived. Apply gathers the edited
 * values, starting from the current device values, and sends one write for each group that
 * differs.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MtpMth.Data;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using WUITypes = SeldeVo.WDevice.Device;
using Device = SeldeVo.WDevice.Device;

namespace Wpf_SelvaVio.Devices.MtpMth.Settings
{
    /// <summary>
    /// Interaction logic for ParamAudio.xaml
    /// </summary>
    public partial class ParamAudio : MtpMthDeviceSettings
    {
        public ParamAudio() : base()
        {
            InitializeComponent();

            // gridMain exists only after InitializeComponent has run, so it is handed to _gridMain
            // after that call.
            _gridMain = gridMain;
        }

        /// <summary>
        /// Builds each combo box's choices from the capabilities _proc reports. Each item's Tag is
        /// the value kept in the device settings, and the Update, EvidenceChanges and Apply methods
        /// rely on that match.
        /// </summary>
        protected override void IntilizeControls()
        {
            // Index 0 is labelled Flat instead of a frequency, and the loop starts at 1, so each
            // item's Tag equals its index in HP_FILTER_TAB. For example, table entry 3 appears as
            // its value in Hz with Tag 3.
            cmbHpf.Items.Add(new ComboBoxItem { Content = "Flat", Tag = 0 });
            for (int i = 1; i < _proc.HP_FILTER_TAB.Length; i++)
            {
                cmbHpf.Items.Add(new ComboBoxItem { Content = string.Format("{0} Hz", _proc.HP_FILTER_TAB[i]), Tag = i });
            }

            // Only the labels change between the two branches. Both lists use Tag 0 and 1, which
            // correspond to the IsCompanderEncJnc flag read and written below.
            if (_proc.IsJapanModel)
            {
                cmbCompander.Items.Add(new ComboBoxItem { Content = "JNR", Tag = 0 });
                cmbCompander.Items.Add(new ComboBoxItem { Content = "JNC", Tag = 1 });
            }
            else
            {
                cmbCompander.Items.Add(new ComboBoxItem { Content = "ENR", Tag = 0 });
                cmbCompander.Items.Add(new ComboBoxItem { Content = "ENC", Tag = 1 });
            }
            cmbCompander.IsEnabled = _proc.IsCompanderEditable;


            // Tag 0 and 1 correspond to the IsInputLevelShowed flag being false or true.
            cmbAf.Items.Add(new ComboBoxItem { Content = "AF IN gain", Tag = 0 });
            cmbAf.Items.Add(new ComboBoxItem { Content = "AF Max level", Tag = 1 });

            updAfInGain.Minimum = _proc.GAIN_MIN;
            updAfInGain.Maximum = _proc.GAIN_MAX;
            updAfInGain.Interval = 1;

            if (_proc.IsLimiterSupported)
            {
                DeviceSetting.InitializeOnOffComboBox(cmbLimiter);
            }
            else
            {
                cmbLimiter.IsEnabled = false;
            }

            // When the filter is unsupported, its row is collapsed to zero height rather than
            // disabled, so it disappears from the page.
            if (_proc.IsLowPassFilterSupported)
            {
                foreach (var e in _proc.LowPassFilterItems)
                {
                    cmbLpf.Items.Add(new ComboBoxItem { Content = string.Format("{0} KHz", e.Value), Tag = e.Tag });
                }
                // The list is still filled when it is not editable. Apply reads it back only when
                // IsLowPassFilterEditable is set, so a read-only list never changes what is sent.
                cmbLpf.IsEnabled = _proc.IsLowPassFilterEditable;
            }
            else
            {
                rowLpf.Height = new GridLength(0);
            }

            if (_proc.IsModBandwidthSupported)
            {
                cmbModBw.Items.Add(new ComboBoxItem { Content = "Wide", Tag = ModulationBandwidth.Wide });
                cmbModBw.Items.Add(new ComboBoxItem { Content = "Narrow", Tag = ModulationBandwidth.Narrow });
                // Apply and EvidenceChanges consult this combo only when IsModBandwidthEditable is
                // set. UpdateModBw fills it whenever the feature is supported.
                cmbModBw.IsEnabled = _proc.IsModBandwidthEditable;
            }
            else
            {
                rowModBw.Height = new GridLength(0);
            }

            if (_proc.IsMicModeSupported)
            {
                // On MTP41 and MRT240 the mic row is shown as a phantom power switch: OFF stores
                // MicMode.Wires2 and ON stores MicMode.Wires2_Phase.
                if (this._device.DeviceModel == WUITypes.MTP41 || this._device.DeviceModel == WUITypes.MRT240)
                {
                    lblMicMode.Text = "Phantom (48V)";
                    cmbMicMode.Items.Add(new ComboBoxItem { Content = "OFF", Tag = MicMode.Wires2 });
                    cmbMicMode.Items.Add(new ComboBoxItem { Content = "ON", Tag = MicMode.Wires2_Phase });
                    DeviceSetting.InitializeOnOffComboBox(cmbMicMode);
                }
                else
                {
                    // Other models list every entry of MIC_MODES, using each key as the stored
                    // mode and each value as the label.
                    foreach (var e in SeldeVo.MtpMth.Proc.MIC_MODES)
                    {
                        cmbMicMode.Items.Add(new ComboBoxItem { Content = e.Value, Tag = e.Key });
                    }
                }
            }
            else
            {
                cmbMicMode.IsEnabled = false;
            }

            // Tag 0 and 1 correspond to IsPhaseInverted being false or true.
            cmbSigPhase.Items.Add(new ComboBoxItem { Content = "0°", Tag = 0 });
            cmbSigPhase.Items.Add(new ComboBoxItem { Content = "180°", Tag = 1 });

            // On these models the row is a data switch. OFF stores PttMode.NoData and ON stores
            // PttMode.Disabled, and only these two modes can be picked here.
            if (this._device.DeviceModel == WUITypes.MTP41 || this._device.DeviceModel == WUITypes.MRT240)
            {
                lblPtt.Text = "Data (TSQ):";
                cmbPtt.Items.Add(new ComboBoxItem { Content = "OFF", Tag = PttMode.NoData });
                cmbPtt.Items.Add(new ComboBoxItem { Content = "ON", Tag = PttMode.Disabled });
            }
            else
            {
                cmbPtt.Items.Add(new ComboBoxItem { Content = "Disabled", Tag = PttMode.Disabled });
                cmbPtt.Items.Add(new ComboBoxItem { Content = "Normal", Tag = PttMode.Normal });
                cmbPtt.Items.Add(new ComboBoxItem { Content = "Muting", Tag = PttMode.Muting });
                cmbPtt.Items.Add(new ComboBoxItem { Content = "No data", Tag = PttMode.NoData });
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        /// <summary>
        /// An AUDIO_EXT_RD reply refreshes every audio-group control, and a MIC_RD reply refreshes
        /// the three mic controls. Any other command leaves the page unchanged.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch (e.Command)
            {
                case (byte)Norberio.Protocol.NETv1Msg.Cmd.AUDIO_EXT_RD:
                    this.UpdateCompander();
                    this.UpdateLimiter();
                    this.UpdateHPF();
                    this.UpdateLPF();
                    this.UpdateModBw();
                    this.UpdateAfInSel();
                    this.UpdateGain();
                    break;
                case (byte)Norberio.Protocol.NETv1Msg.Cmd.MIC_RD:
                    this.UpdateMicMode();
                    this.UpdateSignalPhase();
                    this.UpdatepttMode();
                    break;
            }
        }

        /// <summary>
        /// Refreshes both groups at once, whichever reply came last.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateAfInSel();
            UpdateGain();
            UpdateLimiter();
            UpdateHPF();
            UpdateLPF();
            UpdateModBw();
            UpdateCompander();
            UpdateMicMode();
            UpdateSignalPhase();
            UpdatepttMode();
        }

        /// <summary>
        /// Flags each control whose value differs from the stored device value. The limiter, mod
        /// bandwidth and mic mode controls are compared only while their capability flags are set.
        /// </summary>
        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbAf, _proc.AudioSettings.IsInputLevelShowed);
            DeviceSetting.CheckChanged(updAfInGain, _proc.AudioSettings.Gain);
            if (_proc.IsLimiterSupported)
            {
                DeviceSetting.CheckChanged(cmbLimiter, _proc.AudioSettings.IsLimiterActive);
            }

            DeviceSetting.CheckChanged(cmbHpf, _proc.AudioSettings.HpFilter);
            DeviceSetting.CheckChanged(cmbLpf, (int)_proc.AudioSettings.LowPassFilter);
            if (_proc.IsModBandwidthEditable)
            {
                DeviceSetting.CheckChanged(cmbModBw, (int)_proc.AudioSettings.ModulationBandwidth);
            }
            DeviceSetting.CheckChanged(cmbCompander, _proc.AudioSettings.IsCompanderEncJnc);

            if (_proc.IsMicModeSupported)
            {
                DeviceSetting.CheckChanged(cmbMicMode, (int)_proc.MicSettings.Mode);
            }
            DeviceSetting.CheckChanged(cmbSigPhase, _proc.MicSettings.IsPhaseInverted);
            DeviceSetting.CheckChanged(cmbPtt, (int)_proc.MicSettings.PttMode);
        }

        private void UpdateAfInSel()
        {
            DeviceSetting.SetValue(cmbAf, _proc.AudioSettings.IsInputLevelShowed);
        }

        /// <summary>
        /// Setting the gain also recomputes the max-level text, so the two readouts never disagree.
        /// </summary>
        private void UpdateGain()
        {
            DeviceSetting.SetValue(updAfInGain, _proc.AudioSettings.Gain);
            UpdateMaxLevel(_proc.AudioSettings.Gain);
        }

        private void UpdateLimiter()
        {
            if (_proc.IsLimiterSupported)
            {
                DeviceSetting.SetValue(cmbLimiter, _proc.AudioSettings.IsLimiterActive);
            }
        }

        private void UpdateHPF()
        {
            DeviceSetting.SetValue(cmbHpf, _proc.AudioSettings.HpFilter);
        }

        private void UpdateLPF()
        {
            DeviceSetting.SetValue(cmbLpf, (int)_proc.AudioSettings.LowPassFilter);
        }

        private void UpdateModBw()
        {
            if (_proc.IsModBandwidthSupported)
            {
                DeviceSetting.SetValue(cmbModBw, (int)_proc.AudioSettings.ModulationBandwidth);
            }
        }

        private void UpdateCompander()
        {
            DeviceSetting.SetValue(cmbCompander, _proc.AudioSettings.IsCompanderEncJnc);
        }

        /// <summary>
        /// The max level is -14 minus the gain. A gain of 6 shows "-20 dBu", and a gain of -4 shows
        /// "-10 dBu".
        /// </summary>
        private void UpdateMaxLevel(int gain)
        {
            txtAfMaxLevel.Text = string.Format("{0} dBu", -14 - gain);
        }

        private void UpdateMicMode()
        {
            if (_proc.IsMicModeSupported)
            {
                DeviceSetting.SetValue(cmbMicMode, (int)_proc.MicSettings.Mode);
            }
        }

        private void UpdateSignalPhase()
        {
            DeviceSetting.SetValue(cmbSigPhase, _proc.MicSettings.IsPhaseInverted);
        }

        private void UpdatepttMode()
        {
            DeviceSetting.SetValue(cmbPtt, (int)_proc.MicSettings.PttMode);
        }

        /// <summary>
        /// Each local starts at the device's current value, and a control overrides it only when
        /// its feature is available, so unsupported or read-only fields are written back unchanged.
        /// The audio and mic groups are compared and sent separately, so editing only a mic setting
        /// sends only SendCmd_WriteMic. The result is true if either write was sent.
        /// </summary>
        public override bool Apply()
        {
            var changed = false;

            int gain = _proc.AudioSettings.Gain;
            int highPass = _proc.AudioSettings.HpFilter;
            int lowPass = (int)_proc.AudioSettings.LowPassFilter;
            bool enceJnc = _proc.AudioSettings.IsCompanderEncJnc;
            bool limiter = _proc.AudioSettings.IsLimiterActive;
            bool afInSel = _proc.AudioSettings.IsInputLevelShowed;
            int modBw = (int)_proc.AudioSettings.ModulationBandwidth;

            DeviceSetting.TryGetValue(updAfInGain, ref gain);
            DeviceSetting.TryGetValue(cmbHpf, ref highPass);
            DeviceSetting.TryGetValue(cmbCompander, ref enceJnc);
            if (_proc.IsLimiterSupported)
            {
                DeviceSetting.TryGetValue(cmbLimiter, ref limiter);
            }
            DeviceSetting.TryGetValue(cmbAf, ref afInSel);
            if (_proc.IsModBandwidthEditable)
            {
                DeviceSetting.TryGetValue(cmbModBw, ref modBw);
            }
            if (_proc.IsLowPassFilterEditable)
            {
                DeviceSetting.TryGetValue(cmbLpf, ref lowPass);
            }

            // Enum settings are compared as ints, matching the int tags read from the combo boxes.
            if (highPass != _proc.AudioSettings.HpFilter ||
                gain != _proc.AudioSettings.Gain ||
                lowPass != (int)_proc.AudioSettings.LowPassFilter ||
                enceJnc != _proc.AudioSettings.IsCompanderEncJnc ||
                modBw != (int)_proc.AudioSettings.ModulationBandwidth ||
                afInSel != _proc.AudioSettings.IsInputLevelShowed ||
                limiter != _proc.AudioSettings.IsLimiterActive)
            {
                // The command takes every audio field, so the unchanged fields are sent along with
                // the edited ones.
                _proc.SendCmd_WriteAudioExtended(gain, highPass, afInSel, enceJnc, limiter, (ModulationBandwidth)modBw, (LowPassFilter)lowPass);
                changed = true;
            }

            // The mic group follows the same pattern, with the mic mode read from its control only
            // when the feature is supported.
            int micMode = (int)_proc.MicSettings.Mode;
            bool isPhaseInverted = _proc.MicSettings.IsPhaseInverted;
            int pttMode = (int)_proc.MicSettings.PttMode;

            if (_proc.IsMicModeSupported)
            {
                DeviceSetting.TryGetValue(cmbMicMode, ref micMode);
            }
            DeviceSetting.TryGetValue(cmbSigPhase, ref isPhaseInverted);
            DeviceSetting.TryGetValue(cmbPtt, ref pttMode);

            if (micMode != (int)_proc.MicSettings.Mode ||
                isPhaseInverted != _proc.MicSettings.IsPhaseInverted ||
                pttMode != (int)_proc.MicSettings.PttMode)
            {
                _proc.SendCmd_WriteMic((MicMode)micMode, isPhaseInverted, (PttMode)pttMode);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Updates the max-level text while the gain control changes, without sending anything. The
        /// device gain is the starting value handed to TryGetValue.
        /// </summary>
        private void UpdAfInGain_ValueChanged(object sender, RoutedEventArgs e)
        {
            var gain = _proc.AudioSettings.Gain;
            DeviceSetting.TryGetValue(updAfInGain, ref gain);
            this.UpdateMaxLevel(gain);
        }
    }
}
