/*
 * Settings page for the Exp2 expansion board. It binds a fiber-optic activation combo box to a
 * device parameter, shows the board's serial, model and hardware labels, and displays optical
 * power, temperatures and voltages taken from the processor's user parameters. IntilizeControls
 * sets up the controls once. AttachEvents hooks every user parameter so Parameter_ValueChanged can
 * refresh only the affected readout, and DetachEvents removes those hooks again. Optical levels
 * and the amplifier voltage depend on the activation parameter, and Apply writes back the combo
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.IconPacks;
using Brarolio.Core.DataList;
using static SeldeVo.MRK16.DataId;

using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// Interaction logic for ParamExp2Board.xaml
    /// </summary>
    public partial class ParamExp2Board : MRK16DeviceSettings
    {
        public ParamExp2Board()
        {
            InitializeComponent();
            // _gridMain is assigned after InitializeComponent, because gridMain exists only once
            // the XAML has been loaded.
            _gridMain = this.gridMain;
        }

        protected override void IntilizeControls()
        {
            // The second temperature row is collapsed unless the configured board is Exp2;
            // UpdateTemp makes the same check, so txtT2 is not written while hidden.
            if (_proc.Config.ExpBoard != SeldeVo.MRK16.ExpBoardType.Exp2)
                this.rowT2.Height = new GridLength(0);

            DeviceSetting.InitializeComboBox(cmbFiberOptActivation, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_ACTIVATION]);

            lblSerial.Text = _proc.UserParameters[(uint)UserBasic.UserId.EXP2_SERIAL].GetStringValue();
            lblModel.Text = _proc.AuxBoardId.Model;
            lblHwRev.Text = _proc.AuxBoardId.HWRev.ToString();
            lblHwOpt.Text = _proc.AuxBoardId.Option.ToString();

        }


        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every user parameter is subscribed, not only the Exp2 ones, and the handler filters
            // by domain and ID. DetachEvents must run before AttachEvents is called again, or each
            // change would be handled twice.
            foreach (var param in _proc.UserParameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var param in _proc.UserParameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update of the parameters may be triggered by another thread
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the UI thread has re-run this handler, so
                // controls are only touched on the dispatcher thread.
                this.Dispatcher.Invoke(() => { Parameter_ValueChanged(sender, e); });
                return;
            }

            if (sender is Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {


                    case (int)UserBasic.UserId.EXP2_OPT_ACTIVATION:
                        UpdateFiberOpticaActivation();
                        // After activation changes, its value is read back from the device, and
                        // the voltage and optical readouts are refreshed because both switch
                        // between real values and '-' according to activation.
                        _proc.SendCmd_DataListReadData(_proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_ACTIVATION]);
                        UpdateVoltages();
                        UpdateOpticalPowerLevels();
                        break;

                    case (int)UserBasic.UserId.EXP2_OPT_LEV_A:
                    case (int)UserBasic.UserId.EXP2_OPT_LEV_B:
                        UpdateOpticalPowerLevels();
                        break;
                    case (int)UserBasic.UserId.EXP2_TEMP_PWR_SUPPLY:
                    case (int)UserBasic.UserId.EXP2_TEMP_OPT_AMP:
                        UpdateTemp();
                        break;

                    case (int)UserBasic.UserId.EXP2_VOLT_3V3:
                    case (int)UserBasic.UserId.EXP2_VOLT_VAMP:
                        UpdateVoltages();
                        break;

                }

            }
        }



        protected override void _OnDeviceDataChanged(Norberio.Protocol.Msg.DataChangedEventArgs e)
        {

        }


        protected override void UpdateParameters()
        {
            UpdateFiberOpticaActivation();
            UpdateOpticalPowerLevels();
            UpdateTemp();
            UpdateVoltages();
        }


        private void UpdateFiberOpticaActivation() { DeviceSetting.SetValue(cmbFiberOptActivation); }


        private void UpdateOpticalPowerLevels()
        {
            // Any nonzero activation counts as on here, whereas UpdateVoltages requires a value
            // above zero.
            if (_proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_ACTIVATION].GetDoubleValue() != 0)
            {
                UpdateOptPowerLevel(lblOptLevA, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_LEV_A]);
                UpdateOptPowerLevel(lblOptLevB, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_LEV_B]);
            }
            else
            {
                lblOptLevA.Text = "-";
                lblOptLevB.Text = "-";
            }
        }


        private void UpdateTemp()
        {
            UpdateTemp(txtT1, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_TEMP_PWR_SUPPLY]);

            // Matches the row check in IntilizeControls: the optical-amplifier temperature is
            // shown only for an Exp2 board.
            if (_proc.Config.ExpBoard == SeldeVo.MRK16.ExpBoardType.Exp2)
                UpdateTemp(txtT2, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_TEMP_OPT_AMP]);
        }


        private void UpdateVoltages()
        {
            SetVolt(txt3V3, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_VOLT_3V3]);
            if (_proc.UserParameters[(uint)UserBasic.UserId.EXP2_OPT_ACTIVATION].GetDoubleValue() > 0)
                SetVolt(txtVAmp, _proc.UserParameters[(uint)UserBasic.UserId.EXP2_VOLT_VAMP]);
            else
                txtVAmp.Text = "-";
        }


        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(cmbFiberOptActivation);
        }


        public override bool Apply()
        {
            bool needReboot = false;

            // The result of UpdateParameter for the combo box is OR-ed into needReboot and
            // returned unchanged.
            needReboot |= UpdateParameter(cmbFiberOptActivation);

            return needReboot;
        }


        private void UpdateOptPowerLevel(TextBlock control, Parameter parameter)
        {
            // A positive level in mW is also shown in dBm as 10·log10(mW): 0.5 mW gives '0.50 mW;
            // -3.0 dBm' and 1 mW gives 0 dBm. Zero or negative levels skip the dBm part, since
            // log10 of them is -infinity or NaN.
            double lev = parameter.GetDoubleValue();

            if (lev > 0)
                control.Text = $"{lev:F2} mW; {10 * Math.Log10(lev):F1} dBm";
            else
                control.Text = $"{lev:F2} mW";
        }
    }
}
