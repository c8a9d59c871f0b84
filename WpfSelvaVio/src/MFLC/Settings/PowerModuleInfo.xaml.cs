/*
 * Code-behind for a WPF settings panel that shows a power module's identity and supply
 * configuration. The UpdateParameters override reads from _proc.PowerModule and fills text boxes
 * and labels, formatting the serial, versions, hardware options and revision through Formatter.
 * Each supply's enabled state goes through DeviceSetting.SetValue.
 */
using System.Windows.Controls;
using SeldeVo.MFLC;
using PowerModule = SeldeVo.MFLC.PowerModule;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Logica di interazione per PowerModuleInfo.xaml
    /// </summary>
    public partial class PowerModuleInfo : MFLCDeviceSettings
    {
        public PowerModuleInfo()
        {
            // Builds the XAML controls that UpdateParameters writes to, so it must run before any
            // update.
            InitializeComponent();
        }

        protected override void UpdateParameters()
        {
            txtSerial.Text = Formatter.Serial(_proc.PowerModule.Serial);
            txtModel.Text = _proc.PowerModule.ID.Model;
            lblVersion.Content = Formatter.Version(_proc.PowerModule.App);
            // When _device reports no bootloader version, the label shows "N.A." instead of a
            // formatted version.
            if (_device.BootloaderVer != null)
                lblBoot.Content = Formatter.Version(_proc.PowerModule.Bootloader);
            else
                lblBoot.Content = "N.A.";
            lblOptions.Content = Formatter.HwOption(_proc.PowerModule.ID);
            lblHWrev.Content = Formatter.HwRev(_proc.PowerModule.ID);

            // Each supply's enabled value is looked up by its SupplyId and passed to SetValue as
            // text.
            DeviceSetting.SetValue(txt24V, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.Supply24V].ToString());
            DeviceSetting.SetValue(txt48V, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.Supply48V].ToString());
            DeviceSetting.SetValue(txtLead, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.SupplyLead].ToString());
            DeviceSetting.SetValue(txtExternal, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.SupplyExt].ToString());
            DeviceSetting.SetValue(txtLithium1, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.SupplyLithium1].ToString());
            DeviceSetting.SetValue(txtLithium2, _proc.PowerModule.Config.EnabledPowerSupplies[PowerModule.SupplyId.SupplyLithium2].ToString());
        }

    }
}
