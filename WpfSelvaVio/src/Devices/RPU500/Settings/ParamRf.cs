/*
 * Shows and edits a transmitter's RF settings: tuned frequency, group and channel chosen from the
 * processor's ChMem, RF power, modulation bandwidth and starts-on-air. IntilizeControls builds the
 * controls from the _proc configuration. If the ChMem read is still running or incomplete, it
 * starts a read and locks the channel controls until OnChMem_RdDone unlocks them. Parameter
 * notifications from both the transmitter and _proc are moved onto the UI thread and routed to the
 * matching Update method. Apply saves an edited frequency, then tunes a newly selected group and
 * channel after hidden, power-profile and tunability checks, and writes the combo parameters. When
 * tuning was requested, Apply also polls the tuned frequency once a second for five ticks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Norberio.Common;

using SeldeVo;
using SeldeVo.DataList;

using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Logica di interazione per ParamRf.xaml
    /// </summary>
    public partial class ParamRf : RPU500DeviceSettings
    {
        /// <summary>
        /// Fills cmbGr and cmbCh from the channel memory, reports the selected frequency and saves
        /// a frequency onto the current channel. It is created in IntilizeControls, so it is null
        /// before that call.
        /// </summary>
        ChMemHelper _chMemHelper;
        /// <summary>
        /// Created once in the constructor and started only through StartReadFreqTimer after Apply.
        /// As a DispatcherTimer it ticks on the UI dispatcher, so its handler can touch controls
        /// directly.
        /// </summary>
        DispatcherTimer _tmrReadFreq;
        /// <summary>
        /// Counts ticks since the last StartReadFreqTimer; the timer stops when this reaches five.
        /// </summary>
        int _freqReadCount;

        public ParamRf()
        {
            InitializeComponent();
            // Stores the XAML root grid in the inherited _gridMain field.
            _gridMain = gridMain;
            _tmrReadFreq = new DispatcherTimer();
            _tmrReadFreq.Interval = TimeSpan.FromSeconds(1);
            _tmrReadFreq.Tick += OnTmrReadFreq_Tick;
        }
        protected override void IntilizeControls()
        {
            // The helper is bound to both combos and the group description box; the two
            // SelectionChanged handlers wired below delegate to it.
            _chMemHelper = new ChMemHelper(this, _device, cmbGr, cmbCh, true, txtGrDescr, _transmitter);
            _chMemHelper.ShowGroupDescr = true;
            cmbGr.SelectionChanged += new SelectionChangedEventHandler(_chMemHelper.OnGroupSelectionChanged);
            cmbCh.SelectionChanged += new SelectionChangedEventHandler(_chMemHelper.OnChannelSelectionChanged);

            // The same processor object is also used through IChMemMgr for the channel-memory read
            // state, its RdDone event and ReadChMem.
            IChMemMgr chMemMgr = _proc;

            // Each configured frequency range becomes one range of the up-down control, all
            // stepping by the same PllStep.
            foreach (var range in _proc.Config.Ranges)
            {
                updRxFreq.Ranges.Add(new UnMeasUpDown.NumRange() { Minimum = range.Min, Maximum = range.Max, Step = _proc.Config.PllStep });
            }
            // Values are held in Hz and shown in MHz with three decimals, e.g. 470125000 shows as
            // 470.125 MHz.
            updRxFreq.Divisor = 1000000f;
            updRxFreq.NumDec = 3;
            updRxFreq.TextUnMeas = "MHz";
            updRxFreq.ShowUnMeas = true;

            _chMemHelper.CreateGroupChannels(_transmitter.TunedChannel);

            // Only power-table entries above zero get an item, and each Tag keeps the table index.
            // For data {0, 10, 50}, the items are "10 mW" (Tag 1) and "50 mW" (Tag 2), so item
            // position and table index differ.
            cmbPower.Items.Clear();
            for (int i = 0; i < _proc.PowerTable.Data.Count; i++)
            {
                if (_proc.PowerTable.Data[i] > 0)
                {
                    cmbPower.Items.Add(new ComboBoxItem() { Content = string.Format("{0} mW", _proc.PowerTable.Data[i]), Tag = i });
                }
            }
            // The RF_POWER parameter goes into the combo's Tag; later SetValue, CheckChanged and
            // UpdateParameter calls on cmbPower pass only the combo.
            cmbPower.Tag = _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.RF_POWER];

            DeviceSetting.InitializeComboBox(cmbModBw, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.MOD_BANDW], _proc.DataList.Enums);
            // With IsNewStartTxModeSupported, STARTS_ON_AIR is filled from the data-list enums.
            // Otherwise an on/off combo is used, with the parameter stored in Tag as for cmbPower.
            if (_proc.IsNewStartTxModeSupported)
                DeviceSetting.InitializeComboBox(cmbStartsOnAir, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.STARTS_ON_AIR], _proc.DataList.Enums);
            else
            {
                DeviceSetting.InitializeOnOffComboBox(cmbStartsOnAir);
                cmbStartsOnAir.Tag = _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.STARTS_ON_AIR];
            }

            // While a read is running or not all of ChMem has been read, a read is started and
            // channel browsing and selection are disabled. The handlers added here are removed in
            // DetachEvents.
            if (chMemMgr.Running || !chMemMgr.ChMem.AllRead())
            {
                chMemMgr.RdDone += OnChMem_RdDone;
                _proc.Activity += OnProcessorActivity;

                _chMemHelper.AttachEvents();

                chMemMgr.ReadChMem(true);
                btnViewChMem.IsEnabled = false;
                cmbCh.IsEnabled = false;
                cmbGr.IsEnabled = false;
            }
            // Subscribing before Init means any selection change raised during Init also reaches
            // OnChGrSelectionChanged.
            _chMemHelper.ChGrSelectionChanged += OnChGrSelectionChanged;
            _chMemHelper.Init(_transmitter.TunedChannel);
        }
        public override void AttachEvents()
        {
            base.AttachEvents();
            // Transmitter and processor parameters share one handler, which tells them apart only
            // by ID.
            foreach (var par in _transmitter.Parameters.Values)
                par.PropertyChanged += Parameter_ValueChanged;
            foreach (var par in _proc.Parameters.Values)
                par.PropertyChanged += Parameter_ValueChanged;
        }
        public override void DetachEvents()
        {
            // The processor reference is taken before base.DetachEvents is called, and the RdDone
            // removal goes through this local copy.
            SeldeVo.RPU500.Proc proc = _proc;
            base.DetachEvents();
            ((IChMemMgr)proc).RdDone -= OnChMem_RdDone;
            // Removing handlers that were never added, when no ChMem read was started, has no
            // effect for C# events.
            _proc.Activity -= OnProcessorActivity;
            _chMemHelper.DetachEvents();
            foreach (var par in _proc.Parameters.Values)
                par.PropertyChanged -= Parameter_ValueChanged;
            foreach (var par in _transmitter.Parameters.Values)
                par.PropertyChanged -= Parameter_ValueChanged;
        }
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }
        /// <summary>
        /// UpdateTunedChannel also writes the frequency, so updRxFreq is set twice during a full
        /// refresh.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateTunedFrequency();
            UpdateTunedChannel();
            UpdatePower();
            UpdateModBw();
            UpdateStartsOnAir();
        }
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // PropertyChanged may arrive on another thread; Invoke re-enters this method
            // synchronously on the UI thread, blocking the caller until the controls are updated.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }
            // Only DomainId 0 parameters are handled, and unlisted IDs are ignored. GROUP and
            // CHANNEL both refresh the whole group/channel pair together with the frequency.
            if (sender is Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ: UpdateTunedFrequency(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.GROUP:
                    case SeldeVo.RPU500.DataId.UserBasic.CHANNEL: UpdateTunedChannel(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.RF_POWER: UpdatePower(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.MOD_BANDW: UpdateModBw(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.STARTS_ON_AIR: UpdateStartsOnAir(); break;
                }
            }
        }
        private void OnChMem_RdDone(object sender, ActivityDoneEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { OnChMem_RdDone(sender, e); }));
                return;
            }
            // Re-enables the controls locked in IntilizeControls and reselects the tuned channel
            // now that the lists are filled.
            btnViewChMem.IsEnabled = true;
            cmbCh.IsEnabled = true;
            cmbGr.IsEnabled = true;
            UpdateTunedChannel();
        }

        protected override void EvidenceChanges()
        {
            // Frequency, group and channel are checked against explicit transmitter parameters;
            // the other three combos pass only the control.
            DeviceSetting.CheckChanged(updRxFreq, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ]);
            DeviceSetting.CheckChanged(cmbGr, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.GROUP]);
            DeviceSetting.CheckChanged(cmbCh, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.CHANNEL]);
            DeviceSetting.CheckChanged(cmbPower);
            DeviceSetting.CheckChanged(cmbModBw);
            DeviceSetting.CheckChanged(cmbStartsOnAir);
        }
        void ControlFrequencyRange()
        {
        }
        private void OnChGrSelectionChanged(object sender, EventArgs e)
        {
            // A zero SelectetFreq leaves the shown frequency untouched. The frequency is editable,
            // with its buttons, only when the helper reports the selection as editable.
            if (_chMemHelper.SelectetFreq != 0)
                updRxFreq.Value = _chMemHelper.SelectetFreq;
            updRxFreq.IsEnabled = updRxFreq.ShowButtons = _chMemHelper.IsSelectedGrChEditable;
        }
        private void OnFreqValueChanged(object sender, RoutedEventArgs e)
        {
        }
        private void UpdateTunedFrequency()
        {
            DeviceSetting.SetValue(updRxFreq, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ]);
        }
        private void UpdateTunedChannel()
        {
            DeviceSetting.SetValue(updRxFreq, _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ]);
            // For the sync group the channel combo is cleared and disabled instead of selected.
            _chMemHelper.SetGroupChannel(cmbGr, _transmitter.TunedChannel.Group);
            if(_transmitter.TunedChannel.Group != _proc.SyncGroup)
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
        private void UpdateGrDescr()
        {
            // With no group selected (-1), the description keeps its old text. The sync group gets
            // a fixed label, and other groups use their ChMem description.
            int group = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
            if (group >= 0)
            {
                txtGrDescr.Text = (group == _proc.SyncGroup) ? "SYNC group" : _proc.ChMem.Groups[group].Descr;
            }
        }
        private void UpdatePower()
        {
            DeviceSetting.SetValue(cmbPower);
        }
        private void UpdateModBw()
        {
            DeviceSetting.SetValue(cmbModBw);
        }
        private void UpdateStartsOnAir()
        {
            DeviceSetting.SetValue(cmbStartsOnAir);
        }
        public override bool Apply()
        {
            bool applied = true;
            bool changed = false;
            bool requestfreq = false;
            // The frequency is saved before any channel change, and its result seeds changed.
            changed = SaveFrequency();

            // -1 means nothing is selected in that combo.
            int newGroup = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
            int newChannel = _chMemHelper.GetSelGroupChannel(cmbCh, -1);

            // Tuning is attempted only when a selected group or channel differs from the tuned
            // one.
            if ((newGroup != -1 && newGroup != _transmitter.TunedChannel.Group) || (newChannel != -1 && newChannel != _transmitter.TunedChannel.Channel))
            {
                // Without a selected channel nothing is tuned.
                if (newChannel == -1)
                    goto EXIT;
                // Hidden checks are skipped for the sync group. Each failure warns and jumps to
                // EXIT, skipping the tune while still applying power, bandwidth and starts-on-air.
                if (newGroup != _proc.SyncGroup)
                {
                    if (_proc.ChMem.Groups[newGroup].IsHidden)
                    {
                        string warnStr = "Selected group is hidden.\n";
                        warnStr += "Please select another one";
                        MyMessageBox.Show(this, warnStr, MessageBoxButton.OK, MessageBoxImage.Warning);
                        goto EXIT;
                    }
                    if (_proc.ChMem.Groups[newGroup].Channels[newChannel].IsHidden)
                    {
                        string warnStr = "Selected channel is hidden.\n";
                        warnStr += "Please select another one";
                        MyMessageBox.Show(this, warnStr, MessageBoxButton.OK, MessageBoxImage.Warning);
                        goto EXIT;
                    }
                }

                // A channel whose frequency has zero maximum power in the loaded power profile is
                // refused before any tune command.
                int freqHz = _proc.ChMem.Groups[newGroup].Channels[newChannel].Freq;
                if (!IsFrequencyAlloweByPwrProfile(freqHz))
                {
                    string warnStr = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(freqHz, 3));
                    warnStr += Environment.NewLine;
                    warnStr += "Channel can not be loaded.";
                    MyMessageBox.Show(this, warnStr, MessageBoxButton.OK, MessageBoxImage.Warning);
                    goto EXIT;
                }
                try
                {
                    // After a frequency save the method waits two seconds, then rereads the
                    // channel frequency, since the save may have just changed it.
                    if (changed)
                        System.Threading.Thread.Sleep(2000);
                    freqHz = _proc.ChMem.Groups[newGroup].Channels[newChannel].Freq;
                    if (_transmitter.CanFreqBeTuned(freqHz))
                    {
                        _transmitter.SendCmd_WriteTuneCh(newGroup, newChannel);
                        // applied is true at this point, so sending the tune marks changed.
                        changed |= applied;
                    }
                    else
                    {
                        ShowTuneNotAllowedError(freqHz);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and handled, then execution continues to the parameter
                    // writes below.
                    Log.WriteStringToLog(e, "Apply");
                    ExceptionHandler.Handle(e, true);
                }
            }
            // This line is reached when no check jumped to EXIT, whether or not the channel
            // changed, so polling follows what SaveFrequency or the tune reported.
            requestfreq = changed;
        EXIT:
            changed |= UpdateParameter(cmbPower);
            changed |= UpdateParameter(cmbModBw);
            changed |= UpdateParameter(cmbStartsOnAir);
            if (requestfreq)
                StartReadFreqTimer();
            return changed;
        }
        void StartReadFreqTimer()
        {
            // Resetting the count gives each Apply a full five reads.
            _freqReadCount = 0;
            _tmrReadFreq.Start();
        }
        private void OnTmrReadFreq_Tick(object sender, EventArgs e)
        {
            // Each tick asks the device for TUNED_FREQ; after five ticks, about five seconds, the
            // timer stops.
            _proc.SendCmd_DataListReadData(_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ]);
            if (++_freqReadCount == 5)
            {
                _tmrReadFreq.Stop();
            }
        }
        private void BtnSaveFrequency_Click(object sender, RoutedEventArgs e)
        {
            // The result is ignored; SaveFrequency shows its own warnings.
            SaveFrequency();
        }
        private bool SaveFrequency()
        {
            // The control value is in Hz and is truncated to int.
            int newFreq = (int)updRxFreq.Value;
            int group = _chMemHelper.GetSelGroupChannel(cmbGr, -1);
            int channel = _chMemHelper.GetSelGroupChannel(cmbCh, -1);
            // Nothing is saved when the shown frequency equals the selected channel's stored one,
            // e.g. 470125000 shown on a channel stored at 470125000.
            if (group != -1 && channel != -1 && newFreq == _proc.ChMem.Groups[group].Channels[channel].Freq)
                return false;
            // A frequency the transmitter refuses is reported with the receiver-related message,
            // and nothing is saved.
            if (!_transmitter.CanFreqBeTuned(newFreq))
            {
                ShowTuneNotAllowedError(newFreq);
                return false;
            }
            // The helper gets the power-profile check and its error display as callbacks, and
            // returns whether it saved.
            if (_chMemHelper.SaveFreqOnCurrentChannel(this, null, newFreq, IsFrequencyAlloweByPwrProfile, ShowFreqProfileError))
            {
                // The saved channel is retuned only when it is outside the sync group and both its
                // group and channel are visible.
                if(group != -1 && channel != -1 && group != _proc.SyncGroup 
                    && !_proc.ChMem.Groups[group].IsHidden && !_proc.ChMem.Groups[group].Channels[channel].IsHidden)
                {
                    if (_transmitter.CanFreqBeTuned(newFreq))
                    {
                        _transmitter.SendCmd_WriteTuneCh(group, channel);
                    }
                    else
                    {
                        ShowTuneNotAllowedError(newFreq);
                    }
                }
                // After a short pause, one read of TUNED_FREQ refreshes the display; the method
                // then returns true even if no tune was sent.
                System.Threading.Thread.Sleep(500);
                _proc.SendCmd_DataListReadData(_transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.TUNED_FREQ]);
                return true;
            }
            return false;
        }
        bool IsFrequencyAlloweByPwrProfile(int freqHz)
        {
            // A negative profile index means no profile is loaded, so every frequency is allowed.
            // Otherwise, with index 2 and a maximum power of 0 at the frequency, the frequency is
            // refused.
            int prfIdx = _transmitter.Parameters[SeldeVo.RPU500.DataId.UserBasic.LOADED_PWR_PROFILE].GetIntValue();
            return prfIdx >= 0 ? _proc.PwrProfiles[prfIdx].GetMaxPowerOnFreq(freqHz) > 0 : true;
        }
        void ShowFreqProfileError(int freqHz)
        {
            // Message for the save path; Apply builds its own text for refused channels.
            string str = string.Format("Frequency {0:F3} MHz not allowed by current power profile.", DataConverter.FreqHzToMHz(freqHz, 3));
            str += Environment.NewLine;
            str += "Frequency can not be saved.";
            MyMessageBox.Show(this, str, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        void ShowTuneNotAllowedError(int freqHz)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Explains the refusal with the receiver's tuned frequency and the lowest transmitter
            // frequency _proc derives from it, both in MHz with three decimals.
            sb.AppendLine(string.Format("Frequency {0:F3}MHz can not be tuned due to frequency tuned on Receiver ({1:F3}MHz).", DataConverter.FreqHzToMHz(freqHz, 3), DataConverter.FreqHzToMHz(_proc.Receiver.TunedFreq.FreqHz, 3)));
            sb.AppendLine(string.Format("The transmitter can be tuned to frequencies higher than {0:F3}MHz.", DataConverter.FreqHzToMHz(_proc.GetTransmitterLowerTunableFreq(_proc.Receiver.TunedFreq.FreqHz), 3)));
            MyMessageBox.Show(sb.ToString(), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
