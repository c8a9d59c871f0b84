using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MPR30_ENG.Settings
{
    /// <summary>
    /// Device information: serial, version and the receiver's band. Filled once; nothing here is
    /// sent to the device.
    /// </summary>
    public partial class ParamInfo : MPR30EngDeviceSettings
    {
        public ParamInfo()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblRange.Text = Formatter.FreqRange(_receiver.RxConfig.MinFreqMHz, _receiver.RxConfig.MaxFreqMHz);
        }
    }
}
