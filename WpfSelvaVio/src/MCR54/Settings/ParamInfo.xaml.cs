/*
 * Fills a read-only information page for an MCR54 device. It shows the serial number, country
 * localization, frequency band ranges, PLL step, firmware versions, and hardware revision and
 * option for the main, RF, panel and optional base boards. All values are written once, when the
 * controls are initialized. Attaching events starts the processor's background reader if it is not
 * already running, and UpdateParameters does nothing.
 */
using SeldeVo;
using SeldeVo.ConfigSpecs;
using SeldeVo.DataList;
using SeldeVo.MCR54;
using Wpf_SelvaVio.Plugin;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.MCR54.Settings
{
    public partial class ParamInfo : MCR54DeviceSettings
    {
        private TextBlock[] _bands;

        public ParamInfo()
        {
            InitializeComponent();

            // The band text blocks are collected into an array so the band loop can index them.
            _bands = new TextBlock[] { txtRangeBand1, txtRangeBand2, txtRangeBand3, txtRangeBand4 };
        }

        #region Initialize and release

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblCountry.Text = _proc.RfBoardId.Localization;

            // Each band label shows its range converted with FreqHzToMHz at precision 3, and the
            // tooltip keeps the raw Hz limits.
            for (var i = 0; i < _proc.Config.BandsNum; i++)
            {
                var band = (FreqRange)_proc.Config.Ranges[i];
                _bands[i].Text = Formatter.FreqRange(
                    ((double)band.Min).FreqHzToMHz(3), ((double)band.Max).FreqHzToMHz(3), @"MHz");
                _bands[i].ToolTip = string.Format(
                    @"Minimum = {0} Hz; Maximum = {1} Hz", band.Min, band.Max);
            }

            txtPllStep.Text = string.Format(@"{0} KHz", ((double)_proc.Config.PllStep).FreqHzToKHz());

            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBootVersion.Text = Formatter.Version(_device.BootloaderVer);

            if (_proc.BlueToothVersion != null)
                lblBTVersion.Text = Formatter.Version(_proc.BlueToothVersion);
            else
                lblBTVersion.Visibility = System.Windows.Visibility.Collapsed;

            lblMainHWrev.Text = Formatter.HwRev(_device.DeviceID);
            lblMainOpt.Text = Formatter.HwOption(_device.DeviceID);

            lblRfHWrev.Text = Formatter.HwRev(_proc.RfBoardId);
            lblRfOpt.Text = Formatter.HwOption(_proc.RfBoardId);

            lblPanelHWrev.Text = Formatter.HwRev(_proc.PanelBoardId);
            lblPanelOpt.Text = Formatter.HwOption(_proc.PanelBoardId);
            
            // Without a base unit, the three base labels show "-". The base name label is still
            // filled from its parameter.
            if (_proc.Config.BaseId != BaseId.None)
            {
                lblBaseHWrev.Text = Formatter.HwRev(_proc.BaseBoardId);
                lblBaseOpt.Text = Formatter.HwOption(_proc.BaseBoardId);
                lblBaseSerial.Text = Formatter.Serial(_proc.BaseBoardSerial);
            }
            else
            {
                lblBaseHWrev.Text = "-";
                lblBaseOpt.Text = "-";
                lblBaseSerial.Text = "-";
            }

            DeviceSetting.SetValue(lblBaseName, _proc.Parameters[ParameterId.CustomLabelBaseUnit]);


        }

        public override void AttachEvents()
        {

            base.AttachEvents();

            var bg = _proc as IBackgroundReader;
            // A reader that is already running is left untouched. Otherwise its item list is
            // cleared, one item is added, and the reader is started.
            if (bg != null && !bg.IsRunning)
            {
                bg.BackgroundReaderClear();

                bg.BackgroundReaderAddItem(0, 11, 500, null);

                bg.BackgroundReaderStart();
            }
        }

        public override void DetachEvents()
        {

            base.DetachEvents();
        }
        #endregion

        protected override void UpdateParameters()
        {
        }
    }
}
