/*
 * Device settings page that embeds the alarms control. It feeds the control the device's main
 * processor when that processor implements IDeviceNewAlarmManager. There is nothing to apply, and
 * the control is disposed in DetachEvents.
 */
using System.Windows;
using SeldeVo.Alarms;

namespace Wpf_SelvaVio.Plugin.Alarms
{
    /// <summary>
    /// Logica di interazione per SettingsAlarms.xaml
    /// </summary>
    public partial class SettingsAlarms : DeviceSetting
    {
        #region Costruttori
        public SettingsAlarms()
        {
            InitializeComponent();
            // Hands the XAML grid to the base-class field.
            _gridMain = gridMain;
            this.DataContext = this;
        }
        #endregion

        #region Inizializzazioni
        protected override void IntilizeControls()
        {
            // NetAdFilters is never set here, so the control passes a null filter list to its view
            // model.
            IDeviceNewAlarmManager aManage = _device.MainProcessor as IDeviceNewAlarmManager;
            if (aManage != null)
            {
                ucAlarmsView.AlarmManager = aManage;
            }
        }
        #endregion

        #region Metodi
        public override void AttachEvents()
        {

        }

        public override void DetachEvents()
        {
            ucAlarmsView.Dispose();
        }

        protected override void InitDevice()
        {
        }

        protected override void UpdateParameters()
        {
        }

        public override bool Apply()
        {
            // Always reports that nothing was applied.
            return false;
        }
        #endregion
    }
}
