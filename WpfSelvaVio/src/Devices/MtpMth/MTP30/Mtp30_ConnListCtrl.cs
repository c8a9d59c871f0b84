/*
 * Builds the Mtp30 connection-list control around a given device or, without one, a newly created
 * device with Offline set. It then caches that device's main processor and transmitter.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Devices.MtpMth.MTP30
{
    /// <summary>
    /// Interaction logic for Mtp30_ConnListCtrl.xaml
    /// </summary>
    public partial class Mtp30_ConnListCtrl : Wpf_SelvaVio.Devices.MtpMth.MtpMth_ConnListCtrl
    {
        public Mtp30_ConnListCtrl(SeldeVo.MtpMth.MTP30.MTP30 device, Version minVersion) : base("Mtp30", minVersion, "MTP30_PW")
        {
            InitializeComponent();

            if (device != null)
                _device = device;
            else
            {
                // The new device is created with the plain MTP30 model, so a control built without
                // a device never takes the HF or S variants that the plugin also accepts.
                _device = new SeldeVo.MtpMth.MTP30.MTP30(WDevice.Device.MTP30);
                Offline = true;
            }

            // The cast throws InvalidCastException if MainProcessor is not a SeldeVo.MtpMth.Proc.
            _proc = (SeldeVo.MtpMth.Proc)_device.MainProcessor;
            _transmitter = _proc.Transmitter;

            this.LayoutRoot.ContextMenu = this._ctxMenu;

        }
        
       
    }
}
