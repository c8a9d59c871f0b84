/*
 * Edits one receiver's RF settings: power, tuning and squelch. Data list parameters go through the
 * shared _paramControls helpers (UpdateParamControls, EvidenceParamControls, ApplyParamControls).
 * The tuned frequency, group and channel come from the receiver's TunedFreq and TunedChannel and
 * are written with tune commands instead. AttachEvents follows the receiver's parameters and its
 * tuned channel event, and both refresh the controls on the UI thread. The RF squelch, noise
 * squelch and noise hold controls are enabled only while the squelch mode is User, whether that
 * mode is applied or just picked on screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using SeldeVo.DataList;
using SeldeVo.MCR54;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// RF page of one receiver: power, tuned frequency, group and channel, and the squelch
    /// (mode, RF level, noise level and hold), all receiver data list parameters.
    /// </summary>
    public partial class ParamRf : MCR54DeviceSettings
    {
        // Receiver data list ids (SeldeVo.MCR54 DataListId)
        private const int DL_RX_POWER_ON = 1025;
        private const int DL_RX_SQUELCH = 1029;
        private const int DL_RX_SQUELCH_MODE = 1030;
        private const int DL_RX_USER_NOISE_SQUELCH = 1031;
        private const int DL_RX_SQUELCH_NOISE_HOLD = 1032;

        /// <summary>
        /// Enabled only while the squelch mode is User.
        /// </summary>
        private readonly List<Control> _controlsOnSquelchMode;

        public ParamRf()
        {
            InitializeComponent();
            _gridMain = gridMain;
            _paramControls = new List<Control> { chkPwrOn, cmbSquelchMode, cmbRfSquelch, updNoiseSquelch, updNoiseHold };
            // A subset of _paramControls, so these controls are still refreshed and written by
            // Apply while disabled.
            _controlsOnSquelchMode = new List<Control> { cmbRfSquelch, updNoiseSquelch, updNoiseHold };
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeCheckBox(chkPwrOn, _receiver.Parameters[DL_RX_POWER_ON]);

            // Frequency limits and step come from the unit configuration (Hz), shown in MHz.
            if (_proc.Config.Ranges.Count > 0)
            {
                // Lowest minimum and highest maximum over all ranges, so the spinner also spans
                // any gap between bands.
                updRxFreq.Minimum = ((double)_proc.Config.Ranges.Min(r => r.Min)).FreqHzToMHz(3);
                updRxFreq.Maximum = ((double)_proc.Config.Ranges.Max(r => r.Max)).FreqHzToMHz(3);
            }
            // A zero step or an empty range list leaves the limits set in XAML in place.
            if (_proc.Config.PllStep > 0)
                updRxFreq.Interval = ((double)_proc.Config.PllStep).FreqHzToMHz(3);
            // Group and channel count from 0: GrNum 8 allows groups 0 to 7.
            if (_proc.Config.GrNum > 0)
                updGroup.Maximum = _proc.Config.GrNum - 1;
            if (_proc.Config.ChNum > 0)
                updChannel.Maximum = _proc.Config.ChNum - 1;

            DeviceSetting.InitializeComboBox(cmbSquelchMode, _receiver.Parameters[DL_RX_SQUELCH_MODE], _proc.DataList.Enums);

            // Squelch levels 0 to 14, each Tag the level; level 0 is OFF.
            cmbRfSquelch.Items.Add(new ComboBoxItem() { Content = Proc.SQUELCH_DBUV_STRING_TAB[0], Tag = 0 });
            // Starts at 1 because entry 0 has no dBuV suffix; each Tag is the table index.
            for (int i = 1; i < Proc.SQUELCH_DBUV_STRING_TAB.Length; i++)
                cmbRfSquelch.Items.Add(new ComboBoxItem() { Content = Proc.SQUELCH_DBUV_STRING_TAB[i] + " dBuV", Tag = i });
            // Set by hand, as InitializeComboBox is not used here; it holds the parameter the same
            // way cmbSquelchMode.Tag does.
            cmbRfSquelch.Tag = _receiver.Parameters[DL_RX_SQUELCH];

            DeviceSetting.InitializeNumericUpDown(updNoiseSquelch, _receiver.Parameters[DL_RX_USER_NOISE_SQUELCH]);
            DeviceSetting.InitializeNumericUpDown(updNoiseHold, _receiver.Parameters[DL_RX_SQUELCH_NOISE_HOLD]);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            FollowParameters(_receiver.Parameters.Values, true);
            // The tuned channel is not a data list parameter, so it has its own event.
            _receiver.TunedChannelParameterChanged += Receiver_TunedChannelParameterChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            FollowParameters(_receiver.Parameters.Values, false);
            _receiver.TunedChannelParameterChanged -= Receiver_TunedChannelParameterChanged;
        }

        protected override void OnFollowedParameterChanged(object sender)
        {
            // Reference match against the mode parameter held in the combo's Tag; changes to other
            // parameters leave the enable state alone.
            if (sender == cmbSquelchMode.Tag)
                EnableControlsOnSquelchMode(((Parameter)cmbSquelchMode.Tag).GetIntValue() == (int)SquelchMode.User);
        }

        void Receiver_TunedChannelParameterChanged(object sender, EventArgs e)
        {
            // The event can be raised off the UI thread, so the handler re-runs itself
            // synchronously on the dispatcher.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Receiver_TunedChannelParameterChanged(sender, e));
                return;
            }
            UpdateTunedChannel();
        }

        /// <summary>
        /// Status replies do not touch these settings, so the values being edited are kept.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            UpdateParamControls();
            UpdateTunedChannel();
            // Runs after the refresh, so the enable state follows the device's applied mode and
            // overrides a mode only picked on screen.
            EnableControlsOnSquelchMode(((Parameter)cmbSquelchMode.Tag).GetIntValue() == (int)SquelchMode.User);
        }

        private void UpdateTunedChannel()
        {
            DeviceSetting.SetValue(updRxFreq, ((double)_receiver.TunedFreq.FreqHz).FreqHzToMHz(3));
            DeviceSetting.SetValue(updGroup, _receiver.TunedChannel.Group);
            DeviceSetting.SetValue(updChannel, _receiver.TunedChannel.Channel);
        }

        protected override void EvidenceChanges()
        {
            EvidenceParamControls();
            // Compared with the receiver's current values, not with the last value shown.
            DeviceSetting.CheckChanged(updRxFreq, ((double)_receiver.TunedFreq.FreqHz).FreqHzToMHz(3));
            DeviceSetting.CheckChanged(updGroup, _receiver.TunedChannel.Group);
            DeviceSetting.CheckChanged(updChannel, _receiver.TunedChannel.Channel);
        }

        public override bool Apply()
        {
            bool anyChange = false;

            // A power change is written on its own, as the other settings follow the receiver's state.
            if (UpdateParameter(chkPwrOn))
                return true;

            // A new group or channel retunes the receiver; else a new frequency is written.
            int gr = _receiver.TunedChannel.Group;
            int ch = _receiver.TunedChannel.Channel;
            // The seeds are the current values, so a field that yields no value counts as
            // unchanged.
            DeviceSetting.TryGetValue(updGroup, ref gr);
            DeviceSetting.TryGetValue(updChannel, ref ch);
            // Group and channel take priority: if both they and the frequency were edited, only
            // the channel retune is sent.
            if (gr != _receiver.TunedChannel.Group || ch != _receiver.TunedChannel.Channel)
            {
                _receiver.SendCmd_WriteTuneCh(gr, ch);
                anyChange = true;
            }
            else if (DeviceSetting.CheckChanged(updRxFreq, ((double)_receiver.TunedFreq.FreqHz).FreqHzToMHz(3)) && updRxFreq.Value.HasValue)
            {
                // Sent in MHz, the unit the spinner shows.
                _receiver.SendCmd_WriteTuneFreq(updRxFreq.Value.Value);
                anyChange = true;
            }

            // The non-short-circuit |= makes every squelch write run even after a retune.
            anyChange |= UpdateParameter(cmbSquelchMode);
            anyChange |= UpdateParameter(cmbRfSquelch);
            anyChange |= UpdateParameter(updNoiseSquelch);
            anyChange |= UpdateParameter(updNoiseHold);
            return anyChange;
        }

        private void EnableControlsOnSquelchMode(bool modeIsUser)
        {
            foreach (var control in _controlsOnSquelchMode)
                control.IsEnabled = modeIsUser;
        }

        /// <summary>
        /// The squelch controls follow the mode picked on screen, before it is applied.
        /// </summary>
        private void CmbSquelchMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = cmbSquelchMode.SelectedItem as ComboBoxItem;
            // Convert.ToInt32 accepts a Tag boxing either the enum or an integer.
            if (item != null && item.Tag != null)
                EnableControlsOnSquelchMode(Convert.ToInt32(item.Tag) == (int)SquelchMode.User);
        }
    }
}
