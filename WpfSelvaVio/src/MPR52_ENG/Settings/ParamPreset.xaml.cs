/*
 * Loads, saves and restores presets of an MPR52 unit from its settings page. Each button asks the
 * user first, stores a label in _prsId and sends the preset command. When the unit answers with a
 * PRESET save or load subcommand, _OnDeviceDataChanged shows a message built from that stored
 * label. Restore loads index 0xff under the label "Factory settings"; load and save use the
 * zero-based index of the selected combo item.
 */
using System.Windows;
using System.Windows.Controls;
using SeldeVo;
using Norberio.Protocol;
using SeldeVo.MPR52Eng;
using Sub = Norberio.Protocol.NETv2Msg.SubCmd;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.Plugin.Settings;


namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Interaction logic for ParamPreset.xaml
    /// </summary>
    public partial class ParamPreset : MPR52EngDeviceSettings
    {
        #region Members

        /// <summary>
        /// Label of the last preset command sent, read back when the reply arrives; each command
        /// overwrites it, so a reply shows the label of the newest request.
        /// </summary>
        private string _prsId;

        #endregion

        #region constructor/destructor
        public ParamPreset()
        {
            InitializeComponent();
        }

        #endregion

        #region DevData Handler

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Commands other than PRESET, and PRESET subcommands other than save and load, are
            // ignored.
            switch ((Norberio.Protocol.NETv2Msg.Cmd)e.Command)
            {
                case Norberio.Protocol.NETv2Msg.Cmd.PRESET:
                    switch (e.SubCommand)
                    {
                        case (byte)Sub.PRESET_SAVE:
                            MyMessageBox.Show(this, string.Format("Current device staus saved on {0}.", _prsId), MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                        case (byte)Sub.PRESET_LOAD:
                            MyMessageBox.Show(this, string.Format("{0} loaded.", _prsId), MessageBoxButton.OK, MessageBoxImage.Information);
                            break;
                    }
                    break;
            }
        }

        #endregion

        #region Event handling

        private void btnRestoreFactroy_Click(object sender, RoutedEventArgs e)
        {
            string msg = "Device factory settings will be restored.\nAre you sure?";

            // Only a Yes answer sends the command.
            if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _prsId = "Factory settings";
                _proc.SendCmd_LoadPreset(0xff);
            }
        }

        private void btnPresetLoad_Click(object sender, RoutedEventArgs e)
        {
            // The question quotes the combo's displayed text, which also becomes the label of the
            // reply.
            string msg = string.Format("{0} will be loaded.\nAre you sure?", cmbPresetIndex.Text);

            if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _prsId = cmbPresetIndex.Text;
                // SelectedIndex is zero-based: "#1" is 0 and "#16" is 15.
                // layout not in the code: 16 presets and factory index 0xFF, as the MPR30
                _proc.SendCmd_LoadPreset(cmbPresetIndex.SelectedIndex);
            }
        }

        private void btnPresetSave_Click(object sender, RoutedEventArgs e)
        {
            Wpf_SelvaVio.Plugin.PresetSaveConfirmWnd qcw = new Wpf_SelvaVio.Plugin.PresetSaveConfirmWnd();
            qcw.Owner = Window.GetWindow(this);
            qcw.SaveModifiedParam = true;
            // The alias is built from the index plus one, so SelectedIndex 2 gives "#3"; name
            // length 0 and an empty name are passed.
            qcw.PresetAlias = string.Format("#{0}", cmbPresetIndex.SelectedIndex + 1);
            qcw.PresetNameLength = 0;
            qcw.PresetName = "";
            if (qcw.ShowDialog() == true)
            {
                // With SaveModifiedParam left ticked, pending changes on the pages are applied
                // through OnApplyRequired before the save command is sent.
                if (qcw.SaveModifiedParam)
                {
                    OnApplyRequired();
                }
                _prsId = cmbPresetIndex.Text;

                // Saved to the same zero-based index that load uses.
                _proc.SendCmd_SavePreset(cmbPresetIndex.SelectedIndex);
            }
        }

        #endregion
    }
}
