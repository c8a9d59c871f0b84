/*
 * Builds and runs the RF settings page for one receiver of a dual MCR54 device: tuned frequency,
 * channel memory group and channel, power on, squelch and diversity mode. IntilizeControls wires
 * the controls to receiver parameters and to a ChMemHelper, starting a channel memory read when
 * needed. Parameter change events and the read-done event are marshalled to the UI thread and
 * refresh only the matching control. Apply writes power on first and stops there if it changed;
 * otherwise it saves the frequency, retunes the channel, writes squelch mode, and then either
 * re-reads or writes the squelch values before writing diversity mode.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SeldeVo;
using SeldeVo.DataList;
using SeldeVo.MCR54_Dual;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.ViewModels;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Interaction logic for ParamRf.xaml
    /// </summary>
    public partial class ParamRf : MCR54DualDeviceSettings
    {
        /// <summary>
        /// Links the group and channel combo boxes to the processor's channel memory; it is created
        /// in IntilizeControls, so every member that uses it depends on that call having run.
        /// </summary>
        ChMemHelper _chMemHelper;

        /// <summary>
        /// Two-way binding source for the frequency spin box, wrapping the TUNED_FREQ parameter; it
        /// is disposed in DetachEvents.
        /// </summary>
        public LegacyTunedFrequencyViewModel LegacyTunedFrequencyViewModel { get; private set; }

        public ParamRf() : base()
        {
            InitializeComponent();
            // Hands the main grid to the base class.
            _gridMain = gridMain;
            // These three controls are enabled only while the squelch mode is
            // SquelchMode.User.
            _controlsOnSquelchMode.Add(cmbRfSquelch);
            // Squelch-dependent controls are registered here so that EnableControlsOnSquelchMode
            // can switch them as a set.
            _controlsOnSquelchMode.Add(updNoiseSquelch);
            _controlsOnSquelchMode.Add(updSquelchOnDelay);
        }

        // ========================================= Base methods override ===========================================
        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeCheckBox(chkPwrOn, _receiver.Parameters[DataId.UserBasic.Channeled.PWR_ON]);

            // Channel Memory
            _chMemHelper = new ChMemHelper(this, _device, cmbGr, cmbCh, true, txtGrDescr, _receiver)
            {
                ShowGroupDescr = false
            };
            // Both combo boxes forward their selection changes to the helper, which raises
            // ChGrSelectionChanged, handled by OnChGrSelectionChanged.
            cmbGr.SelectionChanged += _chMemHelper.OnGroupSelectionChanged;
            cmbCh.SelectionChanged += _chMemHelper.OnChannelSelectionChanged;

            // The cast gives null if TUNED_FREQ is not an IntParameter.
            LegacyTunedFrequencyViewModel = new LegacyTunedFrequencyViewModel(_receiver.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ] as IntParameter);
            // Receiver Tuned Frequency-------------------------------------------------------
            foreach (FreqRange range in _proc.Config.Ranges)
                updRxFreq.RangeSteps.Add(new NumericUpDownRangeStep()
                {
                    Max = DataConverter.FreqHzToMHz(range.Max, 3),
                    Min = DataConverter.FreqHzToMHz(range.Min, 3),
                    Step = DataConverter.FreqHzToMHz(_proc.Config.PllStep, 3),
                    DecimalPlaces = 3
                });

            // TwoWay, so spin box edits reach the view model and assignments to FrequencyMHz, as
            // in OnChGrSelectionChanged, show up in the spin box.
            updRxFreq.SetBinding(MahApps.Metro.Controls.NumericUpDown.ValueProperty, new Binding(nameof(LegacyTunedFrequencyViewModel.FrequencyMHz))
            {
                Mode = BindingMode.TwoWay,
                Source = LegacyTunedFrequencyViewModel
            });

            // Note that here we only save the channel for saving the frequency (we don't read it from the receiver)
            updRxFreq.Tag = LegacyTunedFrequencyViewModel;

            //--------------------------------------------------------------------------------
            _chMemHelper.CreateGroupChannels(_receiver.TunedChannel);

            // RF Squelch Mode Control

            DeviceSetting.InitializeComboBox(cmbSquelchMode, _receiver.Parameters[DataId.UserBasic.Channeled.SQ_MODE], _proc.DataList.Enums);

            // The squelch list is rebuilt from scratch, so calling this again never duplicates
            // items.
            cmbRfSquelch.Items.Clear();

            // Entry 0 is shown as it stands, while entries 1 to 14 get a " dBuV" suffix, giving 15
            // items whose Tag equals their table index.
            cmbRfSquelch.Items.Add(new ComboBoxItem() { Content = Proc.SQUELCH_DBUV_STRING_TAB[0], Tag = 0 });
            for (int i = 1; i < 15; i++)
                cmbRfSquelch.Items.Add(new ComboBoxItem() { Content = Proc.SQUELCH_DBUV_STRING_TAB[i] + " dBuV", Tag = i });

            // The combo's Tag carries the SQ_INDEX parameter instead of a direct initialize call.
            cmbRfSquelch.Tag = _receiver.Parameters[DataId.UserBasic.Channeled.SQ_INDEX];

            // Noise Squelch
            DeviceSetting.InitializeNumericUpDown(updNoiseSquelch, _receiver.Parameters[DataId.UserBasic.Channeled.NOISE_SQ]);

            DeviceSetting.InitializeComboBox(cmbDivMode, _receiver.Parameters[DataId.UserBasic.Channeled.DIVERSITY_MODE], _proc.DataList.Enums);

            // The processor is used through its IChMemMgr interface for the channel memory state
            // and read calls.
            IChMemMgr chMemDev = _proc;
            // A read is started only if one is already running or some channel memory is still
            // unread. The handlers are attached before ReadChMem so that completion is not missed.
            // Channel selection stays disabled until OnChMem_RdDone enables it again.
            if (chMemDev.Running || !chMemDev.ChMem.AllRead())
            {
                chMemDev.RdDone += OnChMem_RdDone;
                _proc.Activity += OnProcessorActivity;
                _chMemHelper.AttachEvents();
                chMemDev.ReadChMem(true);
                btnViewChMem.IsEnabled = false;
                cmbCh.IsEnabled = false;
                cmbGr.IsEnabled = false;
            }

            // Subscribed before Init so that the initial selection of the tuned channel also sets
            // the frequency and its editability.
            _chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;
            _chMemHelper.Init(_receiver.TunedChannel);

            DeviceSetting.InitializeNumericUpDown(updSquelchOnDelay, _receiver.Parameters[DataId.UserBasic.Channeled.SQ_ON_DELAY]);

        }

        /// <summary> Attaches the events (on main thread) </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();

            // Handlers go on both the receiver's and the processor's parameters;
            // Parameter_ValueChanged filters them by DomainId and ID.
            foreach (Parameter param in _receiver.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;

            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        /// <summary> Detach events (on main thread) </summary>
        public override void DetachEvents()
        {
            // The processor is taken into a local before base.DetachEvents runs, and RdDone is
            // removed through that local.
            Proc p = _proc;
            base.DetachEvents();
            p.RdDone -= OnChMem_RdDone;
            _proc.Activity -= OnProcessorActivity;
            _chMemHelper.DetachEvents();
            // After this the view model is disposed, and IntilizeControls creates a new one.
            LegacyTunedFrequencyViewModel.Dispose();
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;

            foreach (Parameter param in _receiver.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Nothing to do here
        }

        /// <summary> Fills the controls with values obtained from the device (on main thread) </summary>
        protected override void UpdateParameters()
        {
            // Frequency
            LegacyTunedFrequencyViewModel.Revert();
            // Runs after Revert, so the frequency shown comes from the device and not from unsaved
            // edits.
            UpdatePowerOn();
            UpdateTunedFrequency();
            UpdateTunedChannel();

            // RF
            UpdateSquelchMode();
            UpdateSquelch();
            UpdateNoiseSquelch();
            UpdateSquelchOnDelay();
            UpdateDiversityMode();
            UpdateChannelEnable();
        }

        /// <summary> Event handler - shows new parameter value </summary>
        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Dispatcher.Invoke is synchronous: the device-side thread that raised the change
            // waits until the UI refresh finishes.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }
            Parameter param = sender as Parameter;
            // Only parameters with DomainId 0 are handled; other IDs fall through the switch and
            // are ignored.
            if (param != null && param.DomainId == 0)
                switch (param.ID)
                {
                    // A group change and a channel change both refresh the whole channel view,
                    // including the frequency and group description.
                    case DataId.UserBasic.Channeled.GROUP:
                    case DataId.UserBasic.Channeled.CHANNEL:
                        UpdateTunedChannel();
                        break;
                    case DataId.UserBasic.Channeled.PWR_ON:
                        UpdatePowerOn();
                        break;
                    case DataId.UserBasic.Channeled.SQ_MODE:
                        UpdateSquelchMode();
                        break;
                    case DataId.UserBasic.Channeled.SQ_INDEX:
                        UpdateSquelch();
                        break;
                    case DataId.UserBasic.Channeled.NOISE_SQ:
                        UpdateNoiseSquelch();
                        break;
                    case DataId.UserBasic.Channeled.SQ_ON_DELAY:
                        UpdateSquelchOnDelay();
                        break;
                    case DataId.UserBasic.Channeled.DIVERSITY_MODE:
                        UpdateDiversityMode();
                        break;
                    case DataId.UserBasic.Channeled.TUNED_FREQ:
                        UpdateTunedFrequency();
                        break;
                }
        }

        private void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
        {
            // Raised when the channel memory read started in IntilizeControls finishes; controls
            // disabled there are enabled again and the tuned channel is shown against the now
            // complete memory.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => { OnChMem_RdDone(sender, e); });
                return;
            }
            btnViewChMem.IsEnabled = true;
            cmbCh.IsEnabled = true;
            cmbGr.IsEnabled = true;
            UpdateTunedChannel();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(chkPwrOn);
            // The frequency is compared only while the receiver is powered.
            if (_receiver.IsPowered)
            {
                DeviceSetting.CheckChanged(updRxFreq);
            }
            // Group and channel are compared against the receiver's GROUP and CHANNEL parameters,
            // while the other controls are compared without a parameter argument.
            DeviceSetting.CheckChanged(cmbGr, _receiver.Parameters[DataId.UserBasic.Channeled.GROUP]);
            DeviceSetting.CheckChanged(cmbCh, _receiver.Parameters[DataId.UserBasic.Channeled.CHANNEL]);
            DeviceSetting.CheckChanged(cmbSquelchMode);
            DeviceSetting.CheckChanged(cmbRfSquelch);
            DeviceSetting.CheckChanged(updNoiseSquelch);
            DeviceSetting.CheckChanged(updSquelchOnDelay);
            DeviceSetting.CheckChanged(cmbDivMode);
        }
        // ===========================================================================================================

        private void ControlFrequencyRange()
        {
        }

        private void OnChGrSelectionChanged(object sender, EventArgs e)
        {
            // Zero means the helper has no frequency for the selection, so the frequency being
            // edited is kept.
            if (_chMemHelper.SelectetFreq != 0)
                LegacyTunedFrequencyViewModel.FrequencyMHz = DataConverter.FreqHzToMHz(_chMemHelper.SelectetFreq, 3);
            // A channel that is not editable leaves the spin box disabled and without up/down
            // buttons.
            updRxFreq.IsEnabled = _chMemHelper.IsSelectedGrChEditable;
            updRxFreq.HideUpDownButtons = !_chMemHelper.IsSelectedGrChEditable;
        }

        private void UpdatePowerOn()
        {
            DeviceSetting.SetValue(chkPwrOn);
        }

        private void UpdateTunedFrequency()
        {
            DeviceSetting.SetValue(updRxFreq);
        }

        private void UpdateTunedChannel()
        {
            // The group is selected first, because the sync group check below decides whether a
            // channel can be selected.
            DeviceSetting.SetValue(updRxFreq);
            _chMemHelper.SetGroupChannel(cmbGr, _receiver.TunedChannel.Group);

            // Get next free channel (if it is selected it means that TUNED channel is SYNCED)
            if (_receiver.TunedChannel.Group != _proc.SyncGroup)
            {
                _chMemHelper.SetGroupChannel(cmbCh, _receiver.TunedChannel.Channel);
            }
            else
            {
                // In the sync group there is no channel to pick, so the channel combo is cleared
                // and locked.
                cmbCh.IsEnabled = false;
                cmbCh.SelectedIndex = -1; // It works :D
            }
            UpdateGrDescr();
            ControlFrequencyRange();
        }

        private void UpdateGrDescr()
        {
            // Returns -1 when no group is selected, and then the description text is left as it
            // was.
            int grId = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
            if (grId >= 0)
                txtGrDescr.Text = grId == _proc.SyncGroup ? "SYNC group" : _proc.ChMem.Groups[grId].Descr;
        }

        private void UpdateSquelchMode()
        {
            DeviceSetting.SetValue(cmbSquelchMode);
            // Follows the stored parameter value. CmbSquelchMode_SelectionChanged applies the same
            // test to the user's pending choice.
            EnableControlsOnSquelchMode(((IntParameter)_receiver.Parameters[DataId.UserBasic.Channeled.SQ_MODE]).Value == (int)SquelchMode.User);
        }

        private void UpdateSquelch()
        {
            DeviceSetting.SetValue(cmbRfSquelch);
        }

        private void UpdateSquelchOnDelay()
        {
            DeviceSetting.SetValue(updSquelchOnDelay);
        }

        private void UpdateNoiseSquelch()
        {
            DeviceSetting.SetValue(updNoiseSquelch);
        }

        private void UpdateDiversityMode()
        {
            DeviceSetting.SetValue(cmbDivMode);
        }
        // ========================================================== Apply ==========================================================

        public override bool Apply()
        {
            bool result = true; // Tuned channel was written successfuly (or attention on fail)
            bool anyChange = false; // Any setting was written successfuly;
            // If the power-on change is written, Apply ends here and every other setting waits for
            // the next Apply. Turning power on also requests the tuned channel and frequency from
            // the receiver.
            if (UpdateParameter(chkPwrOn))
            {
                if (chkPwrOn.IsChecked.Value)
                {
                    _receiver.SendCmd_ReadTuneCh();
                    _receiver.SendCmd_ReadTuneFreq();
                }
                return true;
            }

            // The frequency is saved before tuning, so a successful save already counts as a
            // change.
            anyChange = SaveFrequency();
            // Tuned channel
            int grId = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
            // -1 stands for no selection in either combo box.
            int chId = _chMemHelper.GetSelGroupChannel(cmbCh, -1);

            // We will generate writing to the device only in case that Group and Channel ware selected and:
            // - OR written Group(Channel) is differ from readed Group(Channel)
            if ((grId != -1 && grId != _receiver.TunedChannel.Group) || (chId != -1 && chId != _receiver.TunedChannel.Channel))
            {
                bool isHidden = false;
                // The sync group is not looked up in channel memory, so no hidden check applies to
                // it.
                if (grId != _proc.SyncGroup)
                {
                    // Controling if the group and channel are not hidden
                    if (_proc.ChMem.Groups[grId].IsHidden)
                    {
                        string msg = "Selected group is hidden.\n";
                        msg += "Please select another one";
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                        isHidden = true;
                    }
                    else if (chId != -1 && _proc.ChMem.Groups[grId].Channels[chId].IsHidden)
                    {
                        string msg = "Selected channel is hidden.\n";
                        msg += "Please select another one";
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                        isHidden = true;
                    }
                }
                // A memory group is tuned only with a selected channel.
                if (!isHidden && (chId != -1 || grId == _proc.SyncGroup))
                {
                    try
                    {
                        _receiver.SendCmd_WriteTuneCh(grId, chId);
                        // result is never cleared, so sending the tune command marks a change.
                        anyChange = anyChange || result;
                    }
                    catch (Exception ex)
                    {
                        // A failed send is logged and handled, and anyChange keeps its earlier
                        // value.
                        Log.WriteStringToLog(ex, "Apply");
                        ExceptionHandler.Handle(ex, true);
                    }
                }
            }


            // Squelch mode is written after the channel, so it applies to the newly tuned channel.
            anyChange |= UpdateParameter(cmbSquelchMode);

            if (anyChange)
            {
                // We need to wait a while, becase the controller puts data from tuned channel
                // parameters to receiver parameters. The time needed for this is variable.
                // If we read parameters from the receiver without waiting we can receive
                // data before the controller move data to receiver parameters.

                Thread.Sleep(100);
                // After a retune or squelch mode change, the squelch values are read back instead
                // of written, so values edited in these controls are dropped.
                _receiver.SendCmd_DataListReadData(_receiver.Parameters[DataId.UserBasic.Channeled.SQ_INDEX]);
                _receiver.SendCmd_DataListReadData(_receiver.Parameters[DataId.UserBasic.Channeled.NOISE_SQ]);
                _receiver.SendCmd_DataListReadData(_receiver.Parameters[DataId.UserBasic.Channeled.SQ_ON_DELAY]);

                // Two more parameters are re-read by numeric ID along with the squelch values.
                _receiver.SendCmd_DataListReadData(_receiver.Parameters[1030]);
                _receiver.SendCmd_DataListReadData(_receiver.Parameters[1033]);

            }
            else
            {
                // Written only when nothing above changed, so they are never sent together with a
                // retune.
                anyChange |= UpdateParameter(cmbRfSquelch);
                anyChange |= UpdateParameter(updNoiseSquelch);
                anyChange |= UpdateParameter(updSquelchOnDelay);
            }
            // Diversity mode is written on every Apply that gets past the power-on check.
            anyChange |= UpdateParameter(cmbDivMode);
            return anyChange; // Return value is 'true' if any parameter was changed
        }

        private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
        {
            SaveFrequency();
        }

        private bool SaveFrequency()
        {
            // The save goes to the selected group and channel; if it fails, nothing is sent and
            // the call returns false.
            if (_chMemHelper.SaveFreqOnCurrentChannel(this, null, LegacyTunedFrequencyViewModel.FrequencyHz))
            {
                int grId = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
                int chId = _chMemHelper.GetSelGroupChannel(cmbCh, -1);
                // The receiver is retuned only on a visible memory channel outside the sync group,
                // with both group and channel selected.
                if (grId != -1 && chId != -1 && grId != _proc.SyncGroup &&
                    !_proc.ChMem.Groups[grId].IsHidden &&
                    !_proc.ChMem.Groups[grId].Channels[chId].IsHidden)
                {
                    _receiver.SendCmd_WriteTuneCh(grId, chId);
                }
                Thread.Sleep(100); // This sleep probably do not have any effect
                // TUNED_FREQ is read back for every receiver of the processor, not only this one.
                foreach (var rx in _proc.Receivers)
                    _proc.SendCmd_DataListReadData(rx.Parameters[DataId.UserBasic.Channeled.TUNED_FREQ]);
                return true;
            }
            return false;
        }

        /// <summary> Selection changed event handler - it enables or disables squelch controls </summary>
        private void CmbSquelchMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored; otherwise the item's Tag is compared with
            // SquelchMode.User and throws if the Tag is not an int.
            if (cmbSquelchMode.SelectedItem != null)
                EnableControlsOnSquelchMode((int)((ComboBoxItem)cmbSquelchMode.SelectedItem).Tag == (int)SquelchMode.User);
        }
    }
}
