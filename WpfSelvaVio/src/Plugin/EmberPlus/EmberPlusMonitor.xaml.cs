/*
 * Controls whether the device attaches to the Ember+ provider and shows two status LEDs. The
 * checkbox mirrors the device's AttchRequired flag. EvidenceChanges recolours the LEDs, so they
 * only change when that method runs. Apply calls attach or detach according to the checkbox. A
 * button opens the application's Ember+ user settings.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Norberio.EmberPlusServer;
using Norberio.Common;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Plugin.EmberPlus
{
    /// <summary>
    /// Logica di interazione per EmberPlusMonitor.xaml
    /// </summary>
    public partial class EmberPlusMonitor : DeviceSetting
    {
        #region Properties

            /// <summary>
            /// Set by InitDevice from the device. It is read by every other override.
            /// </summary>
            IEmberPlusDevice _emberPlusDevice { get; set; }

        #endregion

        #region Contructors

        public EmberPlusMonitor()
        {
            InitializeComponent();

            _gridMain = gridMain;

            this.DataContext = this;
        }

        #endregion

        #region Overrides

        protected override void IntilizeControls()
        { }

        public override void AttachEvents()
        { }

        public override void DetachEvents()
        { }

        protected override void InitDevice()
        { _emberPlusDevice = _device as IEmberPlusDevice; }

        protected override void UpdateParameters()
        {
            UpdateCommEn();
        }

        private void UpdateCommEn()
        {
            SetValue(chkEmberPlusMonitoring, _emberPlusDevice.AttchRequired);
        }

        protected override void EvidenceChanges()
        {
            base.EvidenceChanges();

            CheckChanged(chkEmberPlusMonitoring, _emberPlusDevice.AttchRequired);

            // Green means attachment is required and the provider reports the device attached.
            // Orange means required but not attached. Gray means not required.
            if (_emberPlusDevice.AttchRequired)
                led.ColorOn = _emberPlusDevice.EmberPlusDeviceProvider.IsDeviceAttached(_emberPlusDevice) ? Colors.Green : Colors.Orange;
            else
                led.ColorOn = Colors.Gray;

            // Reflects the application-wide provider setting from UserSettings, not this device:
            // green when enabled, red when disabled.
            ledServerEnabled.ColorOn = UserSettings.Instance.EmberPlusData.IsProviderEnabled ? Colors.Green : Colors.Red;
        }

        public override bool Apply()
        {
            // Attach or detach is called on every Apply, even when the checkbox did not change.
            if (chkEmberPlusMonitoring.IsChecked.Value)
                _emberPlusDevice.AttachToProvider();
            else
                _emberPlusDevice.DetachFromProvider();

            return false;
        }

        #endregion

        #region Events (Control)

        private void BtnViewSettings_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the application's main window is a MainWindow and opens its user settings at
            // the "EmberPlus" page.
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.ShowUserSettings("EmberPlus");
        }
        #endregion
    }
}
