/*
 * Edits the processor's display and battery options: display brightness, low and off timeouts, and
 * battery data. Each control is bound to its _proc parameter in IntilizeControls and kept current
 * through PropertyChanged notifications moved onto the UI thread. EvidenceChanges marks edited
 * controls, and Apply writes them back.
 */
using System;
using System.Windows.Controls;

using SeldeVo;
using SeldeVo.DataList;

using static Norberio.Protocol.Msg;

using Wpf_SelvaVio.Plugin;


namespace Wpf_SelvaVio.Devices.RPU500.Settings
{
    /// <summary>
    /// Logica di interazione per ParamSettings.xaml
    /// </summary>
    public partial class ParamSettings : RPU500DeviceSettings
    {
        public ParamSettings()
        {
            InitializeComponent();
            // Stores the XAML root grid in the inherited _gridMain field.
            _gridMain = gridMain;
        }

        protected override void IntilizeControls()
        {

            // Each control is bound to its parameter here; later SetValue, CheckChanged and
            // UpdateParameter calls pass only the control.
            DeviceSetting.InitializeNumericUpDown(updDpyBrightness, _proc.Parameters[SeldeVo.RPU500.DataId.UserBasic.DPY_BR]);
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[SeldeVo.RPU500.DataId.UserBasic.DPY_LOW_TIMEOUT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[SeldeVo.RPU500.DataId.UserBasic.DPY_OFF_TIMEOUT]);
            DeviceSetting.InitializeComboBox(cmbBatteryData, _proc.Parameters[SeldeVo.RPU500.DataId.UserBasic.BATTERY_DATA], _proc.DataList.Enums);
        }
        public override void AttachEvents()
        {
            base.AttachEvents();
            // Only processor parameters are watched, since every control here maps to one.
            foreach (var par in _proc.Parameters.Values)
                par.PropertyChanged += Parameter_ValueChanged;
        }
        public override void DetachEvents()
        {
            base.DetachEvents();
            foreach (var par in _proc.Parameters.Values)
                par.PropertyChanged -= Parameter_ValueChanged;
        }
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications from other threads are re-run synchronously on the UI thread before
            // any control is touched.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => { Parameter_ValueChanged(sender, e); }));
                return;
            }
            // Only DomainId 0 parameters with one of these four IDs update a control; others are
            // ignored.
            if (sender is Parameter param && param.DomainId == 0)
            {
                switch (param.ID)
                {
                    case SeldeVo.RPU500.DataId.UserBasic.DPY_BR: UpdateDisplayBrightness(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.DPY_LOW_TIMEOUT: UpdateDisplayLowTimeout(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.DPY_OFF_TIMEOUT: UpdateDisplayOffimeout(); break;
                    case SeldeVo.RPU500.DataId.UserBasic.BATTERY_DATA: UpdateBatteryData(); break;
				}
            }
        }
        protected override void UpdateParameters()
        {
            // Refreshes all four controls from their current parameter values.
            UpdateDisplayBrightness();
            UpdateDisplayLowTimeout();
            UpdateDisplayOffimeout();
            UpdateBatteryData();
        }
        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(updDpyBrightness);
            DeviceSetting.CheckChanged(updDpyLowTimeout);
            DeviceSetting.CheckChanged(updDpyOffTimeout);
            DeviceSetting.CheckChanged(cmbBatteryData);
        }
        private void UpdateDisplayBrightness()
        {
            DeviceSetting.SetValue(updDpyBrightness);
        }
        private void UpdateDisplayLowTimeout()
        {
            DeviceSetting.SetValue(updDpyLowTimeout);
        }
        private void UpdateDisplayOffimeout()
        {
            DeviceSetting.SetValue(updDpyOffTimeout);
        }
        private void UpdateBatteryData()
        {
            DeviceSetting.SetValue(cmbBatteryData);
        }
        public override bool Apply()
        {
            bool applied = false;

            // |= evaluates every call, so each control is written even after an earlier one
            // reports a change; the result is true if any reported one.
            applied |= UpdateParameter(updDpyBrightness);
            applied |= UpdateParameter(updDpyLowTimeout);
            applied |= UpdateParameter(updDpyOffTimeout);
            applied |= UpdateParameter(cmbBatteryData);
            return applied;
        }
    }
}
