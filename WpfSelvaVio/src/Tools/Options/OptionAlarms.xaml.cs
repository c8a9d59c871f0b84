/*
 * Options page for a single alarm preference: InitializeSettings copies the stored auto-popup flag
 * into the checkbox, ApplyChanges writes it back, and Validate never rejects. UserSettings,
 * inherited from OptionBase, must be assigned before either call.
 */
using System.Windows.Controls;

namespace Wpf_SelvaVio.Tools.Options
{
    /// <summary>
    /// Interaction logic for OptionAlarms.xaml
    /// </summary>
    public partial class OptionAlarms : OptionBase, IOptionControl
    {
        public string MenuText { get; private set; }
        public string Title { get; private set; }

        public OptionAlarms()
        {
            InitializeComponent();
            this.MenuText = "ALARMS";
            this.Title = "Devices alarms settings";
        }

        #region IOptionControl

        public void InitializeSettings()
        {
            this.chkAutoShowAlarmPopup.IsChecked = this.UserSettings.Alarms.ShowAutoPopup;
        }

        public bool Validate()
        {
            return true;
        }

        public void ApplyChanges()
        {
            // IsChecked is a nullable bool, and .Value throws if it is null.
            this.UserSettings.Alarms.ShowAutoPopup = this.chkAutoShowAlarmPopup.IsChecked.Value;
        }


        #endregion

    }
}
