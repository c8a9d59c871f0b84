/*
 * This panel ties the MTP60 controls for Bluetooth, battery, LED and display to the processor's
 * domain-0 parameters, keeps them in step with the device, and writes edited values back.
 * IntilizeControls fills the combo boxes and numeric fields from those parameters and hides the
 * Bluetooth group when the device reports it as unavailable. AttachEvents subscribes to every
 * parameter and to the first six AA battery profiles, so a change made elsewhere refreshes the
 * matching control on the UI thread. UpdateParameters refreshes all the controls, EvidenceChanges
 * marks the edited ones, and Apply passes each control to UpdateParameter and ORs the results. The
 * Bluetooth steps depend on _btAvailable, so IntilizeControls has to run before the other methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Brarolio.Core.Data;
using Brarolio.Core.DataList;
using SeldeVo.MTP60;
using Wpf_SelvaVio.Plugin;
using Device = SeldeVo.MTP60.MTP60;
using Proc = SeldeVo.MTP60.Proc;

namespace Wpf_SelvaVio.Devices.MTP60.Settings
{
    public partial class ParamSettings : MTP60DeviceSettings
    {
        #region Parameter ids

        /// <summary>
        /// Parameter_ValueChanged reacts only to parameters in this domain. The IDs below are keys
        /// into _proc.Parameters.
        /// </summary>
        private const int DOMAIN_DEVICE = 0;

        private const int PARAM_LedFlashing = 200;
        private const int PARAM_LedLevel = 201;
        private const int PARAM_BatteryType = 202;
        private const int PARAM_DpyBrightness = 203;
        private const int PARAM_DpyDimT = 204;
        private const int PARAM_DpyOffT = 205;
        private const int PARAM_DpyOrientation = 206;
        private const int PARAM_BT_En = 209;
        private const int PARAM_BT_Avail = 210;
        private const int PARAM_DpyLockTimeout = 218;
        private const int PARAM_BatteryMode = 223;
        private const int PARAM_BT_Mode = 226;
        private const int PARAM_BT_PasscodeEn = 227;
        private const int PARAM_CustomAABatteryAH = 232;

        #endregion

        #region Constructor

        /// <summary>
        /// Set once in IntilizeControls from PARAM_BT_Avail. Every Bluetooth refresh, change check
        /// and apply is skipped while it is false, so the collapsed controls that were never
        /// initialised are not touched.
        /// </summary>
        private bool _btAvailable;

        public ParamSettings()
        {
            InitializeComponent();
            // Stores the XAML root grid in the base class field _gridMain.
            _gridMain = gridMain;
        }

        #endregion

        #region MTP60DeviceSettings

        protected override void IntilizeControls()
        {
            // The parameter counts as available only when its value is above zero. At zero or
            // below, the Bluetooth controls stay uninitialised and their group is collapsed.
            _btAvailable = _proc.Parameters[PARAM_BT_Avail].GetDoubleValue() > 0;
            if (_btAvailable)
            {
                DeviceSetting.InitializeComboBox(cmbBtEn, _proc.Parameters[PARAM_BT_En]);
                DeviceSetting.InitializeComboBox(cmbBtMode, _proc.Parameters[PARAM_BT_Mode], _proc.DataList.Enums);
                DeviceSetting.InitializeComboBox(cmbBtPasscodeEnable, _proc.Parameters[PARAM_BT_PasscodeEn]);
            }
            else
            {
                grbBt.Visibility = Visibility.Collapsed;
            }

            DeviceSetting.InitializeComboBox(cmbBatteryMode, _proc.Parameters[PARAM_BatteryMode], _proc.DataList.Enums);
            // The battery type list is built by hand, so its items always appear in the fixed key
            // order 5, 0, 1, 3, 2, 4, whatever order the enum uses. Keys the enum lacks are
            // skipped. If the parameter is not an EnumParameter, the combo stays empty and its Tag
            // is never set.
            if (_proc.Parameters[PARAM_BatteryType] is EnumParameter p)
            {
                // Each pair is cast to a nullable so FirstOrDefault returns null when no key
                // matches. A plain default pair would have key 0 and could not be told apart from
                // a real entry with key 0. Each item's Tag holds the enum key, for example 5 for
                // the first item.
                KeyValuePair<int, EnumValue>? kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 5);
                if (kv.HasValue)
                    cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 0);
                if (kv.HasValue)
                    cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 1);
                if (kv.HasValue) cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 3);
                if (kv.HasValue) cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 2);
                if (kv.HasValue) cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                kv = p.Enum.Values.Select(x => (KeyValuePair<int, EnumValue>?)x).FirstOrDefault(x => x.Value.Key == 4);
                if (kv.HasValue) cmbBatteryType.Items.Add(new ComboBoxItem() { Content = kv.Value.Value.Display, Tag = kv.Value.Key });

                // The combo's own Tag holds the parameter, while each item's Tag holds an enum
                // key.
                cmbBatteryType.Tag = p;
            }

            DeviceSetting.InitializeNumericUpDown(updLedBrightness, _proc.Parameters[PARAM_LedLevel]);
            DeviceSetting.InitializeComboBox(cmbLedStyle, _proc.Parameters[PARAM_LedFlashing], _proc.DataList.Enums);

            DeviceSetting.InitializeNumericUpDown(updDpyBrightness, _proc.Parameters[PARAM_DpyBrightness]);
            DeviceSetting.InitializeNumericUpDown(updDpyLowTimeout, _proc.Parameters[PARAM_DpyDimT]);
            DeviceSetting.InitializeNumericUpDown(updDpyOffTimeout, _proc.Parameters[PARAM_DpyOffT]);
            DeviceSetting.InitializeComboBox(cmbDpyDir, _proc.Parameters[PARAM_DpyOrientation], _proc.DataList.Enums);
            // The items from the helper are cleared at once and replaced by four fixed choices
            // whose Tag is the timeout in seconds. For example, "30s" carries Tag 30 and "OFF"
            // carries 0.
            DeviceSetting.InitializeComboBox(cmbDpyLockTimeout, _proc.Parameters[PARAM_DpyLockTimeout]);
            cmbDpyLockTimeout.Items.Clear();
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem() { Content = "OFF", Tag = 0 });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem() { Content = "15s", Tag = 15 });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem() { Content = "30s", Tag = 30 });
            cmbDpyLockTimeout.Items.Add(new ComboBoxItem() { Content = "60s", Tag = 60 });
        }

        /// <summary>
        /// AttachEvents and DetachEvents must stay mirror images: the same two handlers on all
        /// parameters and on BatteryAAProfiles 0 to 5. The loops index six profiles, so that
        /// collection needs at least six entries.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();

            // Every parameter is subscribed, not only the ones shown on this page. The handler
            // filters them by domain and ID.
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;

            // battery AA profiles
            for (int i = 0; i < 6; i++)
                _proc.BatteryAAProfiles[i].DataChanged += ParamBatteryProfile_DataChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;

            // battery AA profiles
            for (int i = 0; i < 6; i++)
                _proc.BatteryAAProfiles[i].DataChanged -= ParamBatteryProfile_DataChanged;
        }

        private void ParamBatteryProfile_DataChanged(object sender, int e)
        {
            // Events may arrive from a non-UI thread. The handler then calls itself again through
            // the synchronous Dispatcher.Invoke, so the refresh runs on the UI thread before the
            // event source continues.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => ParamBatteryProfile_DataChanged(sender, e));
                return;
            }

            UpdateCustomAABattery();
        }

        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Same marshalling as the profile handler: the body below runs only on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }

            // Device-domain IDs with no case below, such as PARAM_BT_Avail, are ignored.
            // Parameters from other domains with the same numbers are ignored as well.
            if (sender is Parameter p && p.DomainId == DOMAIN_DEVICE)
            {
                switch (p.ID)
                {
                    case PARAM_LedFlashing:
                        UpdateLedStyle();
                        break;

                    case PARAM_LedLevel:
                        UpdateLedBrightness();
                        break;

                    case PARAM_BatteryType:
                        UpdateBatteryType();
                        break;

                    case PARAM_BT_En:
                        UpdateBtPower();
                        break;

                    case PARAM_DpyBrightness:
                        UpdateDisplayBrightness();
                        break;

                    case PARAM_DpyDimT:
                        UpdateDisplayLowTimeout();
                        break;

                    case PARAM_DpyOffT:
                        UpdateDisplayOffTimeout();
                        break;

                    case PARAM_DpyOrientation:
                        UpdateDisplayDirection();
                        break;

                    case PARAM_DpyLockTimeout:
                        UpdateDisplayLockTimeout();
                        break;

                    case PARAM_CustomAABatteryAH:
                        UpdateCustomAABattery();
                        break;

                    case PARAM_BatteryMode:
                        UpdateBatteryMode();
                        break;


                    case PARAM_BT_Mode:
                        UpdateBtMode();
                        break;

                    case PARAM_BT_PasscodeEn:
                        UpdateBtPassCodeEnable();
                        break;
                }
            }
        }

        /// <summary>
        /// Update all params
        /// </summary>
        protected override void UpdateParameters()
        {
            // Each call copies one parameter's value into its control through
            // DeviceSetting.SetValue. The three Bluetooth calls do nothing when Bluetooth is
            // unavailable.
            UpdateDisplayBrightness();
            UpdateDisplayLowTimeout();
            UpdateDisplayOffTimeout();
            UpdateDisplayDirection();
            UpdateDisplayLockTimeout();
            UpdateLedBrightness();
            UpdateLedStyle();
            UpdateBatteryType();
            UpdateCustomAABattery();
            UpdateBatteryMode();
            UpdateBtPower();
            UpdateBtMode();
            UpdateBtPassCodeEnable();
        }

        protected override void EvidenceChanges()
        {
            DeviceSetting.CheckChanged(updDpyBrightness);
            DeviceSetting.CheckChanged(updDpyLowTimeout);
            DeviceSetting.CheckChanged(updDpyOffTimeout);
            DeviceSetting.CheckChanged(cmbDpyDir);
            DeviceSetting.CheckChanged(cmbDpyLockTimeout);

            DeviceSetting.CheckChanged(updLedBrightness);
            DeviceSetting.CheckChanged(cmbLedStyle);
            DeviceSetting.CheckChanged(cmbBatteryType);
            DeviceSetting.CheckChanged(cmbBatteryMode);
            // Bluetooth controls are checked only when they were initialised.
            if (_btAvailable)
            {
                DeviceSetting.CheckChanged(cmbBtEn);
                DeviceSetting.CheckChanged(cmbBtMode);
                DeviceSetting.CheckChanged(cmbBtPasscodeEnable);
            }
        }

        #region Update parameters value

        private void UpdateDisplayBrightness()
        {
            DeviceSetting.SetValue(updDpyBrightness);
        }

        private void UpdateDisplayLowTimeout()
        {
            DeviceSetting.SetValue(updDpyLowTimeout);
        }

        private void UpdateDisplayOffTimeout()
        {
            DeviceSetting.SetValue(updDpyOffTimeout);
        }

        private void UpdateDisplayDirection()
        {
            DeviceSetting.SetValue(cmbDpyDir);
        }

        private void UpdateDisplayLockTimeout()
        {
            DeviceSetting.SetValue(cmbDpyLockTimeout);
        }

        private void UpdateLedBrightness()
        {
            DeviceSetting.SetValue(updLedBrightness);
        }

        private void UpdateLedStyle()
        {
            DeviceSetting.SetValue(cmbLedStyle);
        }

        private void UpdateBatteryType()
        {
            DeviceSetting.SetValue(cmbBatteryType);
        }

        private void UpdateCustomAABattery()
        {
        }

        private void UpdateBatteryMode()
        {
            DeviceSetting.SetValue(cmbBatteryMode);
        }

        private void UpdateBtPower()
        {
            // Guard shared by the three Bluetooth refreshes: the controls are left alone when the
            // group is hidden.
            if (_btAvailable)
            {
                DeviceSetting.SetValue(cmbBtEn);
            }
        }

        private void UpdateBtMode()
        {
            if (_btAvailable)
            {
                DeviceSetting.SetValue(cmbBtMode);
            }
        }

        private void UpdateBtPassCodeEnable()
        {
            if (_btAvailable)
            {
                DeviceSetting.SetValue(cmbBtPasscodeEnable);
            }
        }

        #endregion

        #endregion

        #region Apply

        /// <summary>
        /// Apply modifications
        /// </summary>
        public override bool Apply()
        {
            // This flag is always true, so a battery type change that UpdateParameter reports
            // always makes Apply return true.
            bool haveToRebootDevice = true; // battery type
            bool b = false;

            if (_btAvailable)
            {
                // Using |= instead of || means every UpdateParameter call runs, even after an
                // earlier one has reported a change.
                b |= UpdateParameter(cmbBtEn);
                b |= UpdateParameter(cmbBtMode);
                b |= UpdateParameter(cmbBtPasscodeEnable);
            }

            b |= UpdateParameter(cmbBatteryMode);

            // When the battery type is written, the custom AA capacity parameter is read from the
            // device again, and the result is forced to true.
            if (UpdateParameter(cmbBatteryType))
            {
                _proc.SendCmd_DataListReadData(_proc.Parameters[PARAM_CustomAABatteryAH]);
                b |= haveToRebootDevice;
            }

            b |= UpdateParameter(updDpyBrightness);
            b |= UpdateParameter(updDpyLowTimeout);
            b |= UpdateParameter(updDpyOffTimeout);
            b |= UpdateParameter(cmbDpyDir);
            b |= UpdateParameter(cmbDpyLockTimeout);

            b |= UpdateParameter(updLedBrightness);
            b |= UpdateParameter(cmbLedStyle);

            // True when any UpdateParameter call returned true or the battery type changed.
            return b;
        }

        #endregion

        private void btnResetDevice_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
