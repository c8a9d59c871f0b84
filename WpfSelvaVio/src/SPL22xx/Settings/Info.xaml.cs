using System;
using System.Windows;
using System.Windows.Controls;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;
using SeldeVo.SPL22xx;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.SPL22xx.Settings {
    /// <summary>
    /// Interaktionslogik für Info.xaml
    /// </summary>
    public partial class Info : SPL22xxDeviceSettings {

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Info() {
            InitializeComponent();
        }

        protected override void IntilizeControls() {
            // Behind the slave manager, the IP shown is that of the master manager holding the device.
            // Otherwise it comes from the Ethernet connection data.
            if (_device.IsConnectedThroughSlaveManager)
                txtIP.Text = ((Norberio.RemoteControl.IRemotableDevice)_device).MasterManagerIp.ToString().Trim();
            else
                txtIP.Text = _device.ConnectionData.Eth.RemoteIP.ToString().Trim();
            txtSerial.Text = Formatter.Serial(_device);
            lblVersion.Content = Formatter.Version(_device.ProductVer);
            // With no bootloader version, lblBoot keeps its value from XAML.
            if (_device.BootloaderVer != null)
                lblBoot.Content = Formatter.Version(_device.BootloaderVer);
            lblOptions.Content = Formatter.HwOption(_device);
            lblHWrev.Content = Formatter.HwRev(_device);
        }

        /// <summary>
        /// AttachEvents
        /// </summary>
        public override void AttachEvents() {
            base.AttachEvents();
        }

        /// <summary>
        /// DetachEvents
        /// </summary>
        public override void DetachEvents() {
            base.DetachEvents();
        }
    }
}
