/*
 * Presents and edits the calibration tone settings of the processor: activation (parameter 23),
 * level (22) and frequency (17). IntilizeControls fills the controls, and AttachEvents then
 * subscribes to every processor and receiver parameter so that device-side changes refresh the
 * matching control on the UI thread. EvidenceChanges checks the three controls for edits. Apply
 * writes level and frequency before activation, and resets activation first when it switches
 * directly between two non-OFF modes.
 */
using System.Windows;
using System.Windows.Controls;
using SeldeVo.DataList;
using static Norberio.Protocol.Msg;

using SeldeVo.MCR54_Dual;

using static Wpf_SelvaVio.Plugin.DeviceSetting;
using System.Threading;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
	/// <summary>
	/// Interaktionslogik für ParamaudioCalTone.xaml
	/// </summary>
	public partial class ParamCalTone : MCR54DualDeviceSettings
    {
        public ParamCalTone()
        {
            InitializeComponent();
			// Hands the XAML root grid to the base class field _gridMain.
			_gridMain = gridMain;
		}

        #region Parameter+Events

        protected override void IntilizeControls()
        {
            // The activation choices come from the device's enum table, while the frequency
            // choices below are fixed, each carrying its frequency in Hz as an int in Tag.
            InitializeComboBox(cmbCalTone, _proc.Parameters[23], _proc.DataList.Enums);
            InitializeNumericUpDown(updCalToneLevel, _proc.Parameters[22]);
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "400 Hz", Tag = 400 });
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "600 Hz", Tag = 600 });
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "1000 Hz", Tag = 1000 });
            // Parameter 17 is kept in the Tag; a change of ID 17 refreshes this combo through
            // UpdateCalToneFreq.
            cmbCalToneFreq.Tag = _proc.Parameters[17];
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            // Both parameter sets are subscribed, so DetachEvents unsubscribes the same two sets
            // to leave no handler behind.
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
            // PropertyChanged may be raised off the UI thread; Invoke reruns the handler
            // synchronously on the dispatcher thread, and the raising thread waits until it
            // finishes.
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
                // Only user-domain parameters count, so a receiver parameter with ID 17, 22 or 23
                // in another domain is ignored.
                if (par.DomainId != DataId.UserBasic.DOMAIN_ID) return;
                switch (par.ID)
                {
                    case 23:
                        UpdateCalTone();
                        break;
                    case 22:
                        UpdateCalToneLevel();
                        break;
                    case 17:
                        UpdateCalToneFreq();
                        break;
                }
            }
        }

        protected override void UpdateParameters()
        {
            UpdateCalTone();
            UpdateCalToneLevel();
            UpdateCalToneFreq();
        }

        /// <summary>
        /// Left empty because this page reacts to parameter PropertyChanged events instead.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        #endregion

        #region EvidenceChange+setValues

        protected override void EvidenceChanges()
        {
            CheckChanged(cmbCalTone);
            CheckChanged(updCalToneLevel);
            CheckChanged(cmbCalToneFreq);
        }
        
        /// #################
        /// ## CalTone   ####
        /// ###############
        private void UpdateCalTone()
        {
            SetValue(cmbCalTone);
        }

        /// ###################
        /// ## CalToneLevel ####
        /// ###################
        private void UpdateCalToneLevel()
        {
            SetValue(updCalToneLevel);
        }

        private void UpdateCalToneFreq()
        {
            SetValue(cmbCalToneFreq);
        }

        /// <summary>
        /// Update the parameters on the device accordingly to the changes made.
        /// </summary>
        public override bool Apply()
        {
            // The |= operator on bool does not short-circuit, so every UpdateParameter call runs,
            // and the result is true if any of them returns true.
            bool restarted = false;
            restarted |= UpdateParameter(updCalToneLevel);
            restarted |= UpdateParameter(cmbCalToneFreq);

            // restart calTone first
            if (cmbCalTone.SelectedItem is ComboBoxItem calTonComboBox)
            {
                CalToneActivation oldCalToneActivation = (CalToneActivation)_proc.Parameters[23].GetIntValue();
                CalToneActivation newCalToneActivation = (CalToneActivation)calTonComboBox.Tag;

                // Example: switching from one non-OFF mode to another writes 0 to parameter 23,
                // blocks this thread for 100 ms, then writes the new mode below. Switching from or
                // to OFF, or keeping the same mode, skips this step.
                if (newCalToneActivation != oldCalToneActivation && newCalToneActivation != CalToneActivation.OFF && oldCalToneActivation != CalToneActivation.OFF)
                {
                    _proc.SendCmd_DataListWriteData(_proc.Parameters[23], 0);
                    Thread.Sleep(100);
                }
            }
            restarted |= UpdateParameter(cmbCalTone);

            return restarted;
        }
        #endregion
    }
}
