/*
 * Fills the device information page with the connection IP, serial number, accumulated work time
 * and the product, bootloader, application, hardware-option and hardware-revision strings. The
 * serial, version, option and revision strings are all formatted through Formatter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : MFLDeviceSettings
    {
        public Info()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads everything again on each call, so the page reflects the device as it is at that
        /// moment.
        /// </summary>
        protected override void UpdateParameters()
        {
            // Update IP
            if( _device.IsConnectedThroughSlaveManager)
                txtIP.Text = ((Norberio.RemoteControl.IRemotableDevice)_device).MasterManagerIp.ToString().Trim();
            else
                txtIP.Text = ((SeldeVo.IDeviceConnection)_device).ConnectionData.Eth.RemoteIP.ToString().Trim();
            
            txtSerial.Text = Formatter.Serial(_device);

            // Only days, hours and minutes are shown; for example, Days 3, Hours 4 and Minutes 5
            // give "3d 4h 5min".
            txtLifeTime.Text = String.Format("{0}d {1}h {2}min", 
                                                    _proc.WorkTime.Days, 
                                                    _proc.WorkTime.Hours,
                                                    _proc.WorkTime.Minutes);

            lblVersion.Content = Formatter.Version( _device.ProductVer);

            // A device without a bootloader version shows "N.A." instead of a formatted version.
            if( _device.BootloaderVer != null)
                lblBoot.Content = Formatter.Version( _device.BootloaderVer);
            else
                lblBoot.Content = "N.A.";

            lblApp.Content = Formatter.Version( _proc.AppVersion);
            lblOptions.Content = Formatter.HwOption(_device);
            lblHWrev.Content = Formatter.HwRev(_device);
        }
    }
}
