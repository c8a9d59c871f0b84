/*
 * Edits two output selections, base1 and top, each driven by three processor parameters: one that
 * chooses between the combo and a text field (534 / 536), one that enables the combo (537 / 539)
 * and a bitmask of allowed options (540 / 542). The combos list only those entries of enum table
 * 22 whose bit is set in the mask. A change of parameter 26 or 28 only sends read requests for all
 * six parameters, while changes to the six themselves rebuild and refresh the affected combo.
 * Apply writes a combo back only while its visibility parameter is true.
 */
using MahApps.Metro.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SeldeVo.DataList;
using SeldeVo;

using SeldeVo.MCR54_Dual;
using static Wpf_SelvaVio.Plugin.DeviceSetting;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
	/// <summary>
	/// Interaktionslogik für ParamAudioAdvance.xaml
	/// </summary>
	public partial class ParamAudioAdvance : MCR54DualDeviceSettings
    {
        public ParamAudioAdvance()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        #region Parameter+Events

        protected override void IntilizeControls()
        {            
            // Parameter 527 only fills the label text here and is not watched for later changes.
            SetValue(lblBaseName, _proc.Parameters[527]);

            // Parameter 26 is stored in the Tag before the visibility decision, so the combo
            // carries it even when hidden.
            cmbBase1.Tag = _proc.Parameters[26];
            // When 534 is false, the combo is left unfilled and the text field is shown instead.
            if (_proc.Parameters[534].GetBoolValue())
            {
                InitBase1();
            }
            else
            {
                cmbBase1.Visibility = Visibility.Collapsed;
                txtBase1.Visibility = Visibility.Visible;
            }

            cmbTop.Tag = _proc.Parameters[28];
            if (_proc.Parameters[536].GetBoolValue())
            {
                InitTop();
            }
            else
            {
                cmbTop.Visibility = Visibility.Collapsed;
                txtTop.Visibility = Visibility.Visible;
            }
        }

        private void InitBase1()
        {
            // Visibility is recomputed because this method also runs from the change handler,
            // where 534 may have flipped either way.
            bool visible = _proc.Parameters[534].GetBoolValue();
            cmbBase1.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            txtBase1.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
            InitOutSelectionComboBox(cmbBase1, _proc.Parameters[534], _proc.Parameters[537], _proc.Parameters[540]);
        }

        private void InitTop()
        {
            bool visible = _proc.Parameters[536].GetBoolValue();
            cmbTop.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            txtTop.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
            InitOutSelectionComboBox(cmbTop, _proc.Parameters[536], _proc.Parameters[539], _proc.Parameters[542]);
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            // Receiver parameters are subscribed too; DetachEvents removes the same two sets.
            foreach (Parameter x in _proc.Parameters.Values)
            {
                x.PropertyChanged += Parameter_ValueChanged;
            }
            foreach (Parameter x in _receiver.Parameters.Values)
            {
                x.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (Parameter x in _proc.Parameters.Values)
            {
                x.PropertyChanged -= Parameter_ValueChanged;
            }
            foreach (Parameter x in _receiver.Parameters.Values)
            {
                x.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Invoke reruns the handler synchronously on the UI thread and blocks the raising
            // thread until it is done.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() =>
                {
                    Parameter_ValueChanged(sender, e);
                });
                return;
            }

            if (sender is Parameter par)
            {
                // Receiver parameters are subscribed as well, but only those of the user domain
                // get past this check.
                if (par.DomainId != DataId.UserBasic.DOMAIN_ID) return;
                switch (par.ID)
                {
                    // A change of 26 or 28 only triggers read requests; the combos are rebuilt
                    // when IDs 534 to 542 themselves change.
                    case 26:
                    case 28:
                        ReloladOutSel();
                        break;

                    case 534:
                    case 537:
                    case 540:
                        // SetValue runs after the rebuild, so it works on the new item list.
                        InitBase1();
                        UpdateBase1OutSel();
                        break;

                    case 536:
                    case 539:
                    case 542:
                        InitTop();
                        UpdateTopOutSel();
                        break;
                }
            }
        }

        protected override void UpdateParameters()
        {
            UpdateBase1OutSel();
            UpdateTopOutSel();
        }

        private void ReloadBase1OutSel()
        {
            // Only sends read requests; this method itself changes no control.
            _proc.SendCmd_DataListReadData(_proc.Parameters[534]);
            _proc.SendCmd_DataListReadData(_proc.Parameters[537]);
            _proc.SendCmd_DataListReadData(_proc.Parameters[540]);
        }

        private void ReloadTopOutSel()
        {
            _proc.SendCmd_DataListReadData(_proc.Parameters[536]);
            _proc.SendCmd_DataListReadData(_proc.Parameters[539]);
            _proc.SendCmd_DataListReadData(_proc.Parameters[542]);
        }

        private void ReloladOutSel()
        {
            ReloadBase1OutSel();
            ReloadTopOutSel();
        }

        #endregion

        #region EvidenceChange+setValues

        protected override void EvidenceChanges()
        {
            CheckChanged(cmbBase1);
            CheckChanged(cmbTop);
        }
        
        /// ##############
        /// ## OutSel ##
        /// ############
        private void UpdateBase1OutSel()
        {
            SetValue(cmbBase1);
        }

        private void UpdateTopOutSel()
        {
            SetValue(cmbTop);
        }

        /// <summary>
        /// Update the parameters on the device accordingly to the changes made.
        /// </summary>
        public override bool Apply()
        {
            bool restarted = false;
            // A hidden combo is never written, even if its selection differs. Both writes run
            // independently, and |= keeps true if either returns true.
            if (_proc.Parameters[534].GetBoolValue())
                restarted |= UpdateParameter(cmbBase1);
            if (_proc.Parameters[536].GetBoolValue())
                restarted |= UpdateParameter(cmbTop);
            return restarted;
        }

        #endregion

        private void InitOutSelectionComboBox(ComboBox comboBox, Parameter visibleParameter, Parameter enabledParameter, Parameter outSelectionParameter)
        {
            // When the visibility parameter is false, the existing items and IsEnabled stay as
            // they were.
            if (visibleParameter.GetBoolValue())
            {
                int outSelection = outSelectionParameter.GetIntValue();

                comboBox.Items.Clear();
                foreach (KeyValuePair<int, string> enumItem in _proc.DataList.Enums[22].Values)
                {
                    // Each enum key is used as a bit position in the mask. Example: a mask of 5
                    // (binary 101) keeps keys 0 and 2 and drops key 1.
                    if ((outSelection & (1 << enumItem.Key)) != 0)
                    {
                        comboBox.Items.Add(new ComboBoxItem() { Content = enumItem.Value, Tag = enumItem.Key });
                    }
                }
                // The enabled state comes from the second parameter, so a visible combo can still
                // be disabled.
                comboBox.IsEnabled = enabledParameter.GetBoolValue();
            }
        }
    }
}
