/*
 * Shows and edits one antenna channel of the device: its name, on/off switch, RF selection and
 * booster mode, plus read-only booster voltage and current readings. InitDevice picks the antenna
 * from the processor by channel index. IntilizeControls then binds each control to that antenna's
 * user parameters. AttachEvents subscribes one handler to every processor and antenna parameter,
 * so a value change refreshes only the affected controls, on the UI thread. The booster mode
 * decides which measurements are shown, and together with the on flag and overload status it sets
 * the channel indicator color.
 */
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.MRK16;
using static Norberio.Protocol.Msg;
using Wpf_SelvaVio.Plugin;
using static SeldeVo.MRK16.DataId;
using Brarolio.Core.DataList;
using System.Windows.Media;
using System.Windows;

namespace Wpf_SelvaVio.Devices.MRK16.Settings
{
    /// <summary>
    /// ParamRf.xaml 的交互逻辑
    /// </summary>
    public partial class ParamRf : MRK16DeviceSettings
    {
        /// <summary>
        /// Antenna for this channel, set in InitDevice. IntilizeControls, AttachEvents and the
        /// update methods all dereference it, so InitDevice must run before any of them.
        /// </summary>
        protected Antenna _antenna;

        public ParamRf() : base()
        {
            InitializeComponent();
            this._gridMain = this.gridMain;
        }

        protected override void InitDevice()
        {
            base.InitDevice();

            // Looks up the antenna by the channel index; the assert then catches a missing entry.
            _antenna = _proc.Antennas[ChIndex];
            ExceptionHandler.Assert(_antenna != null, "");
        }

        protected override void IntilizeControls()
        {
            // Limits typing to the antenna name's size so an entered name fits the parameter.
            txtName.MaxLength = _antenna.Name.Size;
            this.InitializeTextBox(this.txtName,
                _antenna.UserParameters[(uint)UserBasic.UserId.ANTENNA_NAME]);

            // The channel index is zero based and the shown ID is one based, so channel index 0
            // displays as 1.
            anntennaId.ID = _chIndex + 1;

            DeviceSetting.InitializeCheckBox(this.chkOn, _antenna.UserParameters[(uint)UserBasic.UserId.ANTENNA_ON]);
            DeviceSetting.InitializeComboBox(this.cmbRf, this._antenna.UserParameters[(uint)UserBasic.UserId.RF]);
            // Each item carries its enum value in Tag and its visible label in Content; the items
            // are added after the combo box is bound to the RF parameter.
            cmbRf.Items.Add(new ComboBoxItem() { Content = "A-", Tag = RF.A });
            cmbRf.Items.Add(new ComboBoxItem() { Content = "-B", Tag = RF.B });
            cmbRf.Items.Add(new ComboBoxItem() { Content = "AB", Tag = RF.AB });

            DeviceSetting.InitializeComboBox(this.cmbBooster, this._antenna.UserParameters[(uint)UserBasic.UserId.BOOSTER]);
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "OFF", Tag = Booster.Off });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "A-", Tag = Booster.A });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "-B", Tag = Booster.B });
            cmbBooster.Items.Add(new ComboBoxItem() { Content = "AB", Tag = Booster.AB });
        }

        public override void AttachEvents()
        {
            base.AttachEvents();
            // Subscribes to both processor and antenna parameters, and the handler dispatches on
            // parameter ID alone, whichever collection raised the event.
            _antenna.DataChanged += OnDeviceDataChanged;
            _antenna.ErrorResponse += OnDeviceErrorResponse;
            foreach (Parameter param in _proc.UserParameters.Values)
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }
            foreach (Parameter param in _antenna.UserParameters.Values)
            {
                param.PropertyChanged += Parameter_ValueChanged;
            }
        }

        public override void DetachEvents()
        {
            base.DetachEvents();
            // Removes exactly what AttachEvents added, on the same antenna object, so the view
            // stops receiving events once detached.
            _antenna.DataChanged -= OnDeviceDataChanged;
            _antenna.ErrorResponse -= OnDeviceErrorResponse;
            foreach (Parameter param in _proc.UserParameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }
            foreach (Parameter param in _antenna.UserParameters.Values)
            {
                param.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        /// <summary>
        /// Device data events trigger no refresh here; displayed values follow the parameter
        /// PropertyChanged notifications instead.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
        }

        protected override void UpdateParameters()
        {
            // Full refresh of the editable controls. UpdateBooster also refreshes the four
            // measurement fields and the indicator color.
            UpdateAntennaName();
            UpdateAntennaOn();
            UpdateRf();
            UpdateBooster();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Parameter events can arrive off the UI thread. The call is re-run synchronously on
            // the dispatcher and the original call returns, so the code below always runs on the
            // UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => {
                    Parameter_ValueChanged(sender, e);
                }));
                return;
            }

            if (!(sender is Parameter param))
                return;

            // Only domain 0 parameters are handled; any other domain returns without touching
            // controls.
            if (param.DomainId != 0)
                return;

            switch (param.ID)
            {
                case (int)UserBasic.UserId.ANTENNA_NAME:
                    UpdateAntennaName();
                    break;
                case (int)UserBasic.UserId.RF:
                    UpdateRf();
                    break;

                // A booster change alters which measurements are valid and the indicator color, so
                // the booster-dependent fields and the on state are both refreshed.
                case (int)UserBasic.UserId.BOOSTER:
                    UpdateBooster();
                    UpdateAntennaOn();
                    break;

                case (int)UserBasic.UserId.ANTENNA_ON:
                    UpdateAntennaOn();
                    break;

                case (int)UserBasic.UserId.V_MEAS_A:
                    UpdateVoltA();
                    break;

                case (int)UserBasic.UserId.V_MEAS_B:
                    UpdateVoltB();
                    break;

                case (int)UserBasic.UserId.I_MEAS_A:
                    UpdateCurrentA();
                    break;

                case (int)UserBasic.UserId.I_MEAS_B:
                    UpdateCurrentB();
                    break;
            }
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(this.txtName);
            DeviceSetting.CheckChanged(this.chkOn);
            DeviceSetting.CheckChanged(this.cmbRf);
            DeviceSetting.CheckChanged(this.cmbBooster);
        }

        private void UpdateAntennaName()
        {
            DeviceSetting.SetValue(this.txtName);
        }

        private void UpdateAntennaOn()
        {
            DeviceSetting.SetValue(this.chkOn);
            // The color depends on the on flag, so it is recomputed whenever the on value is
            // redisplayed.
            UpdateAntennaIdColor();
        }

        private void UpdateRf()
        {
            DeviceSetting.SetValue(this.cmbRf);
        }

        private void UpdateBooster()
        {
            DeviceSetting.SetValue(this.cmbBooster);
            UpdateVoltA();
            UpdateVoltB();
            UpdateCurrentA();
            UpdateCurrentB();
            UpdateAntennaIdColor();
        }

        private void UpdateVoltA()
        {
            // Side A readings are shown only when booster A or AB is active. For example, with
            // booster B this field shows "-" while UpdateVoltB shows V_MEAS_B.
            switch (_antenna.Booster)
            {
                case Booster.A:
                case Booster.AB:
                    SetVolt(this.txtVoltA, this._antenna.UserParameters[(uint)UserBasic.UserId.V_MEAS_A]);
                    break;
                default:
                    txtVoltA.Text = "-";
                    break;
            }
        }

        private void UpdateVoltB()
        {
            switch (_antenna.Booster)
            {
                case Booster.B:
                case Booster.AB:
                    SetVolt(this.txtVoltB, this._antenna.UserParameters[(uint)UserBasic.UserId.V_MEAS_B]);
                    break;
                default:
                    txtVoltB.Text = "-";
                    break;
            }
        }

        private void UpdateCurrentA()
        {
            switch (_antenna.Booster)
            {
                case Booster.A:
                case Booster.AB:
                    UpdateCurrentMilliAmpere(this.txtCurrA, this._antenna.UserParameters[(uint)UserBasic.UserId.I_MEAS_A]);
                    break;
                default:
                    txtCurrA.Text = "-";
                    break;
            }
        }

        private void UpdateCurrentB()
        {
            switch (_antenna.Booster)
            {
                case Booster.B:
                case Booster.AB:
                    UpdateCurrentMilliAmpere(this.txtCurrB, this._antenna.UserParameters[(uint)UserBasic.UserId.I_MEAS_B]);
                    break;
                default:
                    txtCurrB.Text = "-";
                    break;
            }
        }

        private void UpdateAntennaIdColor()
        {
            // Gray when the antenna is off; otherwise GetAntennaOnColor picks the color from
            // overload and booster state.
            if (_antenna.IsOn)
                anntennaId.PowerColor = GetAntennaOnColor();
            else
                anntennaId.PowerColor = Brushes.Gray;
        }

        private Brush GetAntennaOnColor()
        {
            // Channel index 0 checks the RF1 overload flags and any other index checks RF2; an
            // overload on either side A or B counts.
            bool overload = (_chIndex == 0)
                ? _proc.Status.RF1AOverload || _proc.Status.RF1BOverload
                : _proc.Status.RF2AOverload || _proc.Status.RF2BOverload;

            // Overload takes precedence: with channel index 1 and RF2B overloaded the color is red
            // even if the booster is on. Without overload, blue means the booster is active and
            // green means it is Off.
            if (overload)
                return Brushes.Red;

            if (_antenna.Booster != Booster.Off)
                return Brushes.Blue;

            return Brushes.Green;
        }

        public override bool Apply()
        {
            bool ret = false;
            // Uses |= rather than || so every UpdateParameter call runs even after one returns
            // true. The result is true if any of them returned true.
            ret |= UpdateParameter(this.txtName);
            ret |= UpdateParameter(this.chkOn);
            ret |= UpdateParameter(this.cmbRf);
            ret |= UpdateParameter(this.cmbBooster);
            return ret;
        }
    }
}
