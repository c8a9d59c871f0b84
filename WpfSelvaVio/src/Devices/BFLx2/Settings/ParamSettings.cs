/*
 * Shows and edits one device's user parameters in a WPF panel: display, LED, Bluetooth, SFP and
 * DC-input alarm settings. IntilizeControls binds each control to an entry of
 * _proc.UserParameters, and UpdateParameters copies current values into all of them. AttachEvents
 * subscribes to every parameter so that a change refreshes only the matching control on the UI
 * thread. EvidenceChanges and Apply compare control values against the parameters, and Apply
 * writes back the ones that differ. The DC-input threshold skips the shared helpers: its control
 * shows the stored number divided by 1000, and Apply multiplies by 1000 before writing.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Brarolio.Core.DataList;
using SeldeVo.BFLx2;
using SeldeVo.Extensions;
using Wpf_SelvaVio.Plugin;
using UserId = SeldeVo.BFLx2.DataId.UserBasic.UserId;

namespace Wpf_SelvaVio.Devices.BFLx2.Settings
{
    /// <summary>
    /// Logique d'interaction pour ParamSettings.xaml
    /// </summary>
    public partial class ParamSettings : BFLx2DeviceSettings
    {
        #region Attributes
        
        private bool _btAvailable;
        #endregion

        #region Constructor

        public ParamSettings()
        {
            InitializeComponent();

            // gridMain exists only after InitializeComponent has built the XAML tree, so this
            // assignment to the base field must come after that call.
            _gridMain = gridMain;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// <see cref="DeviceSettings.IntilizeControls" />
        /// </summary>
        protected override void IntilizeControls()
        {
            //boolean
            DeviceSetting.InitializeComboBox(cmbBtEn, _proc.UserParameters[(uint)UserId.BT_ENABLE]);
            DeviceSetting.InitializeComboBox(cmbSfpEn, _proc.UserParameters[(uint)UserId.SFP_ENABLE]);
            // The detected flag and the factory SFP fields are plain text set once here. Neither
            // the change handler nor UpdateParameters rewrites them, so they keep the values read
            // at this point.
            txtSfpDetected.Text = _proc.UserParameters[(uint)UserId.SFP_DETECT].GetBoolean()
                ? "Yes"
                : "No";
            txtSfpFactoryModel.Text = _proc.UserParameters[(uint)UserId.SFP_MODEL].GetStringValue();
            txtSfpFactoryType.Text = _proc.UserParameters[(uint)UserId.SFP_TYPE].GetStringValue();
            txtSfpFactoryWavelength.Text = _proc.UserParameters[(uint)UserId.SFP_WAVELENGTH].GetStringValue();
            // The user-editable SFP fields go through InitializeTextBox rather than DeviceSetting,
            // and Apply writes them back, unlike the read-only factory fields above.
            InitializeTextBox(txtSfpUserModel, _proc.UserParameters[(uint)UserId.SFP_USER_MODEL]);
            InitializeTextBox(txtSfpUserType, _proc.UserParameters[(uint)UserId.SFP_USER_TYPE]);
            InitializeTextBox(txtSfpUserWavelength, _proc.UserParameters[(uint)UserId.SFP_USER_WAVELENGTH]);

            //uint8
            DeviceSetting.InitializeNumericUpDown(updLedBrightness, _proc.UserParameters[(uint)UserId.LED_BRIGHTNESS]);

            //enum
            DeviceSetting.InitializeComboBox(cmbLedStyle, _proc.UserParameters[(uint)UserId.LED_STYLE],_proc.DataList.Enums);

            //uint8
            DeviceSetting.InitializeNumericUpDown(updDpyBrightness, _proc.UserParameters[(uint)UserId.DPY_BRIGHTNESS]);
            
            //uint16
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.UserParameters[(uint)UserId.DPY_LOW_TIMEOUT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.UserParameters[(uint)UserId.DPY_OFF_TIMEOUT]);
            
            //byte
            DeviceSetting.InitializeComboBox(cmbDpyLockTimeout, _proc.UserParameters[(uint)UserId.DPY_LOCK_TIMEOUT]);
            // The items filled by InitializeComboBox are replaced by four fixed choices. Each Tag
            // holds the number shown in its label, for example "30s" carries Tag 30.
            cmbDpyLockTimeout.Items.Clear();
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem()
            {
                Content = "OFF",
                Tag = 0
            });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem()
            {
                Content = "15s",
                Tag = 15
            });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem()
            {
                Content = "30s",
                Tag = 30
            });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem()
            {
                Content = "60s",
                Tag = 60
            });

            DeviceSetting.InitializeComboBox(cmbDcInAlarmEn, _proc.UserParameters[(uint)UserId.VIN_USER_ALARM_EN]);
            // The threshold is set up by hand instead of through InitializeNumericUpDown. If the
            // entry is not a NumericParameter, the control keeps whatever range it was given in
            // XAML.
            var th = _proc.UserParameters[(uint) UserId.VIN_USER_THRESHOLD_LOW] as NumericParameter;
            if (th != null)
            {
                // The control works in units 1000 times larger than the raw parameter. A raw range
                // of 9000 to 36000 becomes 9.0 to 36.0, stepped by 0.1.
                updDcInAlarmTh.Minimum = th.PhysicalRange.Minimum / 1000.0;
                updDcInAlarmTh.Maximum = th.PhysicalRange.Maximum / 1000.0;
                updDcInAlarmTh.Interval = 0.1;
            }
        }

        /// <summary>
        /// <see cref="DeviceSettings.AttachEvents" />
        /// </summary>
        public override void AttachEvents()
        {
            // The base subscriptions run first; this override only adds parameter listeners.
            base.AttachEvents();

            // Every user parameter is subscribed, including ones with no control here.
            // Parameter_ValueChanged filters them by ID.
            foreach (Parameter parameter in _proc.UserParameters.Values)
            {
                parameter.PropertyChanged += Parameter_ValueChanged;
            }
        }

        /// <summary>
        /// <see cref="DeviceSettings.DetachEvents" />
        /// </summary>
        public override void DetachEvents()
        {
            base.DetachEvents();

            // Mirrors AttachEvents. Without this, each parameter keeps a reference to this panel
            // and keeps calling its handler after the panel is gone.
            foreach (Parameter parameter in _proc.UserParameters.Values)
            {
                parameter.PropertyChanged -= Parameter_ValueChanged;
            }
        }

        private void Parameter_ValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged can be raised off the UI thread. Invoke re-runs this handler on the
            // dispatcher thread and blocks the raising thread until it finishes.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }
            if (!(sender is Parameter parameter)) return;
            // Only parameters with DomainId 0 are mapped onto UserId values. Others are ignored
            // even if their numeric ID matches.
            if (parameter.DomainId != 0) return;
            // e.PropertyName is not checked, so any property change on a mapped parameter
            // refreshes its control. IDs without a case, such as SFP_DETECT or SFP_MODEL, fall to
            // default and change nothing.
            switch ((UserId)parameter.ID)
            {
                case UserId.DPY_BRIGHTNESS:
                    UpdateDisplayBrightness();
                    break;
                case UserId.DPY_LOW_TIMEOUT:
                    UpdateDisplayLowTimeout();
                    break;
                case UserId.DPY_OFF_TIMEOUT:
                    UpdateDisplayOffTimeout();
                    break;
                case UserId.DPY_LOCK_TIMEOUT:
                    UpdateDisplayLockTimeout();
                    break;
                case UserId.LED_BRIGHTNESS:
                    UpdateLedBrightness();
                    break;
                case UserId.LED_STYLE:
                    UpdateLedStyle();
                    break;
                case UserId.BT_ENABLE:
                    UpdateBt();
                    break;
                case UserId.SFP_ENABLE:
                    UpdateSfp();
                    break;
                case UserId.VIN_USER_ALARM_EN:
                    UpdateDcInAlarmEn();
                    break;
                case UserId.VIN_USER_THRESHOLD_LOW:
                    UpdateDcInAlarmTh();
                    break;
                case UserId.SFP_USER_MODEL:
                    UpdateSfpUserModel();
                    break;
                case UserId.SFP_USER_TYPE:
                    UpdateSfpUserType();
                    break;
                case UserId.SFP_USER_WAVELENGTH:
                    UpdateSfpUserWavelength();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// <see cref="DeviceSettings.UpdateParameters" />
        /// </summary>
        protected override void UpdateParameters()
        {
            // Refreshes the same thirteen controls that the change handler can refresh one by one.
            UpdateDisplayBrightness();
            UpdateDisplayLowTimeout();
            UpdateDisplayOffTimeout();
            UpdateDisplayLockTimeout();
            UpdateLedBrightness();
            UpdateLedStyle();
            UpdateBt();
            UpdateSfp();
            UpdateDcInAlarmEn();
            UpdateDcInAlarmTh();
            UpdateSfpUserModel();
            UpdateSfpUserType();
            UpdateSfpUserWavelength();
        }

        /// <summary>
        /// <see cref="DeviceSettings.EvidenceChanges" />
        /// </summary>
        protected override void EvidenceChanges()
        {
            // Each editable control is passed to CheckChanged. The threshold is handled separately
            // below because its control value is scaled.
            DeviceSetting.CheckChanged(updDpyBrightness);
            DeviceSetting.CheckChanged(updDpyLowTimeout);
            DeviceSetting.CheckChanged(updDpyOffTimeout);
            DeviceSetting.CheckChanged(cmbDpyLockTimeout);
            DeviceSetting.CheckChanged(updLedBrightness);
            DeviceSetting.CheckChanged(cmbLedStyle);
            DeviceSetting.CheckChanged(cmbBtEn);
            DeviceSetting.CheckChanged(cmbSfpEn);
            DeviceSetting.CheckChanged(txtSfpUserModel);
            DeviceSetting.CheckChanged(txtSfpUserType);
            DeviceSetting.CheckChanged(txtSfpUserWavelength);
            DeviceSetting.CheckChanged(cmbDcInAlarmEn);

            var th = _proc.UserParameters[(uint)UserId.VIN_USER_THRESHOLD_LOW] as NumericParameter;
            if (th != null)
            {
                // The stored value is divided by 1000 so it is compared in the same units the
                // control shows.
                DeviceSetting.CheckChanged(updDcInAlarmTh, th.NumericValue / 1000.0);
            }
        }

        /// <summary>
        /// Update the numeric udpdown with the value of the parameter.
        /// </summary>
        private void UpdateDisplayBrightness()
        {
            DeviceSetting.SetValue(updDpyBrightness);
        }

        /// <summary>
        /// Update the numeric udpdown with the value of the parameter.
        /// </summary>
        private void UpdateDisplayLowTimeout()
        {
            DeviceSetting.SetValue(updDpyLowTimeout);
        }

        /// <summary>
        /// Update the numeric udpdown with the value of the parameter.
        /// </summary>
        private void UpdateDisplayOffTimeout()
        {
            DeviceSetting.SetValue(updDpyOffTimeout);
        }

        /// <summary>
        /// Update the combobox with the value of the parameter.
        /// </summary>
        private void UpdateDisplayLockTimeout()
        {
            DeviceSetting.SetValue(cmbDpyLockTimeout);
        }

        /// <summary>
        /// Update the numeric udpdown with the value of the parameter.
        /// </summary>
        private void UpdateLedBrightness()
        {
            DeviceSetting.SetValue(updLedBrightness);
        }

        /// <summary>
        /// Update the combobox with the value of the parameter.
        /// </summary>
        private void UpdateLedStyle()
        {
            DeviceSetting.SetValue(cmbLedStyle);
        }

        /// <summary>
        /// Update the combobox with the value of the parameter.
        /// </summary>
        private void UpdateBt()
        {
            DeviceSetting.SetValue(cmbBtEn);
        }

        /// <summary>
        /// Update the combobox with the value of the parameter.
        /// </summary>
        private void UpdateSfp()
        {
            DeviceSetting.SetValue(cmbSfpEn);
        }

        /// <summary>
        /// Update the DC In Alarm enable combobox.
        /// </summary>
        private void UpdateDcInAlarmEn()
        {
            DeviceSetting.SetValue(cmbDcInAlarmEn);
        }

        /// <summary>
        /// Update the DC In Alarm threshold numeric updown.
        /// </summary>
        private void UpdateDcInAlarmTh()
        {
            var th = _proc.UserParameters[(uint)UserId.VIN_USER_THRESHOLD_LOW] as NumericParameter;
            if (th != null)
            {
                // Converts the raw value to the control's scale, for example 11500 is shown as
                // 11.5. If the entry is not a NumericParameter, the control is left as it was.
                updDcInAlarmTh.Value = th.NumericValue / 1000.0;
            }
        }

        /// <summary>
        /// Update the text box with the value of the parameter.
        /// </summary>
        private void UpdateSfpUserModel()
        {
            DeviceSetting.SetValue(txtSfpUserModel);
        }

        /// <summary>
        /// Update the text box with the value of the parameter.
        /// </summary>
        private void UpdateSfpUserType()
        {
            DeviceSetting.SetValue(txtSfpUserType);
        }

        /// <summary>
        /// Update the text box with the value of the parameter.
        /// </summary>
        private void UpdateSfpUserWavelength()
        {
            DeviceSetting.SetValue(txtSfpUserWavelength);
        }

        /// <summary>
        /// <see cref="DeviceSettings.Apply"/>
        /// </summary>
        public override bool Apply()
        {
            var packetSent = false;

            // `|=` on bools does not short-circuit. Every UpdateParameter call below runs even
            // after an earlier one has already returned true.
            packetSent |= UpdateParameter(cmbDcInAlarmEn);

            var th = _proc.UserParameters[(uint)UserId.VIN_USER_THRESHOLD_LOW] as NumericParameter;
            // An empty control (Value is null) sends nothing for the threshold.
            if (th != null && updDcInAlarmTh.Value.HasValue)
            {
                // Scales back to raw units: 11.5 becomes 11500.0. The comparison is exact on
                // doubles, so any difference triggers a write.
                double newValue = (updDcInAlarmTh.Value.Value * 1000.0);
                if (newValue != th.NumericValue)
                {   
                    // Written directly rather than through UpdateParameter, because the value must
                    // be rescaled first.
                    _proc.SendCmd_DataListWriteData(th,newValue);
                    packetSent |= true;
                }
            }
            packetSent |= UpdateParameter(cmbBtEn);
            packetSent |= UpdateParameter(cmbSfpEn);
            packetSent |= UpdateParameter(txtSfpUserModel);
            packetSent |= UpdateParameter(txtSfpUserType);
            packetSent |= UpdateParameter(txtSfpUserWavelength);
            packetSent |= UpdateParameter(updDpyBrightness);
            packetSent |= UpdateParameter(updDpyLowTimeout);
            packetSent |= UpdateParameter(updDpyOffTimeout);
            packetSent |= UpdateParameter(cmbDpyLockTimeout);
            packetSent |= UpdateParameter(updLedBrightness);
            packetSent |= UpdateParameter(cmbLedStyle);

            // Returns true when at least one write was sent, counting the threshold and every
            // UpdateParameter call above.
            return packetSent;
        }
        #endregion
    }
}
