/*
 * Window that hosts the alarms control. On load it hands the control its alarm manager and net
 * filters, but only when DeviceNewAlarmManager is set, and it disposes the control on unload.
 */
using System.Collections.Generic;
using System.Windows;
using SeldeVo.Alarms;


namespace Wpf_SelvaVio.Plugin.Alarms
{
    /// <summary>
    /// Logica di interazione per DeviceAlarmWindow.xaml
    /// </summary>
    public partial class DeviceAlarmWindow : Window
    {
        #region Pubblici
        public IDeviceNewAlarmManager DeviceNewAlarmManager { get; set; }
        public List<byte> NetAdFilters { get; set; }
        #endregion

        #region Costruttori
        public DeviceAlarmWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region Gestione eventi
        /// <summary>
        /// Both properties must be assigned before the window loads; with a null manager nothing is
        /// passed on.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DeviceNewAlarmManager != null)
            {
                ucAlarmsView.AlarmManager = DeviceNewAlarmManager;
                ucAlarmsView.NetAdFilters = NetAdFilters;
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ucAlarmsView.Dispose();
        }
        #endregion
    }
}
