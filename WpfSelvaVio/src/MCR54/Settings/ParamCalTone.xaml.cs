/*
 * Shows and writes the calibration tone settings. These are activation mode (a combo filled from
 * the data list enums), level (a numeric control) and frequency (a fixed choice of 400, 600 or
 * 1000 Hz), bound to parameters 23, 22 and 17. A change to one of those IDs, handled on the UI
 * thread, refreshes only the matching control. Apply writes level and frequency first and
 * activation last. When switching directly between two non-OFF activation modes, it first writes 0
 * and then pauses 100 ms.
 */
using System.Windows;
using System.Windows.Controls;
using SeldeVo.DataList;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.MCR54.View;
using SeldeVo.MCR54;
using System.Threading;

namespace Wpf_SelvaVio.MCR54.Settings
{
    public partial class ParamCalTone : MCR54DeviceSettings
    {
        public ParamCalTone()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {
            DeviceSetting.InitializeComboBox(cmbCalTone, _proc.Parameters[23], _proc.DataList.Enums);
            DeviceSetting.InitializeNumericUpDown(updCalToneLevel, _proc.Parameters[22]);

            // This list is fixed in code, unlike the activation combo, and each item's Tag is the
            // frequency in hertz as an int. A parameter value other than 400, 600 or 1000 has no
            // item of its own here.
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "400 Hz", Tag = 400 });
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "600 Hz", Tag = 600 });
            cmbCalToneFreq.Items.Add(new ComboBoxItem() { Content = "1000 Hz", Tag = 1000 });
            cmbCalToneFreq.Tag = _proc.Parameters[17];
        }

        /// <summary>
        /// Subscribes to both _proc and _receiver parameters, as the audio page does, and must be
        /// paired with DetachEvents.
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
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            Parameter p = sender as Parameter;
            if (p.DomainId == 0 && p != null)
            {
                // Each ID refreshes only its own control, and any other ID is ignored.
                switch (p.ID)
                {
                    case 22: //CalToneLevel
                        UpdateCalToneLevel();
                        break;
                    case 17: //ToneCalFrequency
                        UpdateCalToneFreq();
                        break;
                    case 23: //CalToneActivation
                        UpdateCalTone();
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshes all three controls from the current values, the same way the change handler
        /// refreshes one at a time.
        /// </summary>
        protected override void UpdateParameters()
        {
            UpdateCalTone();
            UpdateCalToneLevel();
            UpdateCalToneFreq();
        }

        #region DeviceDataChanged

        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
        }

        #endregion


        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbCalTone);
            DeviceSetting.CheckChanged(updCalToneLevel);
            DeviceSetting.CheckChanged(cmbCalToneFreq);
        }

        void UpdateCalTone()
        {
            DeviceSetting.SetValue(cmbCalTone);
        }

        void UpdateCalToneLevel()
        {
            DeviceSetting.SetValue(updCalToneLevel);
        }

        void UpdateCalToneFreq()
        {
            DeviceSetting.SetValue(cmbCalToneFreq);
        }


        /// <summary>
        /// The result is true if any of the three UpdateParameter calls returned true. Activation
        /// is written after level and frequency.
        /// </summary>
        public override bool Apply()
        {
            bool result = false;

            result |= UpdateParameter(updCalToneLevel);
            result |= UpdateParameter(cmbCalToneFreq);

            // With no item selected, the reset step is skipped and activation goes straight to
            // UpdateParameter.
            var nwSelectedItem = cmbCalTone.SelectedItem as ComboBoxItem;
            if (nwSelectedItem != null)
            {
                CalToneActivation calToneActivation = (CalToneActivation)_proc.Parameters[23].GetIntValue();
                CalToneActivation dwSelectedValue = (CalToneActivation)nwSelectedItem.Tag;
                // Example: the device is in mode A and the user picks B, neither being OFF. Apply
                // writes 0, sleeps 100 ms, then writes B. Moving to or from OFF, or keeping the
                // same mode, skips the extra write.
                if (dwSelectedValue != calToneActivation && dwSelectedValue != CalToneActivation.OFF && calToneActivation != CalToneActivation.OFF)
                {
                    _proc.SendCmd_DataListWriteData(_proc.Parameters[23], 0);
                    // Thread.Sleep blocks the calling thread for the whole 100 ms; if Apply runs
                    // on the UI thread, the window stops responding for that time.
                    Thread.Sleep(100);
                }
            }

            result |= UpdateParameter(cmbCalTone);

            return result;
        }

        
    }
}
