/*
 * Imports and exports the device's settings as a .xwsf file through two routed commands. The
 * constructor binds the commands to this panel's handlers. Both commands can run only after the
 * main processor's BrowseData reports Browsed. Each handler opens a Windows Forms file dialog,
 * passes the chosen path to the device's ISettingsDevice load or save method, and on any exception
 * logs it and shows an error box. The device-setting overrides here are empty, so the panel
 * neither tracks nor applies parameters.
 */
using Log.Core;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.DataList;
using IO = System.IO;

namespace Wpf_SelvaVio.Plugin.DeviceConfiguration
{
    /// <summary>
    /// Logica di interazione per DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : DeviceSetting
    {
        #region Members

        private IMemoryReaderProcessor _memoryReaderProcessor;

        /// <summary>
        /// The commands are static, so every instance shares the same command objects. Each
        /// instance binds them to its own handlers in its own CommandBindings.
        /// </summary>
        public static RoutedCommand ImportConfigurationCommand = new RoutedCommand();
        public static RoutedCommand ExportConfigurationCommand = new RoutedCommand();

        #endregion

        #region Contructors

        public DeviceConfiguration()
        {
            InitializeComponent();

            _gridMain = gridMain;

            BindApplicationCommands();
        }

        #endregion

        #region Overrides

        protected override void IntilizeControls()
        { }

        public override void AttachEvents()
        { }

        public override void DetachEvents()
        { }

        protected override void InitDevice() { }

        #endregion

        #region Events (Control)

        private void BindApplicationCommands()
        {
            // The third argument is the CanExecute handler, which WPF queries to enable or disable
            // the command's controls.
            CommandBindings.Add(new CommandBinding(ImportConfigurationCommand, ImportConfiguration_Executed, ImportConfiguration_Enabled));
            CommandBindings.Add(new CommandBinding(ExportConfigurationCommand, ExportConfiguration_Executed, ExportConfiguration_Enabled));
        }

        private void ImportConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Norberio device settings file (*.xwsf)|*.xwsf",
                Multiselect = false
            };

            // This is a Windows Forms dialog, so its result is compared with the Windows Forms
            // DialogResult, not the WPF bool?.
            var result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The cast sits inside the try block. A device that is not an ISettingsDevice
                // therefore also ends in the catch block, with its log entry and error box.
                try
                {
                    ((ISettingsDevice)Device).LoadDeviceSettings(dlg.FileName);
                }
                catch (Exception ex)
                {
                    // The exception, device and file name go to the log as structured properties,
                    // and ':l' renders the strings without quotes. The user then gets a short
                    // message without the exception text.
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.CONFIG,
                                          ex,
                                          "{Device:l}: error loading device settings to file '{File:l}'.", Device, dlg.FileName);

                    MyMessageBox.Show(this,
                                      "Error loading device settings to file.",
                                      MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void ImportConfiguration_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Import stays disabled until the device's data has been browsed.
            e.CanExecute = Device.MainProcessor.BrowseData.Browsed;
        }

        private void ExportConfiguration_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Norberio device settings file (*.xwsf)|*.xwsf",

            };

            var result = dlg.ShowDialog();

            // On cancel nothing happens and no file is written.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    ((ISettingsDevice)Device).SaveDeviceSettings(dlg.FileName);
                }
                catch (Exception ex)
                {
                    LogWrapper.LogMessage(Serilog.Events.LogEventLevel.Error, LogDomains.ID.Devices, LogEvents.Devices.CONFIG,
                                          ex,
                                          "{Device:l}: error saving device settings to file '{File:l}'.", Device, dlg.FileName);

                    MyMessageBox.Show(this,
                                      "Error saving device settings to file.",
                                      MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void ExportConfiguration_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Device.MainProcessor.BrowseData.Browsed;
        }

        #endregion
    }
}
