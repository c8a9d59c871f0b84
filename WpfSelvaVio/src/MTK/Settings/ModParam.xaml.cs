/*
 * Shows and edits the operating-mode parameters of a transmitter: mono/stereo, compander, FM peak
 * deviation, pre-emphasis, high-pass and low-pass filter, TSQ deviation and TSQ frequency.
 * UpdateModeParams rebuilds each control's choices or numeric ranges from the selected mode's
 * definitions in _proc.Modes. It then loads the live values from _tx.OpModeData and switches each
 * control between an editable form and a read-only text block. Device notifications reach
 * _OnDeviceDataChanged, which refreshes the mode view, the preset lock indicators or the
 * master-enabled controls. EvidenceChanges and Apply act only in master mode: one marks controls
 * that differ from the device, the other sends a command for each editable parameter it handles
 * whose selection differs.
 */
using MahApps.Metro.Controls;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MTK952;
using SeldeVo.MTK952.Mode;
using Preset = SeldeVo.MTK952.Preset;
using Norberio.Protocol;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.MTK.Settings
{
    public partial class ModParam : MTKDeviceSettings
    {
        public ModParam()
        {
            InitializeComponent();

            // Runs after InitializeComponent because gridMain, the named XAML element, is only
            // assigned there; storing it earlier would put null into the base-class field
            // _gridMain.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Link master-slave controls
            AddMasterEnabledControl(cmbMonoStero);
            // Every setting control is registered here, so that UpdateMasterEnabledControls can
            // later act on the whole group when a MASTER_SLAVE notification arrives.
            AddMasterEnabledControl(cmbCompander);
            AddMasterEnabledControl(cmbPre);
            AddMasterEnabledControl(updFmPeakDev);
            AddMasterEnabledControl(updTsqFreq);
            AddMasterEnabledControl(cmbHpFilt);
            AddMasterEnabledControl(cmbLpFilt);
            AddMasterEnabledControl(cmbTsqDev);

            // Mono/Stereo
            cmbMonoStero.Items.Add(new ComboBoxItem() { Content = "Stereo", Tag = false });
            // These items are added once, not in UpdateModeParams, because the two choices do not
            // depend on the mode; the bool Tag pairs with the (bool)Mono.Value that
            // UpdateModeParams and EvidenceChanges pass for this combo.
            cmbMonoStero.Items.Add(new ComboBoxItem() { Content = "Mono", Tag = true });

            // Lock control messages
            UpdatePresetLoaded();
        }

        protected override void UpdateParameters()
        {
            // A full refresh always uses the mode the transmitter currently has selected, the same
            // one used when a MODE_CTRL notification arrives.
            UpdateModeParams(_tx.SelectedMode);
        }

        private void UpdatePresetLoaded()
        {
            // Each lock indicator is paired with its preset load-lock flag and the controls it
            // covers; the mode lock is given no control, and pre-emphasis is given both its combo
            // and its numeric box because either may be the visible editor.
            UpdatePresetLockParameter(lockMode, Preset.LoadLockParam.Mode);
            UpdatePresetLockParameter(lockCompander, Preset.LoadLockParam.ModeCompander, cmbCompander);
            UpdatePresetLockParameter(lockFmPeakDev, Preset.LoadLockParam.ModeFmPeakDev, updFmPeakDev);
            UpdatePresetLockParameter(lockPre, Preset.LoadLockParam.ModePre, cmbPre, updPre);
            UpdatePresetLockParameter(lockHpFilt, Preset.LoadLockParam.ModeHPF, cmbHpFilt);
            UpdatePresetLockParameter(lockLpFilt, Preset.LoadLockParam.ModeLPF, cmbLpFilt);
            UpdatePresetLockParameter(lockTsqDev, Preset.LoadLockParam.ModeTsqDev, cmbTsqDev);
            UpdatePresetLockParameter(lockTsqFreq, Preset.LoadLockParam.ModeTsq, updTsqFreq);
        }

        protected override void _OnDeviceDataChanged(Msg.DataChangedEventArgs e)
        {
            // Only the three command types below cause a refresh, and MODE and PRESET further
            // filter on their subcommand; any other notification is ignored by this page.
            switch ((NETv2Msg.Cmd)e.Command)
            {
                case NETv2Msg.Cmd.MODE:
                    if (e.SubCommand == (byte)NETv2Msg.SubCmd.MODE_CTRL)
                    {
                        // Values and choices are reloaded before the lock indicators, so both
                        // reflect the mode the device has just reported.
                        UpdateModeParams(_tx.SelectedMode);
                        UpdatePresetLoaded();
                    }
                    break;

                case NETv2Msg.Cmd.PRESET:
                    if (e.SubCommand == (byte)NETv2Msg.SubCmd.PRESET_LOAD)
                        UpdatePresetLoaded();
                    break;

                case NETv2Msg.Cmd.MASTER_SLAVE:
                    UpdateMasterEnabledControls();
                    break;
            }
        }

        protected override void EvidenceChanges()
        {
            // Outside master mode nothing on this page is compared, but the base implementation
            // still runs below.
            if (_tx.IsMasterMode)
            {
                DeviceSetting.CheckChanged(cmbMonoStero, (bool)_tx.OpModeData.Mono.Value);
                DeviceSetting.CheckChanged(cmbCompander, (int)_tx.OpModeData.Compander.Value);
                DeviceSetting.CheckChanged(updFmPeakDev, Convert.ToDouble(_tx.OpModeData.PeakDev.Value));
                // Pre-emphasis has two possible editors: when the numeric box is shown its value
                // is compared; when it is hidden, the combo is compared against 0 only if the
                // device reports 0, and otherwise no comparison is made.
                if (updPre.IsVisible)
                {
                    DeviceSetting.CheckChanged(updPre, Convert.ToDouble(_tx.OpModeData.Preemphasis.Value));
                }
                else if (Convert.ToDouble(_tx.OpModeData.Preemphasis.Value) == 0.0)
                {
                    DeviceSetting.CheckChanged(cmbPre, 0);
                }
                DeviceSetting.CheckChanged(cmbHpFilt, Convert.ToInt32(_tx.OpModeData.HPF.Value));
                DeviceSetting.CheckChanged(cmbLpFilt, Convert.ToInt32(_tx.OpModeData.LPF.Value));
                DeviceSetting.CheckChanged(cmbTsqDev, Convert.ToInt32(_tx.OpModeData.TsqDev.Value));
                DeviceSetting.CheckChanged(updTsqFreq, Convert.ToDouble(_tx.OpModeData.Tsq.Value));
            }

            base.EvidenceChanges();
        }

        private void OnCmbLinkedToUpDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo's Tag is expected to hold the numeric box it controls, set in the XAML; a
            // Tag of some other type is silently ignored, while a missing Tag raises an assertion.
            ComboBox control = sender as ComboBox;
            if (control.Tag != null)
            {
                AdvancedNumericUpDown updControl = control.Tag as AdvancedNumericUpDown;
                if (updControl != null)
                {
                    ShowUpDownOnComboSelection(control, updControl);
                }
            }
            else
            {
                ExceptionHandler.Assert(false, "Missing NumericUpDown reference in combo box Tag");
            }
        }

        private void ShowUpDownOnComboSelection(ComboBox cmb, AdvancedNumericUpDown upd)
        {
            // Index 0 hides the numeric box and any other index shows it; for pre-emphasis, index
            // 0 is the first range from InitializeComboNumeric, which becomes Bypass when its
            // value is 0, so choosing a range entry reveals the box for typing the value.
            upd.Visibility = cmb.SelectedIndex == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateModeParams(Mode.CodeId Modecode)
        {
            // An unknown mode code returns at once and leaves every control with its previous
            // content.
            if (!_proc.Modes.Data.ContainsKey(Modecode))
                return;

            Mode mode = _proc.Modes.Data[Modecode];

            // Mode name

            try
            {
                // Each parameter below sits in its own try block, so a failure in one section is
                // logged and the remaining sections still update.
                txtMode.Text = ((SeldeVo.Name)mode.Params[Param.Index.NAME].Value).Value;
                txtModeMod.Visibility = _tx.Status.IsModeModified ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode name");
            }

            // Mono/Stereo

            try
            {
                Param.Index iParam;
                iParam = Param.Index.MONO;
                var itemRef = mode.Params[iParam];

                DeviceSetting.SetValue(cmbMonoStero, (bool)_tx.OpModeData.Mono.Value);
                UpdateControlVisibility(txtMonoStereo, cmbMonoStero, _tx.OpModeData.Mono.IsEditable);
                // The separate "modified" marker shows only when the device flags this parameter
                // as changed from the mode's stored value.
                txtMonoStereoMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode mode/stereo");
            }

            // Compander

            try
            {
                Param.Index iParam;
                iParam = Param.Index.COMPANDER;

                // Choices are rebuilt on every refresh because the allowed values come from the
                // current mode; when the mode has no ValuesTable, its single stored value becomes
                // the only choice.
                cmbCompander.Items.Clear();
                if (mode.Params[iParam].ValuesTable != null)
                {
                    foreach (NR item in (object[])mode.Params[iParam].ValuesTable)
                    {
                        // The Tag keeps the enum as an int; Apply casts it back to NR before
                        // comparing and sending.
                        cmbCompander.Items.Add(new ComboBoxItem() { Content = WDevice.GetNrName(item), Tag = (int)item });
                    }
                }
                else
                {
                    NR item = (NR)mode.Params[iParam].Value;
                    cmbCompander.Items.Add(new ComboBoxItem() { Content = WDevice.GetNrName(item), Tag = (int)item });
                }

                DeviceSetting.SetValue(cmbCompander, (int)_tx.OpModeData.Compander.Value);
                UpdateControlVisibility(txtCompander, cmbCompander, _tx.OpModeData.Compander.IsEditable);
                txtCompanderMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode compander");
            }

            // FM peak dev

            try
            {
                Param.Index iParam;
                iParam = Param.Index.PEAK_DEV;

                // One range step is created per mode range; the minimum is taken from the first
                // range and the maximum from the last, which relies on the ranges being in
                // ascending order. For ranges 0..75 and 75..100 the limits become 0 and 100. With
                // no ranges, RangeSteps[0] throws and the section goes to the catch.
                updFmPeakDev.RangeSteps.Clear();
                foreach (var r in mode.Params[iParam].Ranges)
                {
                    updFmPeakDev.RangeSteps.Add(new NumericUpDownRangeStep
                    {
                        Min = Convert.ToDouble(r.Min),
                        Max = Convert.ToDouble(r.Max),
                        Step = Convert.ToDouble(r.Step)
                    });
                }
                updFmPeakDev.Minimum = updFmPeakDev.RangeSteps[0].Min;
                updFmPeakDev.Maximum = updFmPeakDev.RangeSteps[updFmPeakDev.RangeSteps.Count - 1].Max;

                DeviceSetting.SetValue(updFmPeakDev, Convert.ToDouble(_tx.OpModeData.PeakDev.Value));
                UpdateControlVisibility(txtFmPeakDev, updFmPeakDev, _tx.OpModeData.PeakDev.IsEditable);
                txtFmPeakDevMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode FM peak deviation");
            }

            // PRE

            try
            {
                Param.Index iParam;
                iParam = Param.Index.PRE_EMPHASIS;

                // InitializeComboNumeric adds exactly one combo item and one numeric range step
                // per range, in the same order, so the item at index 0 corresponds to the first
                // range.
                InitializeComboNumeric(mode.Params[iParam].Ranges, cmbPre, updPre, "us");
                ComboBoxItem cmbI = (ComboBoxItem)cmbPre.Items[0];
                // A first entry whose value is 0 is relabelled, so a zero pre-emphasis shows as
                // Bypass rather than as a number.
                if (Convert.ToInt32(cmbI.Tag) == 0)
                {
                    cmbI.Content = "Bypass";
                }

                double value = Convert.ToDouble(_tx.OpModeData.Preemphasis.Value);
                // The combo picks index 0 when the value equals the first item's Tag, otherwise
                // the last item. For items Bypass(0) and a 50..75 range, a value of 50 selects the
                // range entry, and the numeric box below receives 50.
                SelectComboBoxItem(cmbPre, value);
                DeviceSetting.SetValue(updPre, value);
                // The combo is visible only when the parameter is editable and has at least one
                // entry; when it is editable, the numeric box then follows the combo selection.
                cmbPre.Visibility = _tx.OpModeData.Preemphasis.IsEditable && cmbPre.Items.Count >= 1 ? Visibility.Visible : Visibility.Collapsed;
                if (_tx.OpModeData.Preemphasis.IsEditable)
                {
                    ShowUpDownOnComboSelection(cmbPre, updPre);
                }
                else
                {
                    updPre.Visibility = Visibility.Collapsed;
                }
                // The read-only text is taken from whichever editor is currently shown: the
                // numeric box when a range entry is selected, otherwise the combo.
                if (updPre.Visibility == Visibility.Visible)
                {
                    UpdateControlVisibility(txtPre, updPre, _tx.OpModeData.Preemphasis.IsEditable);
                }
                else
                {
                    UpdateControlVisibility(txtPre, cmbPre, _tx.OpModeData.Preemphasis.IsEditable);
                }
                txtPreMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode Pre emphasis");
            }

            // HP filter

            try
            {
                Param.Index iParam;
                iParam = Param.Index.HP_FILTER;

                cmbHpFilt.Items.Clear();
                if (mode.Params[iParam].ValuesTable != null)
                {
                    foreach (int item in (object[])mode.Params[iParam].ValuesTable)
                    {
                        cmbHpFilt.Items.Add(new ComboBoxItem() { Content = Formatter.FreqHz(item, true), Tag = item });
                    }
                }
                else
                {
                    int item = Convert.ToInt32(mode.Params[iParam].Value);
                    cmbHpFilt.Items.Add(new ComboBoxItem() { Content = Formatter.FreqHz(item, true), Tag = item });
                }
                // Items[0] always exists here because one of the two branches above adds at least
                // one item, unless ValuesTable is empty, in which case the index throws and is
                // logged.
                ComboBoxItem cmbI = (ComboBoxItem)cmbHpFilt.Items[0];
                if (Convert.ToInt32(cmbI.Tag) == 0)
                {
                    cmbI.Content = "Flat";
                }

                DeviceSetting.SetValue(cmbHpFilt, Convert.ToInt32(_tx.OpModeData.HPF.Value));
                UpdateControlVisibility(txtHpFilt, cmbHpFilt, _tx.OpModeData.HPF.IsEditable);
                txtHpFiltMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode HP filter");
            }

            // LP filter

            try
            {
                Param.Index iParam;
                iParam = Param.Index.LP_FILTER;

                cmbLpFilt.Items.Clear();
                if (mode.Params[iParam].ValuesTable != null)
                {
                    foreach (int item in (object[])mode.Params[iParam].ValuesTable)
                    {
                        // Low-pass items use LpFreqComboItem rather than Formatter.FreqHz, so
                        // their labels are shown in KHz.
                        cmbLpFilt.Items.Add(new ComboBoxItem() { Content = LpFreqComboItem(item), Tag = item });
                    }
                }
                else
                {
                    int item = Convert.ToInt32(mode.Params[iParam].Value);
                    cmbLpFilt.Items.Add(new ComboBoxItem() { Content = LpFreqComboItem(item), Tag = item });
                }

                DeviceSetting.SetValue(cmbLpFilt, Convert.ToInt32(_tx.OpModeData.LPF.Value));
                UpdateControlVisibility(txtLpFilt, cmbLpFilt, _tx.OpModeData.LPF.IsEditable);
                txtLpFiltMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode LP filter");
            }

            // TSQ deviation

            try
            {
                Param.Index iParam;
                iParam = Param.Index.TSQ_DEV;

                cmbTsqDev.Items.Clear();
                // Choices are built only when the mode defines exactly one range, as two entries:
                // its minimum and its maximum. With any other count the combo stays empty,
                // Items[0] below throws, and the section goes to the catch.
                if (mode.Params[iParam].Ranges.Count == 1)
                {
                    var range = mode.Params[iParam].Ranges[0];
                    int item = Convert.ToInt32(range.Min);
                    cmbTsqDev.Items.Add(new ComboBoxItem() { Content = Formatter.FreqHz(item, true), Tag = item });
                    item = Convert.ToInt32(range.Max);
                    cmbTsqDev.Items.Add(new ComboBoxItem() { Content = Formatter.FreqHz(item, true), Tag = item });
                }
                ComboBoxItem cmbI = (ComboBoxItem)cmbTsqDev.Items[0];
                // A zero minimum is shown as OFF, so a 0..N range offers OFF and N.
                if (Convert.ToInt32(cmbI.Tag) == 0)
                {
                    cmbI.Content = "OFF";
                }

                DeviceSetting.SetValue(cmbTsqDev, Convert.ToInt32(_tx.OpModeData.TsqDev.Value));
                UpdateControlVisibility(txtTsqDev, cmbTsqDev, _tx.OpModeData.TsqDev.IsEditable);
                txtTsqDevMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode TSQ deviation");
            }

            // TSQ freq

            try
            {
                Param.Index iParam;
                iParam = Param.Index.TSQ;

                updTsqFreq.RangeSteps.Clear();
                foreach (var r in mode.Params[iParam].Ranges)
                {
                    updTsqFreq.RangeSteps.Add(new NumericUpDownRangeStep
                    {
                        Min = Convert.ToDouble(r.Min),
                        Max = Convert.ToDouble(r.Max),
                        Step = Convert.ToDouble(r.Step)
                    });
                    // Display precision is set only when the range step is boxed as a double. It
                    // is the floor of log10(1/step), clamped at 0: a step of 0.1 gives 1 decimal,
                    // 0.01 gives 2, and 0.25 or 5 gives 0.
                    if (r.Step is double)
                    {
                        var step = (double)r.Step;
                        if (step > 0)
                        {
                            updTsqFreq.RangeSteps[updTsqFreq.RangeSteps.Count - 1].DecimalPlaces = (int)Math.Max(0, Math.Log10(1 / step));
                        }
                    }
                }
                updTsqFreq.Minimum = updTsqFreq.RangeSteps[0].Min;
                updTsqFreq.Maximum = updTsqFreq.RangeSteps[updTsqFreq.RangeSteps.Count - 1].Max;

                double value = Convert.ToDouble(_tx.OpModeData.Tsq.Value);
                DeviceSetting.SetValue(updTsqFreq, value);
                // The box is made visible first, and the next call collapses it again if the
                // parameter is not editable.
                updTsqFreq.Visibility = Visibility.Visible;
                UpdateControlVisibility(txtTsqFreq, updTsqFreq, _tx.OpModeData.Tsq.IsEditable);
                txtTsqFreqMod.Visibility = _tx.OpModeData.Modified[iParam] ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                global::Log.Core.LogWrapper.LogMessage(LogEventLevel.Error, global::Log.Core.LogDomains.ID.Devices, global::Log.Core.LogEvents.Devices.SETTINGS, ex, "Error updating mode TSQ frequency");
            }
        }

        private string LpFreqComboItem(int freq)
        {
            // The one value 15001 gets a fixed label; any other value is converted with
            // DataConverter.FreqHzToKHz to zero decimals and shown with a KHz suffix.
            if (freq == 15001)
                return "15 KHz L.L.";
            return string.Format("{0:F0} KHz", DataConverter.FreqHzToKHz(freq, 0));
        }

        /// <summary>
        /// Clears and refills both controls so that combo index i and range step i always refer to
        /// the same range. A single-point range becomes a combo item whose Content and Tag are that
        /// number. A spanning range becomes a "min : max unit" item tagged -1, meaning the value
        /// must be typed in the numeric box.
        /// </summary>
        public static void InitializeComboNumeric(List<Param.Range> ranges, ComboBox cmb, AdvancedNumericUpDown upd, string unit)
        {
            cmb.Items.Clear();
            upd.RangeSteps.Clear();
            foreach (var r in ranges)
            {
                double iMin = Convert.ToDouble(r.Min);
                double iMax = Convert.ToDouble(r.Max);
                if (iMin == iMax)
                {
                    cmb.Items.Add(new ComboBoxItem() { Content = iMin, Tag = iMin });
                    double iStep = Convert.ToDouble(r.Step);
                    upd.RangeSteps.Add(new NumericUpDownRangeStep { Min = iMin, Max = iMax, Step = iStep }); // As reserve
                }
                else
                {
                    double iStep = Convert.ToDouble(r.Step);
                    upd.RangeSteps.Add(new NumericUpDownRangeStep { Min = iMin, Max = iMax, Step = iStep });
                    // Hz labels are switched to KHz, converted to three decimals, only when both
                    // bounds are at least 10000; the range step added above keeps the raw Hz
                    // values.
                    if (unit == "Hz" && iMin >= 10000 && iMax >= 10000)
                    {
                        iMin = iMin.FreqHzToKHz(3);
                        iMax = iMax.FreqHzToKHz(3);
                        unit = "KHz";
                    }
                    cmb.Items.Add(new ComboBoxItem() { Content = string.Format("{0} : {1} {2}", iMin, iMax, unit), Tag = -1 });
                }
            }
        }

        /// <summary>
        /// A non-editable combo is replaced by its text block showing the selected item's Content;
        /// when nothing is selected, the text block keeps whatever text it had before.
        /// </summary>
        private void UpdateControlVisibility(TextBlock txt, ComboBox control, bool isEditable)
        {
            if (isEditable)
            {
                control.Visibility = Visibility.Visible;
                txt.Visibility = Visibility.Collapsed;
            }
            else
            {
                control.Visibility = Visibility.Collapsed;
                txt.Visibility = Visibility.Visible;
                if (control.SelectedItem != null)
                {
                    txt.Text = ((ComboBoxItem)control.SelectedItem).Content.ToString();
                }
            }
        }

        /// <summary>
        /// A non-editable numeric box is replaced by its text block. The value is formatted with
        /// the box's StringFormat after removing the XAML "{}" escape, so "{}{0:F1} us" becomes
        /// "{0:F1} us". A NaN value shows as empty text.
        /// </summary>
        private void UpdateControlVisibility(TextBlock txt, AdvancedNumericUpDown control, bool isEditable)
        {
            if (isEditable)
            {
                control.Visibility = Visibility.Visible;
                txt.Visibility = Visibility.Collapsed;
            }
            else
            {
                control.Visibility = Visibility.Collapsed;
                txt.Visibility = Visibility.Visible;
                if (!double.IsNaN(control.Value))
                    txt.Text = string.Format(control.StringFormat.Replace("{}", ""), control.Value);
                else
                    txt.Text = string.Empty;
            }
        }

        private void SelectComboBoxItem(ComboBox cmb, double value)
        {
            // In the case where the value is 0, if 0 belongs to the normal range, there is the first item selected
            // otherwise, there is the last item selected
            int iSel = 0;
            // Only the first item's Tag is compared. With zero or one item, or a null Tag, index 0
            // is chosen; any value other than the first Tag selects the last item.
            if (cmb.Items.Count > 1)
            {
                ComboBoxItem item = (ComboBoxItem)cmb.Items[0];
                if (item.Tag != null && Convert.ToDouble(item.Tag) != value)
                {
                    iSel = cmb.Items.Count - 1;
                }
            }
            cmb.SelectedIndex = iSel;
        }

        /// <summary>
        /// Returns true if at least one command was sent. Nothing is sent outside master mode, and
        /// read-only parameters are skipped. Mono/stereo is not among the parameters handled here.
        /// </summary>
        public override bool Apply()
        {
            bool hasChanged = false;
            if (_tx.IsMasterMode)
            {
                Param par;
                par = _tx.OpModeData.Compander;
                if (par.IsEditable)
                {
                    try
                    {
                        // The combo Tag was stored as an int, and it is cast to NR for the
                        // comparison with the device value and for the command.
                        NR iTarget = (NR)((ComboBoxItem)cmbCompander.SelectedItem).Tag;
                        if (iTarget != (NR)par.Value)
                        {
                            _tx.SendCmd_ModeCtrlCompander(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Each parameter has its own try block, so a failure is logged and
                        // reported in a message box with the exception text, and the remaining
                        // parameters are still applied.
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing compander mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.PeakDev;
                if (par.IsEditable)
                {
                    try
                    {
                        // Convert.ToInt32 rounds halves to even, so 74.5 is sent as 74 and 75.5 as
                        // 76; the device value is rounded the same way before the two are
                        // compared.
                        int iTarget = Convert.ToInt32(updFmPeakDev.Value);
                        if (iTarget != Convert.ToInt32(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlPeakDev(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing FM peak deviation mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.Preemphasis;
                if (par.IsEditable)
                {
                    try
                    {
                        int iTarget;
                        // Selecting the first combo entry always sends 0, whatever the numeric box
                        // holds; any other entry sends the box value rounded to an int.
                        if (cmbPre.SelectedIndex == 0)
                        {
                            iTarget = 0;
                        }
                        else
                        {
                            iTarget = Convert.ToInt32(updPre.Value);
                        }
                        if (iTarget != Convert.ToInt32(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlPreemphasis(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing pre emphasis mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.HPF;
                if (par.IsEditable)
                {
                    try
                    {
                        // The Tag is unboxed directly as int, which matches the int tags built for
                        // the high-pass filter combo in UpdateModeParams.
                        int iTarget = (int)((ComboBoxItem)cmbHpFilt.SelectedItem).Tag;
                        if (iTarget != Convert.ToInt32(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlHpFilter(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing HP filter mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.LPF;
                if (par.IsEditable)
                {
                    try
                    {
                        int iTarget = (int)((ComboBoxItem)cmbLpFilt.SelectedItem).Tag;
                        if (iTarget != Convert.ToInt32(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlLpFilter(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing LP filter mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.TsqDev;
                if (par.IsEditable)
                {
                    try
                    {
                        // TSQ deviation tags are the int minimum and maximum of the mode's single
                        // range, so an OFF entry sends 0.
                        int iTarget = (int)((ComboBoxItem)cmbTsqDev.SelectedItem).Tag;
                        if (iTarget != Convert.ToInt32(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlTsqDev(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing TSQ deviation mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                par = _tx.OpModeData.Tsq;
                if (par.IsEditable)
                {
                    try
                    {
                        // TSQ frequency is compared and sent as a double without rounding, because
                        // its steps can be fractional.
                        double iTarget = Convert.ToDouble(updTsqFreq.Value);
                        if (iTarget != Convert.ToDouble(par.Value))
                        {
                            _tx.SendCmd_ModeCtrlTsqFreq(iTarget);
                            hasChanged = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteStringToLog(ex, "Apply");
                        string msg = "Error writing TSQ frequency mode:\n";
                        msg += ex.Message;
                        MyMessageBox.Show(this, msg, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return hasChanged;
        }
    }
}
