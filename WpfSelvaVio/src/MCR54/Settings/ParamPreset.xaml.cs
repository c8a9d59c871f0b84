using System.Windows;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MCR54.Settings
{
    /// <summary>
    /// Loads a preset of the unit or stores the unit's current settings on one.
    /// </summary>
    public partial class ParamPreset : MCR54DeviceSettings
    {
        // layout not in the code: 16 presets, shown as #1 .. #16 and sent as index 0 .. 15
        private const int PRESETS_NUM = 16;

        public ParamPreset()
        {
            InitializeComponent();
            _gridMain = gridMain;
            for (int i = 0; i < PRESETS_NUM; i++)
                cmbPresetIndex.Items.Add(string.Format("#{0}", i + 1));
            cmbPresetIndex.SelectedIndex = 0;
        }

        private void BtnPresetLoad_Click(object sender, RoutedEventArgs e)
        {
            string msg = string.Format("Preset {0} will be loaded.\nAre you sure?", cmbPresetIndex.Text);
            if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            _proc.SendCmd_PresetLoad(cmbPresetIndex.SelectedIndex);

            // The loaded settings are read back, so every page shows them.
            foreach (var param in _proc.Parameters.Values)
                _proc.SendCmd_DataListReadData(param);
            foreach (var rx in _proc.Receivers)
            {
                rx.SendCmd_ReadTuneCh();
                foreach (var param in rx.Parameters.Values)
                    rx.SendCmd_DataListReadData(param);
            }
        }

        private void BtnPresetSave_Click(object sender, RoutedEventArgs e)
        {
            string msg = string.Format("The current settings will be stored on preset {0}.\nAre you sure?", cmbPresetIndex.Text);
            if (MyMessageBox.Show(this, msg, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                _proc.SendCmd_PresetSave(cmbPresetIndex.SelectedIndex, cmbPresetIndex.Text);
        }
    }
}
