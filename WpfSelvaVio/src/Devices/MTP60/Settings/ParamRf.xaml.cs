/*
 * Runs the RF settings page of an MTP60 device, where the user picks a memory group and channel,
 * edits the tuned frequency in MHz and chooses a power level, then writes these to the
 * transmitter. IntilizeControls fills the combos and the frequency spinner from the processor's
 * ranges, power table labels and channel memory. When a channel memory read is needed, it keeps
 * selection disabled until RdDone arrives. Parameter notifications from both transmitter and
 * processor are moved to the UI thread and routed to UpdatePower, UpdateTunedFrequency or
 * UpdateTunedChannel. Apply saves the frequency first, then tunes a changed group or channel after
 * checks for hidden entries and the active power profile, and always applies power last.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using SeldeVo;
using SeldeVo.MTP60;

using Brarolio.Core.DataList;

using Wpf_SelvaVio.UC;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ViewModels;

namespace Wpf_SelvaVio.Devices.MTP60.Settings
{
    /// <summary>
    /// Logica di interazione per ParamRf.xaml
    /// </summary>
    public partial class ParamRf : MTP60DeviceSettings
    {
        #region Private Fields

        /// <summary>
        /// Owns the group and channel combos, the group description text and the selected
        /// frequency; it is created in IntilizeControls, so event handlers, Apply and the update
        /// methods need that call to have run first.
        /// </summary>
        private ChMemHelper _chMemHelper;

        #endregion

        #region Public Properties

        /// <summary>
        /// Wraps the processor's TUNED_CHANNEL_FREQ_HZ numeric parameter; bound two-way to
        /// updRxFreq and disposed in DetachEvents.
        /// </summary>
        public LegacyTunedFrequencyViewModel LegacyTunedFrequencyViewModel { get; private set; }

        #endregion

        #region Public Constructors

        public ParamRf()
        {
            InitializeComponent();

            // The default GridMain in DeviceSetting
            _gridMain = this.gridMain;
        }

        #endregion

        #region Protected Methods

        protected override void IntilizeControls()
        {
            // Channel Memory View stuff
            _chMemHelper = new ChMemHelper(this, _device, cmbGr, cmbCh, true, txtGrDescr, _transmitter) { ShowGroupDescr = true };

            // combo boxes for group and channel selection
            cmbGr.SelectionChanged += _chMemHelper.OnGroupSelectionChanged;
            cmbCh.SelectionChanged += _chMemHelper.OnChannelSelectionChanged;

            // The frequency comes from the processor's parameter list, while the power, group and
            // channel values used below come from _transmitter.Parameters.
            LegacyTunedFrequencyViewModel = new LegacyTunedFrequencyViewModel(_proc.Parameters[(uint)ParameterListMTP.TUNED_CHANNEL_FREQ_HZ] as NumericParameter);

            // range, step and display settings
            foreach (FreqRange range in _proc.Config.Ranges)
            {
                // One range step per configured frequency range, each with the PLL step as
                // increment, all converted from Hz with three decimal places.
                updRxFreq.RangeSteps.Add(new NumericUpDownRangeStep
                {
                    Max = DataConverter.FreqHzToMHz(range.Max, 3),
                    Min = DataConverter.FreqHzToMHz(range.Min, 3),
                    Step = DataConverter.FreqHzToMHz(_proc.Config.PllStep, 3),
                    DecimalPlaces = 3,
                });
            }

            // A two-way binding, so spinner edits land in FrequencyMHz and view-model changes show
            // in the spinner.
            updRxFreq.SetBinding(MahApps.Metro.Controls.NumericUpDown.ValueProperty, new System.Windows.Data.Binding(nameof(LegacyTunedFrequencyViewModel.FrequencyMHz)) { Source = LegacyTunedFrequencyViewModel, Mode = System.Windows.Data.BindingMode.TwoWay });

            updRxFreq.Tag = LegacyTunedFrequencyViewModel;

            _chMemHelper.CreateGroupChannels(_transmitter.TunedChannel);
            DeviceSetting.InitializeComboBox(cmbPower, _transmitter.Parameters[(uint)ParameterListMTP.POWER_SET_IDX]);

            // Each power item's Tag is its position in the label table, counting from 0; the loop
            // stops at the first empty label, so labels "Low", "High", "" give two items tagged 0
            // and 1 and anything after the empty one is never listed.
            int idx = 0;
            foreach (Parameter label in _proc.PowerTable.Labels.Values)
            {
                string value = label.GetStringValue();
                if (string.IsNullOrEmpty(value))
                    break;

                cmbPower.Items.Add(new ComboBoxItem
                {
                    Content = value,
                    Tag = idx++,
                });
            }

            Proc proc = _proc;

            // If the processor is busy or channel memory is not fully read, subscribe to RdDone
            // and Activity and request a read; group, channel and view controls stay disabled
            // until OnChMem_RdDone re-enables them.
            if (proc.Running || !proc.ChMem.AllRead())
            {
                proc.RdDone += OnChMem_RdDone;
                proc.Activity += OnProcessorActivity;
                _chMemHelper.AttachEvents();
                proc.ReadChMem(true);

                btnViewChMem.IsEnabled = false;
                cmbCh.IsEnabled = false;
                cmbGr.IsEnabled = false;
            }

            // From now on, every new group or channel choice pushes its memory frequency into the
            // view model.
            _chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;

            _chMemHelper.Init(_transmitter.TunedChannel);
        }

        /// <summary>
        /// One handler is subscribed to every parameter of both the transmitter and the processor;
        /// Parameter_ValueChanged filters by DomainId and ID.
        /// </summary>
        public override void AttachEvents()
        {
            Proc proc = _proc;

            // All Proc settings
            base.AttachEvents();

            // Parameters of the transmitter
            foreach (var par in _transmitter.Parameters.Values)
            {
                par.PropertyChanged += Parameter_ValueChanged;
            }

            // Parameters of the processor
            foreach (var par in _proc.Parameters.Values)
            {
                par.PropertyChanged += Parameter_ValueChanged;
            }
        }

        /// <summary>
        /// Undoes the subscriptions of IntilizeControls and AttachEvents and disposes the view
        /// model; removing RdDone and Activity handlers that were never added does nothing.
        /// </summary>
        public override void DetachEvents()
        {
            Proc proc = _proc;

            base.DetachEvents();

            proc.RdDone -= this.OnChMem_RdDone;
            proc.Activity -= this.OnProcessorActivity;
            _chMemHelper.DetachEvents();
            LegacyTunedFrequencyViewModel.Dispose();

            // Paramenters of the processor
            foreach (var par in _proc.Parameters.Values)
            {
                par.PropertyChanged -= Parameter_ValueChanged;
            }

            // Paramenters of the transmitter
            foreach (var par in _transmitter.Parameters.Values)
            {
                par.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Revert discards unsaved edits in the frequency view model before frequency, channel
        /// selection and power are reloaded from device values.
        /// </summary>
        protected override void UpdateParameters()
        {
            LegacyTunedFrequencyViewModel.Revert();

            this.UpdateTunedFrequency();
            this.UpdateTunedChannel();
            this.UpdatePower();
        }



        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications can arrive off the UI thread; Invoke re-enters this method
            // synchronously on the dispatcher thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => this.Parameter_ValueChanged(sender, e));
                return;
            }

            // Only domain 0 parameters count, and a matching ID from either device triggers the
            // refresh; group and channel share UpdateTunedChannel, which also refreshes the
            // frequency.
            if (sender is Parameter par && par.DomainId == 0)
            {
                switch ((ParameterListMTP)par.ID)
                {
                    case ParameterListMTP.POWER_SET_IDX:
                        UpdatePower();
                        break;
                    case ParameterListMTP.TUNED_CHANNEL_FREQ_HZ:
                        UpdateTunedFrequency();
                        break;
                    case ParameterListMTP.TUNED_CHANNEL_CH:
                    case ParameterListMTP.TUNED_CHANNEL_GR:
                        UpdateTunedChannel();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Once channel memory is read, selection is enabled again and the tuned group and channel
        /// are selected using the new data.
        /// </summary>
        private void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => this.OnChMem_RdDone(sender, e));
                return;
            }

            btnViewChMem.IsEnabled = true;
            cmbCh.IsEnabled = true;
            cmbGr.IsEnabled = true;

            UpdateTunedChannel();
        }

        /// <summary>
        /// Group and channel are compared against the transmitter's tuned-channel parameters.
        /// </summary>
        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(updRxFreq);
            DeviceSetting.CheckChanged(cmbGr, _transmitter.Parameters[(uint)ParameterListMTP.TUNED_CHANNEL_GR]);
            DeviceSetting.CheckChanged(cmbCh, _transmitter.Parameters[(uint)ParameterListMTP.TUNED_CHANNEL_CH]);
            DeviceSetting.CheckChanged(cmbPower);
        }

        private void ControlFrequencyRange()
        {
            
        }

        /// <summary>
        /// A selected frequency of 0 leaves the spinner value untouched; the spinner is enabled
        /// only for editable group/channel choices, and its buttons are hidden otherwise.
        /// </summary>
        private void OnChGrSelectionChanged(object sender, EventArgs e)
        {
            if (_chMemHelper.SelectetFreq != 0)
            {
                LegacyTunedFrequencyViewModel.FrequencyMHz = DataConverter.FreqHzToMHz(_chMemHelper.SelectetFreq, 3);
            }

            updRxFreq.IsEnabled = _chMemHelper.IsSelectedGrChEditable;
            updRxFreq.HideUpDownButtons = !_chMemHelper.IsSelectedGrChEditable;
        }

        private void OnFreqValueChanged(object sender, RoutedEventArgs e)
        {

        }

        private void UpdateTunedFrequency()
        {
            DeviceSetting.SetValue(updRxFreq);
        }

        /// <summary>
        /// The frequency is refreshed first; the sync group has no channel choice, so the channel
        /// combo is cleared and disabled for it.
        /// </summary>
        private void UpdateTunedChannel()
        {
            UpdateTunedFrequency();

            _chMemHelper.SetGroupChannel(cmbGr, _transmitter.TunedChannel.Group);

            if (_transmitter.TunedChannel.Group != _proc.SyncGroup)
            {
                _chMemHelper.SetGroupChannel(cmbCh, _transmitter.TunedChannel.Channel);
            }
            else
            {
                cmbCh.IsEnabled = false;
                cmbCh.SelectedIndex = -1;
            }

            UpdateGrDescr();
            ControlFrequencyRange();
        }

        /// <summary>
        /// A negative selection leaves the text unchanged; the sync group shows fixed text, any
        /// other group its description from channel memory.
        /// </summary>
        private void UpdateGrDescr()
        {
            Proc proc = _proc;
            int group = _chMemHelper.GetSelGroupChannel(cmbGr);

            if (group >= 0)
            {
                string descr;

                if (group == proc.SyncGroup)
                {
                    descr = "SYNC group";
                }
                else
                {
                    ChMem chMem = proc.ChMem;

                    descr = chMem.Groups[group].Descr;
                }
                txtGrDescr.Text = descr;
            }
        }

        private void UpdatePower()
        {
            DeviceSetting.SetValue(cmbPower);
        }

        public override bool Apply()
        {
            bool haveToSave = true;
            bool status = false;

            status = SaveFrequency();

            int group = _chMemHelper.GetSelGroupChannel(cmbGr);
            int channel = _chMemHelper.GetSelGroupChannel(cmbCh);

            // Tuning is attempted only when the group or channel selection differs from the
            // transmitter's tuned channel; -1 means nothing is selected.
            if ((group != -1 && group != (int)_transmitter.TunedChannel.Group) || 
                (channel != -1 && channel != (int)_transmitter.TunedChannel.Channel))
            {
                Proc proc = _proc;

                // Hidden checks apply only outside the sync group; a hidden choice shows a warning
                // and jumps to exit, skipping tuning but still applying power.
                if (group != proc.SyncGroup)
                {
                    if (proc.ChMem.Groups[group].IsHidden)
                    {
                        string message = "Selected group is hidden.\n";
                        message += "Please select another one";

                        MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Warning);
                        goto exit;
                    }

                    if (channel != -1 && proc.ChMem.Groups[group].Channels[channel].IsHidden)
                    {
                        string message = "Selected channel is hidden.\n";
                        message += "Please select another one";

                        MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Warning);
                        goto exit;
                    }
                }

                // A group without a channel gives 0 Hz and skips the profile check.
                int freqHz = (channel != -1) ? proc.ChMem.Groups[group].Channels[channel].Freq : 0;

                if (channel != -1 && !IsFrequencyAlloweByPwrProfile(freqHz))
                {
                    string message = $"Frequency {DataConverter.FreqHzToMHz(freqHz, 3):F3} MHz not allowed by current power profile.";
                    message += Environment.NewLine;
                    message += "Channel can not be loaded.";

                    MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // A memory group is tuned only with a selected channel.
                else if (channel != -1 || group == proc.SyncGroup)
                {
                    try
                    {
                        // If a frequency was just saved, wait 2 s before sending the tune command.
                        if (status)
                            Thread.Sleep(2000); // wait for commit operation to complete

                        _transmitter.SendCmd_WriteTuneCh(group, channel);
                        // haveToSave is always true, so status becomes true once the tune command
                        // is sent without throwing.
                        status |= haveToSave;
                    }
                    catch (Exception e)
                    {
                        Log.WriteStringToLog(e, "Apply");
                        ExceptionHandler.Handle(e, true);
                    }
                }
            }

            // Power is applied on every path; the result is true if the frequency save, the tune
            // or the power update reported a change.
            exit:

            status |= UpdateParameter(cmbPower);

            return status;
        }

        private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
        {
            SaveFrequency();
        }

        /// <summary>
        /// Passes this class's profile check and error callback to the helper. On success it
        /// retunes a selected, visible, non-sync group and channel, waits 500 ms and asks for a
        /// fresh read of the transmitter's tuned frequency. It returns whether the helper reported
        /// a save.
        /// </summary>
        private bool SaveFrequency()
        {
            if (
                _chMemHelper.SaveFreqOnCurrentChannel
                    (this,
                    null, 
                    LegacyTunedFrequencyViewModel.FrequencyHz,
                IsFrequencyAlloweByPwrProfile,
                ShowFreqProfileError,
                    null
                    )
               )
            {
                int group = _chMemHelper.GetSelGroupChannel(cmbGr);
                int channel = _chMemHelper.GetSelGroupChannel(cmbCh);

                if (group != -1 && channel != -1 && 
                    (group != (int)_proc.SyncGroup) && 
                    (!_proc.ChMem.Groups[group].IsHidden && !_proc.ChMem.Groups[group].Channels[channel].IsHidden))
                {
                    _transmitter.SendCmd_WriteTuneCh(group, channel);
                }

                Thread.Sleep(500); // wait for commit operation to complete
                _proc.SendCmd_DataListReadData(_transmitter.Parameters[(uint)ParameterListMTP.TUNED_CHANNEL_FREQ_HZ]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A negative POWER_PROFILE_IDX means no profile, so any frequency is allowed (index -1
        /// gives true); otherwise the profile must allow more than 0 power at freqHz.
        /// </summary>
        bool IsFrequencyAlloweByPwrProfile(int freqHz)
        {
            int pwrProfileIdx = (int)_proc.Parameters[(uint)ParameterListMTP.POWER_PROFILE_IDX].GetDoubleValue();
            var pwrProfile = (pwrProfileIdx < 0) ? null : _proc.PwrProfiles[pwrProfileIdx];
            return pwrProfileIdx < 0 || (pwrProfile.GetMaxPowerOnFreq(freqHz) > 0);
        }

        /// <summary>
        /// Same wording as the warning in Apply, but ending with "Frequency can not be saved"
        /// because it is raised during a frequency save.
        /// </summary>
        void ShowFreqProfileError(int freqHz)
        {
            string message = $"Frequency {DataConverter.FreqHzToMHz(freqHz, 3):F3} MHz not allowed by current power profile.";
            message += Environment.NewLine;
            message += "Frequency can not be saved.";

            MyMessageBox.Show(this, message, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion
    }
}
