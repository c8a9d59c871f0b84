/*
 * This dialog lets the user pick a battery type from BatteryTypes and enter a profile name. On OK
 * it stores the chosen index and the name in ProfileData and closes with DialogResult true. The
 * combo is filled from BatteryTypes only when the window loads, so the list must hold its entries
 * before the window is shown. GetEnumParam reads Proc, which the caller sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SeldeVo.MTP60;
using Brarolio.Core.DataList;
using Proc = SeldeVo.MTP60.Proc;

namespace Wpf_SelvaVio.Devices.MTP60.Settings
{
    public partial class StartBatteryProfileAcquisitionWindow : Window
    {
        public Proc Proc { get; set; }

        public Tuple<int, string> ProfileData { get; private set; }

        public StartBatteryProfileAcquisitionWindow() => InitializeComponent();

        public List<string> BatteryTypes { get; private set; } = new List<string>();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (BatteryTypes != null)
            {
                foreach (var type in BatteryTypes)
                    cmbBatType.Items.Add(new ComboBoxItem() { Content = type });

                // Preselects the first battery type.
                cmbBatType.SelectedIndex = 0;
            }
        }

        // retrieve device enum Parameter display string
        string GetEnumParam(uint paramId)
        {
            string sValue = "?";
            try
            {
                // The parameter's numeric value is truncated to an int and used as the key into
                // the enum's Values. If the parameter is not an EnumParameter, or the lookup
                // throws and the error is logged, "?" is returned.
                if (Proc.Parameters[paramId] is EnumParameter ep)
                    sValue = ep.Enum.Values[(int)Proc.Parameters[paramId].GetDoubleValue()].Display;
            }
            catch (Exception ex)
            {
                Log.WriteStringToLog(ex, $"{nameof(GetEnumParam)}");
            }

            return sValue;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text))
            {
                MyMessageBox.Show("Battery profile name not defined.", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The stored index is the position in BatteryTypes, not an enum key.
            ProfileData = new Tuple<int, string>(cmbBatType.SelectedIndex, txtName.Text);
            DialogResult = true;
        }
    }
}
