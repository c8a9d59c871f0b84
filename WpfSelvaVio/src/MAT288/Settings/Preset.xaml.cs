/*
 * Manages the device's user presets from a settings panel. A combo box lists the entries of
 * _proc.UserPresets, and buttons send load, save, clear, clear-all and factory-restore commands
 * after the user confirms. Results arrive later through _OnDeviceDataChanged as PRESET
 * sub-commands. The fields _prsId, _clearAll and _clearAllCount carry what was requested from the
 * click to that notification, so the right message is shown and the list is refreshed. Each
 * handled reply resets the marker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static Norberio.Protocol.NETv2Msg;
using SeldeVo.MAT2xx;
using Norberio.Protocol;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MAT288.Settings
{
	public partial class Preset : MAT288DeviceSettings
	{
        #region class vars

        /// <summary>
        /// Index of the preset whose command awaits device confirmation, or -1 when none. Messages
        /// show it plus one as "User N".
        /// </summary>
        int _prsId;
        /// <summary>
        /// Set by the clear-all button and consumed by the next PRESET_VALID notification.
        /// </summary>
        bool _clearAll = false;
        /// <summary>
        /// Number of further PRESET_VALID notifications still counted after a clear-all. The list
        /// is rebuilt when it reaches zero.
        /// </summary>
        int _clearAllCount;
        #endregion
        #region Initialize

        public Preset()
		{
			this.InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // -1 means no request is pending, so device notifications that arrive before any click
            // show no message.
            _prsId = -1;
            InitializePresetList();
        }

        void InitializePresetList()
        {
            int id;
            string str;

            // Keeps the current selection so rebuilding does not jump back to the first preset. On
            // the first fill the index is -1, so 0 is chosen.
            id = cmbPreset.SelectedIndex;

            cmbPreset.Items.Clear();

            for (int i = 0; i < this._proc.UserPresets.Count; i++)
            {
                // For example, index 0 with name "Live" becomes "User 1: Live".
                str = String.Format("User {0}: {1}", (i+1), this._proc.UserPresets[i].Name);

                cmbPreset.Items.Add(str);
            }

            if (id >= 0)
                cmbPreset.SelectedIndex = id;
            else
                cmbPreset.SelectedIndex = 0;
        }
        #endregion Initialize

        #region UC Event Handler
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
            // Only PRESET commands are handled. Sub-commands not listed in the switch are ignored.
            if (e.Command == (byte)Cmd.PRESET)
            {
                switch ((SubCmd)e.SubCommand)
                {
                    case SubCmd.PRESET_NAME:
                        InitializePresetList();
                        break;
                    case SubCmd.PRESET_LOAD:

                        // A load not started from this panel leaves _prsId at -1 and shows
                        // nothing.
                        if (_prsId >= 0)
                        {
                            MyMessageBox.Show(this, String.Format("Preset User {0} loaded.", _prsId + 1),
                                               MessageBoxButton.OK, MessageBoxImage.Information);
                                        
                            _prsId = -1;
                        }
                        break;
                    case SubCmd.PRESET_RESTORE_FACTORY:
                        MyMessageBox.Show(this, "Factory preset restored.", MessageBoxButton.OK,
                                               MessageBoxImage.Information);                      
                        break;
                    case SubCmd.PRESET_SAVE:
                        if (_prsId >= 0)
                        {
                            MyMessageBox.Show(this, String.Format("Current device staus saved on preset User {0}.",
                                _prsId + 1), MessageBoxButton.OK, MessageBoxImage.Information);

                            // Update & select saved preset in the preset list.
                            InitializePresetList();
                            // Rebuilding restores whatever was selected at that moment; this moves
                            // the selection onto the saved preset.
                            cmbPreset.SelectedIndex = _prsId;
                            
                            _prsId = -1;
                        }

                        break;
                    case SubCmd.PRESET_VALID:

                        // Clear-all is checked first. The first PRESET_VALID after it shows the
                        // message and sets the counter to Count - 1. With 8 presets, the next 7
                        // notifications are counted down, and the list is rebuilt on the last.
                        if (_clearAll)
                        {
                            MyMessageBox.Show(this, "All presets cleared from device memory.",
                                                   MessageBoxButton.OK, MessageBoxImage.Information);
                            _clearAll = false;
                            _clearAllCount = this._proc.UserPresets.Count - 1;
                        }
                        else if (_clearAllCount > 0)
                        {
                            // While a countdown runs, the single-preset branch below is skipped
                            // even if _prsId is set.
                            _clearAllCount--;

                            // Update Preset List
                            if (_clearAllCount == 0)
                                InitializePresetList();
                        }

                        // Single preset
                        else if (_prsId >= 0)
                        {
                            MyMessageBox.Show(this, String.Format("Preset User {0} cleared.", _prsId + 1),
                                                   MessageBoxButton.OK, MessageBoxImage.Information);

                            // Update & select cleared preset in the preset list.
                            InitializePresetList();
                            cmbPreset.SelectedIndex = _prsId;

                            _prsId = -1;
                        }
                        break;
                }
            }
        }
        private void cmbPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPreset.SelectedIndex >= 0)
            {
                // Clear and Load are enabled only for a preset marked valid, while Save stays
                // available. When the selection is -1, as it is during Items.Clear, the buttons
                // are left unchanged.
                btnPresetClear.IsEnabled = btnPresetLoad.IsEnabled = this._proc.UserPresets[cmbPreset.SelectedIndex].IsValid;
            }
        }
        private void BtnRestoreFactroy_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Device factory settings will be restored.\n" +
                         "Are you sure?";
							 
			if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Drops any pending load, save or clear marker so that its confirmation is not
                // shown for a later reply.
                _prsId = -1;
                this._proc.SendCmd_PresetRestoreFactory();
            }
        }

         private void BtnPresetLoad_Click(object sender, RoutedEventArgs e)
        {
            string msg = String.Format("{0} will be loaded.\n", cmbPreset.Text) +
                         "Are you sure?";
							 
			if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Recorded before sending so the PRESET_LOAD notification can name the preset.
                _prsId = cmbPreset.SelectedIndex;
                this._proc.SendCmd_LoadPreset(cmbPreset.SelectedIndex);
            }
        }
		
		 private void BtnPresetSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Used as the default name when the stored one is empty. For example, index 2
                // gives "User 3".
                string p = String.Format("User {0}", cmbPreset.SelectedIndex + 1);

                PresetSaveConfirmWnd dlg = new PresetSaveConfirmWnd()
                {
                    Owner = Window.GetWindow(this),
                    SaveModifiedParam = true,
                    PresetAlias = p,
                    PresetNameLength = 12,
                    PresetName = this._proc.UserPresets[cmbPreset.SelectedIndex].Name.Value != "" ?
                    this._proc.UserPresets[cmbPreset.SelectedIndex].Name.Value : p
                };

                if (dlg.ShowDialog() == true)
                {
                    // When the dialog leaves this set, OnApplyRequired is called before the save
                    // command is sent.
                    if (dlg.SaveModifiedParam)
                        OnApplyRequired();

                    // Recorded before sending so the PRESET_SAVE reply can report and reselect
                    // this preset.
                    _prsId = cmbPreset.SelectedIndex;
                    this._proc.SendCmd_SavePreset(cmbPreset.SelectedIndex, dlg.PresetName);
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while preparing or sending is shown and logged rather than
                // propagated.
                MyMessageBox.Show("Error saving preset.\n" + ex.Message,
                               MessageBoxButton.OK, MessageBoxImage.Error);
                Log.WriteStringToLog(ex, "BtnPresetSave_Click");
            }
        }

        private void BtnPresetClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int id = cmbPreset.SelectedIndex;

                string msg = String.Format("Preset '{0}' (User {1}) will be cleared.",
                                            this._proc.UserPresets[id].Name, id + 1);

                msg += "\nAre you sure?";

                if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The PRESET_VALID reply uses this to report and reselect the cleared preset,
                    // unless a clear-all is in progress.
                    _prsId = cmbPreset.SelectedIndex;

                    this._proc.SendCmd_ClearUserPreset(id);
                }

        }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnPresetClear_Click");
                MyMessageBox.Show(this, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
		
		private void BtnClearAllPresets_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;

                string msg;

                msg = "All user presets will be cleared.";
                msg += "\nAre you sure?";

                // Unlike the other confirmations, this one uses the standard WPF MessageBox with
                // the title "Preset".
                var res = MessageBox.Show(
                    msg,
                    "Preset",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (res == MessageBoxResult.Yes)
                {
                    // Read by the next PRESET_VALID notification, which shows the message and
                    // starts the countdown.
                    _clearAll = true;

                    this._proc.SendCmd_ClearAllUserPresets();
                }
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnClearAllPresets_Click");
                MyMessageBox.Show(this, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        #endregion UC Event Handler
    }
}
