/*
 * Device-wide settings page for the device name in parameter 0 and the panel lock choice in
 * parameter 13. Values flow from parameter change events or UpdateParameters into the controls,
 * EvidenceChanges marks edited controls, and Apply writes both values back, reporting each failure
 * separately.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;
using SeldeVo.SPL22xx;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.SPL22xx.Settings {
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : SPL22xxDeviceSettings {

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Settings() {
            InitializeComponent();
        }

        #region DeviceSetting
        /// <summary>
        /// IntilizeControls
        /// </summary>
        protected override void IntilizeControls() {
            // The name box is limited to the maximum length declared by string parameter 0.
            txtName.MaxLength = ((StringParameter)_proc.Parameters[0]).MaxLength;
            // The lock combo box is set up from parameter 13 together with the data list's enum
            // definitions.
            DeviceSetting.InitializeComboBox(cmbLock, _proc.Parameters[13], _proc.DataList.Enums);
        }

        /// <summary>
        /// EvidenceChanges
        /// </summary>
        protected override void EvidenceChanges() {
            // Update visual state of all controls which are editable for error indication.
            DeviceSetting.CheckChanged(txtName, _proc.Parameters[0]);
            DeviceSetting.CheckChanged(cmbLock, _proc.Parameters[13]);

            base.EvidenceChanges();
        }

        /// <summary>
        /// Refreshes both controls at once, without waiting for change events.
        /// </summary>
        protected override void UpdateParameters() {
            UpdateName();
            UpdateLock();
        }

        /// <summary>
        /// AttachEvents
        /// </summary>
        public override void AttachEvents() {
            base.AttachEvents();
            // Subscribes to every processor parameter, though only IDs 0 and 13 do anything;
            // DetachEvents must remove the handlers again.
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        /// <summary>
        /// DetachEvents
        /// </summary>
        public override void DetachEvents() {
            base.DetachEvents();
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        /// <summary>
        /// Event handler for the processor parameters
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Parameter events may arrive off the UI thread, so the handler reruns itself
            // synchronously on the Dispatcher before it touches any controls.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.Invoke((Action)(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            Parameter param = sender as Parameter;
            if (param != null) {
                // Any other ID, including the antenna and diagnostic parameters, is ignored here.
                switch (param.ID) {
                    case 0: UpdateName(); break;
                    case 13: UpdateLock(); break;
                    default: break;
                }
            }
        }
        #endregion

        #region Update
        private void UpdateName() {
            DeviceSetting.SetValue(txtName, _proc.Parameters[0]);
        }

        private void UpdateLock() {
            DeviceSetting.SetValue(cmbLock, _proc.Parameters[13]);
        }
        #endregion
        /// <summary>
        /// Apply settings
        /// </summary>
        public override bool Apply() {
            // Name and lock are written in separate tries, so a failure in one is logged and shown
            // without stopping the other; the page reports true if either UpdateParameter call
            // returned true.
            bool sendCommands = false;

            try {
                sendCommands |= UpdateParameter(txtName, _proc.Parameters[0]);
            } catch (Exception ex) { Log.WriteStringToLog(ex, "Apply"); MyMessageBox.Show(this, "Error writing device name settings.", MessageBoxButton.OK, MessageBoxImage.Error); }

            try {
                sendCommands |= UpdateParameter(cmbLock, _proc.Parameters[13]);
            } catch (Exception ex) { Log.WriteStringToLog(ex, "Apply"); MyMessageBox.Show(this, "Error writing panel lock settings.", MessageBoxButton.OK, MessageBoxImage.Error); }

            return sendCommands;
        }
    }
}
