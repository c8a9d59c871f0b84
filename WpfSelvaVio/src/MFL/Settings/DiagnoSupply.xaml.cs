/*
 * Shows the supply state of the processor: which sources are active (AC, DC) and the voltages it
 * monitors. It refreshes on a full update and on each V_MONITOR reply.
 */
using System.Windows;
using System.Windows.Controls;
using Norberio.Protocol;
using SeldeVo.MFL;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.MFL.Settings
{
    /// <summary>
    /// Interaction logic for DiagnoSupply.xaml
    /// </summary>
    public partial class DiagnoSupply : MFLDeviceSettings
    {
        public DiagnoSupply()
        {
            InitializeComponent();
        }

        protected override void UpdateParameters()
        {
            UpdateSupplies();
        }
        
        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {
			if (e.Command == (byte)NETv2Msg.Cmd.V_MONITOR)
                UpdateSupplies();
        }

        private void UpdateSupplies()
        {
            // The text is cleared first because the source names are appended, so both LEDs on
            // give "AC DC " and neither gives an empty field.
            txtSupplySrc.Text = "";

            if(_proc.Status.LedAC)
                txtSupplySrc.Text += "AC ";

            if(_proc.Status.LedDC)
                txtSupplySrc.Text += "DC ";

            // An external DC reading of zero or below is treated as absent and shown as "-".
            if (_proc.VoltMonitor.ExtDc > 0)
                SetVolt(txtExtDC, _proc.VoltMonitor.ExtDc);
            else
                txtExtDC.Text = "-";
            
            // The internal rails are always shown, each formatted by SetVolt with two decimals.
            SetVolt(txtMainRaw, _proc.VoltMonitor.Pos12Raw);
            SetVolt(txtMainDig, _proc.VoltMonitor.Pos5Dig);
            SetVolt(txtMainAn, _proc.VoltMonitor.Pos5Ana);
            
            // The laser field is fed from the negative raw rail, Neg5Raw.
            SetVolt(txtLaser, _proc.VoltMonitor.Neg5Raw);
        }
    }
}
