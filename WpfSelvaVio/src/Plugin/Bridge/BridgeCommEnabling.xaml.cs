/*
 * Shows a checkbox for the device's bridge enable mode, or a firmware-upgrade hint when the device
 * does not support bridge mode. InitDevice takes the main processor and the device's
 * IBridgeService view, and the other overrides read both. IntilizeControls collapses grid rows
 * according to bridge support. While events are attached, a Net_Bridge_Enable data change
 * refreshes the checkbox. Apply sends a write command only when the chosen mode differs from the
 * device's current mode.
 */
using System.Windows.Controls;
using System.Windows;
using Norberio.Common;
using SeldeVo;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin.Bridge
{
    /// <summary>
    /// Logica di interazione per BridgeCommEnabling.xaml
    /// </summary>
    public partial class BridgeCommEnabling : DeviceSetting
    {
        #region Members

        private Processor _proc;
        IBridgeService _bridgeService;

        #endregion

        #region Contructors

        public BridgeCommEnabling()
        {
            InitializeComponent();

            _gridMain = gridMain;
        }

        #endregion

        #region Overrides

        protected override void IntilizeControls() 
        {
            // Unsupported: row 0 is collapsed to zero height and the minimum firmware version is
            // shown. Supported: rows 1 and 2 are collapsed instead.
            if (!_bridgeService.IsBridgeModeSupported)
            {
                _gridMain.RowDefinitions[0].Height = new GridLength(0);
                txtMinFwVer.Text = string.Format("Please upgrade device to FW {0} or greater.", _bridgeService.MinimumFwVersion);
            }
            else
            {
                _gridMain.RowDefinitions[1].Height = new GridLength(0);
                _gridMain.RowDefinitions[2].Height = new GridLength(0);
            }
        }

        public override void AttachEvents()
        {
            _proc.DataChanged += OnDeviceDataChanged;
            _proc.ErrorResponse += OnDeviceErrorResponse;
        }

        public override void DetachEvents()
        {
            _proc.DataChanged -= OnDeviceDataChanged;
            _proc.ErrorResponse -= OnDeviceErrorResponse;
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Only the Net group's Net_Bridge_Enable command refreshes the checkbox. Every other
            // data change is ignored here.
            if (e.Group == (int)Norberio.Protocol.NETv21Msg.Group.Net && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.Net_Bridge_Enable)
            {
                UpdateCommEn();
            }
        }

        protected override void InitDevice()
        {
            _proc = _device.MainProcessor;
            _bridgeService = _device as IBridgeService;
        }

        protected override void UpdateParameters()
        {
            UpdateCommEn();
        }

        private void UpdateCommEn()
        {
            // Any nonzero enable mode shows as checked. Nothing is set when bridge mode is
            // unsupported.
            if (_bridgeService.IsBridgeModeSupported)
                SetValue(chkCommEn, (uint)_bridgeService.BridgeEnableMode != 0);
        }

        protected override void EvidenceChanges()
        {
            base.EvidenceChanges();

            if (_bridgeService.IsBridgeModeSupported)
                CheckChanged(chkCommEn, (uint)_bridgeService.BridgeEnableMode != 0);
        }

        public override bool Apply()
        {
            if (_bridgeService.IsBridgeModeSupported)
            {
                // Checked maps to EnabledNormal and unchecked to Disabled. If the device reports
                // some other nonzero mode, the box shows as checked, the mode differs from
                // EnabledNormal, and Apply sends EnabledNormal.
                BridgeEnableMode chkenabled = chkCommEn.IsChecked.Value ? BridgeEnableMode.EnabledNormal : BridgeEnableMode.Disabled;
                if (_bridgeService.BridgeEnableMode != chkenabled)
                    _bridgeService.SendCmd_WriteBridgeEnable(chkenabled);
            }

            return false;
        }

        #endregion

    }
}
