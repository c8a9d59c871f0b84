using SeldeVo.MPR52Eng;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR52_ENG.Settings
{
    /// <summary>
    /// Device information: serial, version and the RF board hardware revision. Filled once;
    /// nothing here is sent to the device.
    /// </summary>
    public partial class ParamInfo : DeviceSetting
    {
        private TIProc _proc;

        public ParamInfo()
        {
            InitializeComponent();
        }

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor as TIProc;
            ExceptionHandler.Assert(_proc != null, "");
        }

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblRfHWrev.Text = Formatter.HwRev(_proc.RfBoardID);
        }
    }
}
