/*
 * Saves the unit's settings to an XML preset file and loads them back. Storing fills a Preset root
 * through the device and saves it. Loading hands the parsed file to the device, then starts a full
 * browse with the stored password. Both handlers log and show any exception.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using SeldeVo;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Stores the unit's settings (unit and receivers) in a preset file and loads them back,
    /// through the unit's show store (MCR54_Dual.StoreOnShow / ReloadSettingsFromStore).
    /// </summary>
    public partial class ParamPreset : MCR54DualDeviceSettings
    {
        /// <summary>
        /// Both dialogs use this filter, so only .xml files are offered.
        /// </summary>
        private const string FILE_FILTER = "MCR54-D preset (*.xml)|*.xml";

        public ParamPreset()
        {
            InitializeComponent();
            _gridMain = gridMain;
        }

        private void BtnPresetStore_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = FILE_FILTER };
            // ShowDialog returns bool?, so cancelling or closing the dialog ends the handler with
            // no file written.
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                // If the device does not implement IStoreSettingsOnShowDevice, the cast throws,
                // and the catch below reports it.
                XElement root = new XElement("Preset");
                ((IStoreSettingsOnShowDevice)_device).StoreOnShow(root);
                root.Save(dlg.FileName);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnPresetStore_Click");
                ExceptionHandler.ShowError(ex, "");
            }
        }

        /// <summary>
        /// The unit writes the loaded settings when the browse started here completes.
        /// </summary>
        private void BtnPresetLoad_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = FILE_FILTER, Multiselect = false };
            if (dlg.ShowDialog() != true)
                return;
            try
            {
                // This check runs after the file dialog, so a file can be picked before the user
                // learns the device is offline.
                if (!_device.IsPortOpened)
                {
                    MyMessageBox.Show(this, "Device is not connected.", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                ((IStoreSettingsOnShowDevice)_device).ReloadSettingsFromStore(XElement.Load(dlg.FileName));
                // Runs only if the reload did not throw.
                _device.Browse(WDevice.BrowsingMode.Full, ((IDeviceConnection)_device).ConnectionData.Psw);
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, "BtnPresetLoad_Click");
                ExceptionHandler.ShowError(ex, "");
            }
        }
    }
}
