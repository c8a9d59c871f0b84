/*
 * Fills a settings page with device identification data: serial, frequency range, PLL step,
 * product and bootloader versions, band option and main hardware revision, read from _device and
 * _proc. When _proc also implements IAdvanceProc, seven labels show its sales options; otherwise
 * the sales options group is hidden. UpdateParameters is empty, so the page holds no refresh logic
 * of its own, and event attach and detach only defer to the base class.
 */
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;

using SeldeVo.MtpMth;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Devices.MtpMth.Settings
{
    /// <summary>
    /// Interaction logic for ParamInfo.xaml
    /// </summary>
    public partial class ParamInfo : MtpMthDeviceSettings
    {
        #region CTR / INT

        public ParamInfo()
        {
            InitializeComponent();
        }

        #endregion



        #region IMPLEMENTATION MtpMthDeviceSettings

        /// <summary>
        /// Overwrite this function if needed to initialize controls with
        /// specific data of _device
        /// </summary>
        protected override void IntilizeControls() 
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblRange.Text = Formatter.FreqRange(_proc.Range.FreqMinMHz, _proc.Range.FreqMaxMHz, "MHz");
            // PllStep.Value is passed to FreqHzToKHz, so the step held in Hz is shown with a KHz
            // suffix.
            txtPllStep.Text = string.Format("{0} KHz", DataConverter.FreqHzToKHz(_proc.PllStep.Value, 0));
            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBootVersion.Text = Formatter.Version(_proc.BootloaderVersion);    
            lblBand.Text = string.Format("B{0}", Formatter.HwOption(_device));
            lblMainHWrev.Text = _device.DeviceID.HWRev.ToString();

            if (_proc is IAdvanceProc)
            {
                IAdvanceProc proc = _proc as IAdvanceProc;

                // Reads Options indexes 0 through 6 into lblOpt1 through lblOpt7, so Options must
                // hold at least seven entries.
                this.lblOpt1.Text = proc.SalesOptions.Options[0];
                this.lblOpt2.Text = proc.SalesOptions.Options[1];
                this.lblOpt3.Text = proc.SalesOptions.Options[2];
                this.lblOpt4.Text = proc.SalesOptions.Options[3];
                this.lblOpt5.Text = proc.SalesOptions.Options[4];
                this.lblOpt6.Text = proc.SalesOptions.Options[5];
                this.lblOpt7.Text = proc.SalesOptions.Options[6];
            }
            else
            {
                // Collapsed removes the group from the layout instead of leaving empty space where
                // the options would be.
                this.grbSalesOpt.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        protected override void UpdateParameters() 
        {
            
        }

        #endregion
    }
}
