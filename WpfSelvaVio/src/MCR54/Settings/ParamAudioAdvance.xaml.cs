/*
 * Builds a settings page with three output-selection combo boxes (Base1, Base2, Top), each filled
 * from a device bitmask and shown in place of a text box only when a flag parameter is true.
 * IntilizeControls binds each box to its parameter through Tag and sets visibility; the Base2 row
 * is collapsed when parameter 528 is 2 or less. After AttachEvents, a change to parameter 26, 27
 * or 28 sends read requests for all nine flag, enable and mask parameters. A new mask (540–542)
 * rebuilds the matching list and reselects its value. Apply writes back only the boxes whose flag
 * is set.
 */
using SeldeVo.DataList;
using Wpf_SelvaVio.MCR54.View;
using SeldeVo.MCR54;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    public partial class ParamAudioAdvance : MCR54DeviceSettings
    {
        public ParamAudioAdvance()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            // Parameter 527 feeds the name label only here; this class neither watches 527 in its
            // change handler nor sets the label in UpdateParameters.
            DeviceSetting.SetValue(lblBaseName, _proc.Parameters[527]);

            cmbBase1.Tag = _proc.Parameters[26];
            // With flag 534 false the combo box is Hidden, not Collapsed, so it keeps its layout
            // slot and the text box shown in its place covers it.
            if(_proc.Parameters[534].GetBoolValue())
                InitBase1();
            else
            {
                cmbBase1.Visibility = Visibility.Hidden;
                txtBase1.Visibility = Visibility.Visible;
            }
            // Example: with 528 at 3 or more the Base2 row is set up. With 528 at 2 the row height
            // becomes 0 and cmbBase2 gets no Tag at all.
            if (_proc.Parameters[528].GetIntValue() > 2)
            {
                cmbBase2.Tag = _proc.Parameters[27];
                if (_proc.Parameters[535].GetBoolValue())
                    InitBase2();
                else
                {
                    cmbBase2.Visibility = Visibility.Hidden;
                    txtBase2.Visibility= Visibility.Visible;
                }
            }
            else
            {
                rowBase2.Height = new GridLength(0);
            }

            cmbTop.Tag = _proc.Parameters[28];
            if(_proc.Parameters[536].GetBoolValue())
                InitTop();
            else
            {
                cmbTop.Visibility = Visibility.Hidden;
                txtTop.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Each group passes its parameters in the order flag, enable, mask. Base2 and Top use the
        /// same layout shifted by one and two (535/538/541 and 536/539/542).
        /// </summary>
        void InitBase1()
        {
            InitOutSelectionComboBox(cmbBase1, _proc.Parameters[534], _proc.Parameters[537], _proc.Parameters[540]);
        }

        void InitBase2()
        {
            InitOutSelectionComboBox(cmbBase2, _proc.Parameters[535], _proc.Parameters[538], _proc.Parameters[541]);
        }

        void InitTop()
        {
            InitOutSelectionComboBox(cmbTop, _proc.Parameters[536], _proc.Parameters[539], _proc.Parameters[542]);
        }

        /// <summary>
        /// Subscribes to every parameter of both _proc and _receiver. DetachEvents must undo this,
        /// because each extra += makes the handler run once more per change.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
            foreach (var param in _receiver.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
            foreach (var param in _receiver.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


            if (!this.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                // Invoke is synchronous, so the calling thread waits until the re-entered handler
                // has run on the UI thread.
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter p = sender as Parameter;
            // Only DomainId 0 is handled. Because both collections are subscribed, a _receiver
            // parameter with DomainId 0 and a matching ID takes the same branches.
            if (p != null && p.DomainId == 0)
            {
                switch (p.ID)
                {
                    // A change to any of the three selection parameters re-reads all nine group
                    // parameters, not just the ones for the group that changed.
                    case 26: //Base1OutSel
                        ReloladOutSel();
                        break;
                    case 27: //Base2OutSel
                        ReloladOutSel();
                        break;
                    case 28: //TopOutSel
                        ReloladOutSel();
                        break;
                    // The list is rebuilt from the new mask before the current value is reapplied,
                    // so the value is matched against the new items rather than the old ones.
                    case 540:
                        InitBase1();
                        UpdateBase1OutSel();
                        break;
                    case 541:
                        InitBase2();
                        UpdateBase2OutSel();
                        break;
                    case 542:
                        InitTop();
                        UpdateTopOutSel();
                        break;
                }
            }
        }

        /// <summary>
        /// Pushes current parameter values into the three combo boxes. The item lists are rebuilt
        /// only by InitBase1, InitBase2 and InitTop.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateBase1OutSel();
            UpdateBase2OutSel();
            UpdateTopOutSel();
        }


        /// <summary>
        /// Sends three read requests and returns without waiting for the answers or touching the
        /// combo box.
        /// </summary>
        void ReloadBase1OutSel()
        {
            _proc.SendCmd_DataListReadData(_proc.Parameters[534]); // _VisibleBase1OutSel
            _proc.SendCmd_DataListReadData(_proc.Parameters[537]); // _SetBase1OutSel_1
            _proc.SendCmd_DataListReadData(_proc.Parameters[540]); // _DataBase1OutSel
        }
        void ReloadBase2OutSel()
        {
            _proc.SendCmd_DataListReadData(_proc.Parameters[535]); // _VisibleBase2OutSel
            _proc.SendCmd_DataListReadData(_proc.Parameters[538]); // _SetBase2OutSel_1
            _proc.SendCmd_DataListReadData(_proc.Parameters[541]); // _DataBase2OutSel
        }
        void ReloadTopOutSel()
        {
            _proc.SendCmd_DataListReadData(_proc.Parameters[536]); // _VisibleTopOutSel
            _proc.SendCmd_DataListReadData(_proc.Parameters[539]); // _SetTopOutSel_1
            _proc.SendCmd_DataListReadData(_proc.Parameters[542]); // _DataTopOutSel
        }
        void ReloladOutSel()
        {
            ReloadBase1OutSel();
            ReloadBase2OutSel();
            ReloadTopOutSel();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbBase1);
            DeviceSetting.CheckChanged(cmbBase2);
            DeviceSetting.CheckChanged(cmbTop);
        }

        void UpdateBase1OutSel()
        {
            DeviceSetting.SetValue(cmbBase1);
        }

        void UpdateBase2OutSel()
        {
            DeviceSetting.SetValue(cmbBase2);
        }

        void UpdateTopOutSel()
        {
            DeviceSetting.SetValue(cmbTop);
        }


        /// <summary>
        /// A box is written only while its flag parameter is true, so hidden boxes are never sent.
        /// The result is true if any UpdateParameter call returned true. Using |= rather than ||
        /// keeps the later calls running after an earlier true.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;

            if (_proc.Parameters[534].GetBoolValue())
                result |= UpdateParameter(cmbBase1);
            if (_proc.Parameters[535].GetBoolValue())
                result |= UpdateParameter(cmbBase2);
            if (_proc.Parameters[536].GetBoolValue())
                result |= UpdateParameter(cmbTop);

            return result;
        }

        /// <summary>
        /// Items come from enum table 22, and an entry is added only when the bit at its key is set
        /// in the mask. Example: mask 5 (binary 101) adds keys 0 and 2 and skips key 1. Each item's
        /// Tag holds its key. When the flag is false nothing runs, not even Clear, so the previous
        /// items and enabled state stay as they were.
        /// </summary>
        void InitOutSelectionComboBox(ComboBox comboBox, Parameter visibleParameter, Parameter enabledParameter, Parameter outSelectionParameter)
        {
            if (visibleParameter.GetBoolValue())
            {
                int outSelection = outSelectionParameter.GetIntValue();

                comboBox.Items.Clear();
                foreach (var enumValue in _proc.DataList.Enums[22].Values)
                {
                    if ((outSelection & (1 << enumValue.Key)) != 0)
                        comboBox.Items.Add(new ComboBoxItem() { Content = enumValue.Value, Tag = enumValue.Key });
                }
                comboBox.IsEnabled = enabledParameter.GetBoolValue();
            }
        }
    }
}
