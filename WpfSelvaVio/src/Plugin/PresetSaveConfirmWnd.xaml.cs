using System.Windows;

namespace Wpf_SelvaVio.Plugin
{
    /// <summary>
    /// Asks to confirm the save of the device state into a preset: the preset name (when the device
    /// stores one) and whether the parameters modified on the page are applied first.
    /// </summary>
    public partial class PresetSaveConfirmWnd : Window
    {
        private string _presetAlias = "";

        public PresetSaveConfirmWnd()
        {
            InitializeComponent();
            PresetNameLength = 0;
        }

        /// <summary>
        /// Label of the preset shown in the question ("#4", "User 2").
        /// </summary>
        public string PresetAlias
        {
            get { return _presetAlias; }
            set
            {
                _presetAlias = value;
                txtMessage.Text = string.Format("The current device status will be saved on {0}.\nAre you sure?", value);
            }
        }

        public string PresetName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// Longest name the device stores; 0 hides the name (the preset has none).
        /// </summary>
        public int PresetNameLength
        {
            get { return txtName.MaxLength; }
            set
            {
                txtName.MaxLength = value;
                pnlName.Visibility = value > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool SaveModifiedParam
        {
            get { return chkSaveModified.IsChecked == true; }
            set { chkSaveModified.IsChecked = value; }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
