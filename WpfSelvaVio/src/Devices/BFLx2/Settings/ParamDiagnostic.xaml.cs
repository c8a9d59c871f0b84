/*
 * Diagnostic page that shows a BFLx2 unit's supply voltages and temperatures and keeps them
 * current. IntilizeControls links each text field to its diagnostic parameter through the field's
 * Tag, which UpdateVolt later reads, so it must run before any update. AttachEvents subscribes to
 * every diagnostic parameter. Each change is moved to the UI thread and routed by parameter ID to
 * the one field that shows it. UpdateParameters refreshes all fields at once.
 */
using System.ComponentModel;
using System.Windows.Controls;
using SeldeVo.BFLx2;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    public partial class ParamDiagnostic
    {
        #region Constructors

        public ParamDiagnostic() { InitializeComponent(); }

        #endregion

        #region Overrides

        protected override void IntilizeControls()
        {
            txtVoltageDcIn.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.VIN];
            txtVoltageMain.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_P12V6];
            txtVoltageMainEth.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_P3V3];
            txtVoltageMainLogic.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_P1V1];
            txtVoltageRf.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_P5V];
            txtTempMain.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_TEMP_MAIN];


            // Link Vars
            if (_proc.Config.RfType == RfType.TX)
            {
                // Only TX units have the laser row, which shows the M5V supply.
                txtVoltageLaser.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_M5V];

                txtTempRf.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_TX_TEMP];
            }
            else
            {
                // On non-TX units the laser row is collapsed to zero height and txtVoltageLaser
                // gets no Tag, so UpdateVolt would leave it unchanged; UpdateLaser also checks for
                // TX.
                rowLaser.Height = new System.Windows.GridLength(0);
                // On non-TX units the RF temperature field shows the RX sensor instead of the TX
                // one.
                txtTempRf.Tag = _proc.DiagnosticParameters[(uint)DataId.UserBasic.UserId.DIAGNO_RX_TEMP];

            }
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every diagnostic parameter is subscribed, including any not shown here; those simply
            // match no case in the handler.
            foreach (Parameter p in _proc.DiagnosticParameters.Values)
                p.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            // The base call first stops the processor's background reader, if it has one, and then
            // the per-parameter handlers are removed.
            base.DetachEvents();

            foreach (Parameter p in _proc.DiagnosticParameters.Values)
                p.PropertyChanged -= Parameter_ValueChanged;
        }

        protected override void UpdateParameters()
        {
            UpdateVin();

            UpdateMain();

            UpdateMainEth();

            UpdateMainLogic();

            UpdateRf();

            UpdateLaser();

            UpdateTemperatureMain();

            UpdateTemperatureRf();

        }
        #endregion

        #region Events

        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke is synchronous, so the thread that raised the change waits until the field
            // has been updated on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }

            Parameter param = sender as Parameter;

            if (param != null)
            {
                // Only user-domain parameters are matched, because IDs are compared as raw numbers
                // and could repeat across domains.
                if (param.DomainId == (int)DataId.DomainId.USER)
                {
                    switch ((uint)param.ID)
                    {
                        case (uint)DataId.UserBasic.UserId.VIN:
                            UpdateVin();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_P12V6:
                            UpdateMain();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_P3V3:
                            UpdateMainEth();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_P1V1:
                            UpdateMainLogic();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_P5V:
                            UpdateRf();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_M5V:
                            UpdateLaser();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_TEMP_MAIN:
                            UpdateTemperatureMain();
                            break;
                        case (uint)DataId.UserBasic.UserId.DIAGNO_TX_TEMP:
                        // TX and RX temperatures share one field; only the sensor linked in
                        // IntilizeControls fits the unit.
                        case (uint)DataId.UserBasic.UserId.DIAGNO_RX_TEMP:
                            UpdateTemperatureRf();
                            break;
                    }
                }
            }
        }

        #endregion

        #region UpdateControl

        private void UpdateVin() { UpdateVolt(txtVoltageDcIn); }
        private void UpdateMain() { UpdateVolt(txtVoltageMain); }
        private void UpdateMainEth() { UpdateVolt(txtVoltageMainEth); }
        private void UpdateMainLogic() { UpdateVolt(txtVoltageMainLogic); }
        private void UpdateRf() { UpdateVolt(txtVoltageRf); }

        private void UpdateLaser()
        {
            if (_proc.Config.RfType == RfType.TX)
                UpdateVolt(txtVoltageLaser);
        }

        /// <summary>
        /// Temperatures are shown through UpdateTemp, which is passed the processor's temperature
        /// property along with the field.
        /// </summary>
        private void UpdateTemperatureMain() { UpdateTemp(txtTempMain, _proc.MainBoardTemperature); }
        private void UpdateTemperatureRf() { UpdateTemp(txtTempRf, _proc.MainRfTemperature); }
        #endregion
    }
}
