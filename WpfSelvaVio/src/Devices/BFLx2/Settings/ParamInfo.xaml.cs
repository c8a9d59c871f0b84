/*
 * Information page that fills read-only labels with a BFLx2 unit's identity data. This includes
 * serials, hardware revisions, firmware and bootloader versions, board serials, the MAC address
 * and its options. Everything is set once in IntilizeControls, and nothing is refreshed later.
 */
using SeldeVo.BFLx2;
using Wpf_SelvaVio.Plugin;
using System.Windows;
using System.Windows.Controls;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    public partial class ParamInfo
    {
        #region Constructors  

        public ParamInfo() { InitializeComponent(); }

        #endregion

        #region Overrides

        protected override void IntilizeControls()
        {
            lblSerial.Text = Formatter.Serial(_device);
            lblMainHWrev.Text = Formatter.HwRev(_device);

            // Each non-empty option gets a right-aligned TextBlock in the application's
            // DeviceParamValueStyle; with no options, the Options label is collapsed.
            if (_proc.Config.Options.Count > 0)
            {
                foreach (string opt in _proc.Config.Options)
                {
                    if (!string.IsNullOrEmpty(opt))
                        pnlOptions.Children.Add(new TextBlock
                        {
                            Text = opt,
                            TextAlignment = TextAlignment.Right,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Style = (Style)Application.Current.Resources["DeviceParamValueStyle"]
                        });
                }
            }
            else
                lblOptions.Visibility = Visibility.Collapsed;

            lblVersion.Text = Formatter.Version(_device.ProductVer);
            lblBlVersion.Text = Formatter.Version(_device.BootloaderVer);

            lblSerialBoard.Text = _proc.SerialBoard.Value;
            // Both the RF board serial and the link hardware revision come from the first optical
            // channel, and indexing [0] throws if the list is empty.
            lblRfSerialBoard.Text = _proc.OpticalChannels[0].SerialBoard.Value;

            // Shown as two-digit uppercase hex, for example 10 becomes "0A".
            lblMbHWrev.Text = string.Format("{0:X2}", _proc.Config.HwRevBoard);
            lblLinkHWrev.Text = Formatter.HwRev(_proc.OpticalChannels[0].ID);

            txtMac.Text = _proc.MacAddress;
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
        }

        /// <summary>
        /// Left empty because the values shown here are set once and are not refreshed.
        /// </summary>
        protected override void UpdateParameters()
        {

        }
        #endregion

    }
}
