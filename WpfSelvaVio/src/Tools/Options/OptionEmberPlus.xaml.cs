namespace Wpf_SelvaVio.Tools.Options
{
    /// <summary>
    /// Options page "EmberPlus": whether the program's Ember+ provider runs, so that the devices
    /// whose page asks for Ember+ monitoring are served to Ember+ consumers.
    /// </summary>
    public partial class OptionEmberPlus : OptionBase, IOptionControl
    {
        public string MenuText { get; private set; }
        public string Title { get; private set; }

        public OptionEmberPlus()
        {
            InitializeComponent();
            this.MenuText = "EMBER+";
            this.Title = "Ember+ provider settings";
        }

        #region IOptionControl

        public void InitializeSettings()
        {
            this.chkProviderEnabled.IsChecked = this.UserSettings.EmberPlusData.IsProviderEnabled;
        }

        public bool Validate()
        {
            return true;
        }

        public void ApplyChanges()
        {
            this.UserSettings.EmberPlusData.IsProviderEnabled = this.chkProviderEnabled.IsChecked.Value;
        }

        #endregion
    }
}
