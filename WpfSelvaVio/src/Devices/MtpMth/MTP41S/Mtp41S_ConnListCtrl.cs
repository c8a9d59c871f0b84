/*
 * Builds the Mtp41S connection-list control around a given device or, without one, a newly created
 * device with Offline set. It then caches that device's main processor and transmitter.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Devices.MtpMth.MTP41S
{
    /// <summary>
    /// Interaction logic for Mtp41S_ConnListCtrl.xaml
    /// </summary>
    public partial class Mtp41S_ConnListCtrl : Wpf_SelvaVio.Devices.MtpMth.MtpMth_ConnListCtrl
    {
        public Mtp41S_ConnListCtrl(SeldeVo.MtpMth.MTP41S.MTP41S device, Version minVersion) : base("Mtp41S", minVersion, "MTP30_PW")
        {
            InitializeComponent();

            if (device != null)
                _device = device;
            else
            {
                // With no device passed, a new MTP41S object is created so that _proc and
                // _transmitter below always have a device to read from.
                _device = new SeldeVo.MtpMth.MTP41S.MTP41S();
                Offline = true;
            }

            // The cast throws InvalidCastException if MainProcessor is not a SeldeVo.MtpMth.Proc.
            _proc = (SeldeVo.MtpMth.Proc)_device.MainProcessor;
            _transmitter = _proc.Transmitter;

            this.LayoutRoot.ContextMenu = this._ctxMenu;

        }


    }
}
