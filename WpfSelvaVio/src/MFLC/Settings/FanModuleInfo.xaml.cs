/*
 * Fills the fan module's identification panel: model, serial, product, bootloader and application
 * versions, hardware options and revision. Each value is read from the processor's FanModule and
 * formatted through Formatter.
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
    /// Interaction logic for FanModuleInfo.xaml
    /// </summary>
    public partial class FanModuleInfo : MFLCDeviceSettings
    {
        public FanModuleInfo()
        {
            InitializeComponent();
        }

        protected override void UpdateParameters()
        {
            txtModel.Text = _proc.FanModule.ID.Model;
            txtSerial.Text = Formatter.Serial(_proc.FanModule.Serial);
            lblVersion.Content = Formatter.Version(_proc.FanModule.ProdVer);
            // The null check is made on the device's BootloaderVer, while the value shown is the
            // fan module's BLVer; when the check fails, "N.A." is shown instead.
            if (_device.BootloaderVer != null)
            {
                lblBoot.Content = Formatter.Version(_proc.FanModule.BLVer);
            }
            else
            {
                lblBoot.Content = "N.A.";
            }
            lblApp.Content = Formatter.Version(_proc.FanModule.AppVer);
            lblOptions.Content = Formatter.HwOption(_proc.FanModule.ID);
            lblHWrev.Content = Formatter.HwRev(_proc.FanModule.ID);
        }
    }
}
