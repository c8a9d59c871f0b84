/*
 * Builds the Mth410 connection-list control around a given device or, without one, a newly created
 * device with Offline set. It then caches that device's main processor and transmitter.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Devices.MtpMth.MTH410
{
    /// <summary>
    /// Interaction logic for Mth410_ConnListCtrl.xaml
    /// </summary>
    public partial class Mth410_ConnListCtrl : Wpf_SelvaVio.Devices.MtpMth.MtpMth_ConnListCtrl
    {
        public Mth410_ConnListCtrl(SeldeVo.MtpMth.MTH410.MTH410 device, Version minVersion) : base("Mth410", minVersion, "MTH300PW")
        {
            InitializeComponent();

            if (device != null)
                _device = device;
            else
            {
                // With no device passed, a new MTH410 object is created so that _proc and
                // _transmitter below always have a device to read from.
                _device = new SeldeVo.MtpMth.MTH410.MTH410();
                Offline = true;
            }

            // The cast throws InvalidCastException if MainProcessor is not a SeldeVo.MtpMth.Proc.
            _proc = (SeldeVo.MtpMth.Proc)_device.MainProcessor;
            _transmitter = _proc.Transmitter;

            this.LayoutRoot.ContextMenu = this._ctxMenu;

        }
        
       
    }
}
