/*
 * Builds the Mth400 connection-list control around a given device or, without one, a newly created
 * device with Offline set. It then caches that device's main processor and transmitter.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Devices.MtpMth.MTH400
{
    /// <summary>
    /// Interaction logic for Mth400_ConnListCtrl.xaml
    /// </summary>
    public partial class Mth400_ConnListCtrl : Wpf_SelvaVio.Devices.MtpMth.MtpMth_ConnListCtrl
    {
        public Mth400_ConnListCtrl(SeldeVo.MtpMth.MTH400.MTH400 device, Version minVersion) : base("Mth400", minVersion, "MTH300PW")
        {
            InitializeComponent();

            if (device != null)
                _device = device;
            else
            {
                // With no device passed, a new MTH400 object is created so that _proc and
                // _transmitter below always have a device to read from.
                _device = new SeldeVo.MtpMth.MTH400.MTH400();
                Offline = true;
            }

            // The cast throws InvalidCastException if MainProcessor is not a SeldeVo.MtpMth.Proc.
            _proc = (SeldeVo.MtpMth.Proc)_device.MainProcessor;
            _transmitter = _proc.Transmitter;

            this.LayoutRoot.ContextMenu = this._ctxMenu;

        }


    }
}
