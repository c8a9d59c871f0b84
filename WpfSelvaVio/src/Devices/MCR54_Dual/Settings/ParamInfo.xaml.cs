/*
 * Fills a read-only page once from the device and its main processor: serial, up to four frequency
 * bands, the PLL step, product and bootloader versions, hardware revision and option, and the base
 * name parameter. The constructor gathers the band text blocks into an array so the fill loop can
 * address them by band index. UpdateParameters is empty, so the page never writes anything back.
 */
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MCR54_Dual;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MCR54_Dual.Settings
{
    /// <summary>
    /// Read-only page of serial number, bands, tuning step, versions, hardware revision and base
    /// unit name.
    /// </summary>
    public partial class ParamInfo : MCR54DualDeviceSettings
    {
        /// <summary>
        /// Band text blocks in display order: entry i shows Config.Ranges[i].
        /// </summary>
        private TextBlock[] _bands;

        public ParamInfo()
        {
            InitializeComponent();

            // Needs InitializeComponent to have run first, since the named text blocks exist only
            // after it.
            _bands = new TextBlock[] { txtRangeBand1, txtRangeBand2, txtRangeBand3, txtRangeBand4 };
        }

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);

            // Band fields past the bands read (at most four) keep their initial text.
            for (var i = 0; i < _proc.Config.BandsNum && i < _bands.Length; i++)
            {
                // The visible text shows the band converted from Hz to MHz with precision argument
                // 3, while the tooltip keeps the raw Hz limits for exact reading.
                var band = (FreqRange)_proc.Config.Ranges[i];
                _bands[i].Text = Formatter.FreqRange(
                    ((double)band.Min).FreqHzToMHz(3), ((double)band.Max).FreqHzToMHz(3), @"MHz");
                _bands[i].ToolTip = string.Format(
                    @"Minimum = {0} Hz; Maximum = {1} Hz", band.Min, band.Max);
            }

            // The PLL step is held in Hz and shown converted to kHz.
            txtPllStep.Text = string.Format(@"{0} KHz", ((double)_proc.Config.PllStep).FreqHzToKHz());

            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBootVersion.Text = Formatter.Version(_device.BootloaderVer);

            // Hardware revision and hardware option both come from the same DeviceID value.
            lblMainHWrev.Text = Formatter.HwRev(_device.DeviceID);
            lblMainOpt.Text = Formatter.HwOption(_device.DeviceID);

            DeviceSetting.SetValue(lblBaseName, _proc.Parameters[DataId.UserBasic.Common.BASE_NAME]);
        }

        protected override void UpdateParameters()
        {
        }
    }
}
