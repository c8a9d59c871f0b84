/*
 * Shows the supply diagnostics of the _proc object. These are the active input (primary, secondary
 * or both), the monitored voltages, the raw main current and the main raw power. UpdateParameters
 * redraws every group, while device-data notifications redraw only the group tied to the incoming
 * command.
 */
using System.Windows;
using System.Windows.Controls;

using Wpf_SelvaVio.Plugin;

using SeldeVo;
using SeldeVo.MFLC;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;
using Microsoft.Win32;
using static Norberio.Protocol.NETv2Msg;
using LogViewer.Core;

namespace Wpf_SelvaVio.MFLC.Settings
{
    /// <summary>
    /// Interaction logic for DiagnoSupply.xaml
    /// </summary>
    public partial class DiagnoSupply : MFLCDeviceSettings
    {
        #region Constructor

        public DiagnoSupply() : base()
        {
            InitializeComponent();
        }
        #endregion

        #region Parameters

        protected override void UpdateParameters()
        {
            UpdateSupplySource();
            UpdateSupplies();
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // The supply source comes from the status, while the voltages, current and power come
            // from the voltage and current replies. Other commands are ignored.
            switch((Cmd)e.Command)
            {
                case Cmd.STATUS_EXT:
                    UpdateSupplySource();
                    break;
                case Cmd.V_MONITOR:
                case Cmd.CURRENT:
                    UpdateSupplies();
                    break;
            }
        }

        private void UpdateSupplySource()
        {
            // Cleared first so that, with neither PRI nor SEC set, the field ends up empty instead
            // of keeping a previous source.
            txtSupplySrc.Text = "";

            // The two status flags give "PRI", "PRI & SEC" or "SEC"; with both true the SEC part
            // is appended to "PRI".
            if (_proc.Status.PRI == true)
            {
                txtSupplySrc.Text = "PRI";

                if (_proc.Status.SEC == true)
                    txtSupplySrc.Text += " & SEC";
            }
            else if (_proc.Status.SEC == true)
                txtSupplySrc.Text = "SEC";
        }

        /// <summary>
        /// The power field shows _proc.MainRawPower as it is; nothing here multiplies voltage by
        /// current.
        /// </summary>
        private void UpdateSupplies()
        {
            // External Supplies
            SetVolt(txtExtDCPri, _proc.VoltMonitor.DcPri);
            SetVolt(txtExtDCSec, _proc.VoltMonitor.DcSec);

            // Main supplies
            SetVolt(txtMainRaw, _proc.VoltMonitor.Pos12Raw);
            SetVolt(txtMainDig, _proc.VoltMonitor.Pos5Dig);
            SetVolt(txtMainAn, _proc.VoltMonitor.Pos5Ana);
            // The laser field is filled from Neg5Raw.
            SetVolt(txtLaser, _proc.VoltMonitor.Neg5Raw);

            // Current
            SetCurrent(txtMainRawCurrent, _proc.CurrentMonitor.MainRawCurrent);

            // Power calculate with supplies
            SetPower(txtMainRawPower, _proc.MainRawPower);
        }

        #endregion
    }
}
