/*
 * Builds the Mtp40S connection-list control around a given device or, without one, a newly created
 * device with Offline set. It then caches that device's main processor and transmitter.
 */
using SeldeVo;

namespace Wpf_SelvaVio.Devices.MtpMth.MTP40S
{
    /// <summary>
    /// Interaction logic for Mtp40S_ConnListCtrl.xaml
    /// </summary>
    public partial class Mtp40S_ConnListCtrl : Wpf_SelvaVio.Devices.MtpMth.MtpMth_ConnListCtrl
    {
        public Mtp40S_ConnListCtrl(SeldeVo.MtpMth.MTP40S.MTP40S device, Version minVersion) : base("Mtp40S", minVersion, "MTP30_PW")
        {
            InitializeComponent();

            if (device != null)
                _device = device;
            else
            {
                // With no device passed, a new MTP40S object is created so that _proc and
                // _transmitter below always have a device to read from.
                _device = new SeldeVo.MtpMth.MTP40S.MTP40S();
                Offline = true;
            }

            // The cast throws InvalidCastException if MainProcessor is not a SeldeVo.MtpMth.Proc.
            _proc = (SeldeVo.MtpMth.Proc)_device.MainProcessor;
            _transmitter = _proc.Transmitter;

            this.LayoutRoot.ContextMenu = this._ctxMenu;

        }
        
       
    }
}
