/*
 * Fills an information panel with the device's address, serial number, frequency range, version
 * strings and hardware details. UpdateParameters does this in one pass, using the base class's
 * _device and _proc.
 */
using System.Windows.Controls;

using SeldeVo;
using SeldeVo.MPA221;

using MCommon = Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPA221.Settings
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>

    public partial class Info : MPA221DeviceSettings
    {
        #region ctor & dtor

        public Info()
        {
            InitializeComponent();
        }

        #endregion ctor & dtor

        #region -=[ MPA221DeviceSettings ]=-

        protected override void UpdateParameters()
        {
            // When the device is reached through a slave manager, the master manager's IP is shown
            // instead of the Ethernet remote IP held in the connection data.
            if (this._device.IsConnectedThroughSlaveManager)
                this.txtIP.Text = ((Norberio.RemoteControl.IRemotableDevice)this._device).MasterManagerIp.ToString().Trim();
            else
                this.txtIP.Text = ((IDeviceConnection)this._device).ConnectionData.Eth.RemoteIP.ToString().Trim();

            this.txtSerial.Text = MCommon.Formatter.Serial(this._device);
            this.txtRange.Text = MCommon.Formatter.FreqRange((int)this._proc.DeviceConfig.MinFreqMHz, (int)this._proc.DeviceConfig.MaxFreqMHz);
            this.txtVersion.Text = MCommon.Formatter.Version(this._device.ProductVer);
            // A missing bootloader version shows "N.A." instead of being passed to the formatter.
            if (this._device.BootloaderVer != null) this.txtBoot.Text = MCommon.Formatter.Version(this._device.BootloaderVer);
            else this.txtBoot.Text = "N.A.";
            this.txtApp.Text = MCommon.Formatter.Version(this._proc.AppVersion);
            this.txtOptions.Text = MCommon.Formatter.HwOption(this._device);
            this.txtHWrev.Text = MCommon.Formatter.HwRev(this._device);
        }

        #endregion -=[ MPA221DeviceSettings ]=-
    }
}
