/*
 * Shows the identity of the connected device: the IP it is reached through, its serial number,
 * total work time, product, bootloader and application versions, hardware options and hardware
 * revision.
 */
using System;
using System.Windows.Controls;

using SeldeVo;
using Wpf_SelvaVio.Plugin;
using SeldeVo.MFLC;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv2Msg;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : MFLCDeviceSettings
    {
        public Info()
        {
            InitializeComponent();
        }

        protected override void UpdateParameters()
        {
            // When the device is connected through a slave manager, the address shown is the
            // master manager's IP rather than the device's own Ethernet remote IP.
            if (_device.IsConnectedThroughSlaveManager)
            {
                this.txtIP.Text = ((Norberio.RemoteControl.IRemotableDevice)_device).MasterManagerIp.ToString().Trim();
            }
            else
            {
                this.txtIP.Text = ((IDeviceConnection)_device).ConnectionData.Eth.RemoteIP.ToString().Trim();
            }
            this.txtSerial.Text = Formatter.Serial(_device);
            // Only days, hours and minutes are shown, so seconds are dropped; for example, Days 3,
            // Hours 4 and Minutes 15 give "3d 4h 15min".
            this.txtLifeTime.Text = string.Format(
                "{0}d {1}h {2}min",
                _proc.WorkTime.Days,
                _proc.WorkTime.Hours,
                _proc.WorkTime.Minutes);
            lblVersion.Content = Formatter.Version(_device.ProductVer);
            // With no bootloader version reported, the label shows "N.A." instead of calling the
            // formatter.
            if (_device.BootloaderVer != null)
            {
                lblBoot.Content = Formatter.Version(_device.BootloaderVer);
            }
            else
            {
                lblBoot.Content = "N.A.";
            }
            lblApp.Content = Formatter.Version(_proc.AppVersion);
            lblOptions.Content = Formatter.HwOption(_device);
            lblHWrev.Content = Formatter.HwRev(_device);
        }
    }
}
