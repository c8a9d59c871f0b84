/*
 * Shows one charging slot of an LBC61, chosen by ChIndex, together with the MTP61 device docked in
 * that slot if there is one. InitializeMTP61 looks the slot up among the charger's children. When
 * the docked processor changes, it binds the name, battery and temperature parameters to the text
 * boxes, subscribes to the device's data events and colours the slot label green. When the slot
 * empties, it unsubscribes, clears the boxes and greys the label. Slot values come from the LBC61
 * status; MTP61 values come from the MTP61 parameters and status.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Brarolio.Core.DataList;

using SeldeVo;
using SeldeVo.Extensions;
using SeldeVo.LBC61;
using SeldeVo.MTP61;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;

using Wpf_SelvaVio.Plugin;
using Wpf_SelvaVio.UC;

namespace Wpf_SelvaVio.Devices.LBC61.Settings
{
    /// <summary>
    /// Логика взаимодействия для ParamMTP61.xaml
    /// </summary>
    public partial class ParamMTP61 : LBC61DeviceSettings
    {
        #region Переменные

        /// <summary>
        /// The MTP61 processor currently bound to this slot, or null when none is docked.
        /// InitializeMTP61 compares against it to detect a change of device.
        /// </summary>
        SeldeVo.MTP61.Proc _procMTP61;
        /// <summary>
        /// Parameters bound by InitializeMTP61; AttachEvents and DetachEvents add and remove the
        /// value handler on each entry.
        /// </summary>
        List<Parameter> _parameters = new List<Parameter>();

        #endregion

        #region Конструктор

        public ParamMTP61()
        {
            InitializeComponent();
            // Hands the page's root grid to the base class field.
            _gridMain = gridMain;
        }

        #endregion

        #region Вспомогательные функции

        protected override void IntilizeControls()
        {
            // The slot number is shown one-based: ChIndex 0 displays as 1.
            lblIndex.Text = $"{ChIndex + 1}";
            InitializeMTP61();
        }

        void InitializeMTP61()
        {
            // Finds the child device whose PortIndex matches this slot; null means the slot is
            // empty.
            var child = (_device as SeldeVo.LBC61.LBC61).Children.Find(x => x.PortIndex == ChIndex);
            bool needUpdate = false;
            if (child != null)
            {
                var procMTP61 = ((WDevice)child).MainProcessor as SeldeVo.MTP61.Proc;
                // Rebinding happens only when a different processor appears, so repeated calls
                // with the same device change nothing.
                if (_procMTP61 != procMTP61)
                {
                    _procMTP61 = procMTP61;

                    // The name comes from the transmitter's parameter 0, and the other four from
                    // the MTP61's own parameter table. Each is also stored in its text box's Tag.
                    // These IDs must match the cases in Parameter_ValueChanged and the reads in
                    // the Update methods.
                    var param = _procMTP61.Transmitter.Parameters[0];
                    _parameters.Add(param);
                    txtName.Tag = param;

                    txtSerial.Text = _procMTP61.Parent.Serial.Value;
                    txtCom.Text = ((IDeviceConnection)_procMTP61.Parent).ConnectionData.LinkName;

                    param = _procMTP61.Parameters[215];
                    _parameters.Add(param);
                    txtBattCharge.Tag = param;

                    param = _procMTP61.Parameters[217];
                    _parameters.Add(param);
                    txtMtp61BattVolt.Tag = param;

                    param = _procMTP61.Parameters[218];
                    _parameters.Add(param);
                    txtMtp61BattCurrent.Tag = param;

                    param = _procMTP61.Parameters[225];
                    _parameters.Add(param);
                    txtTemp.Tag = param;

                    lblIndex.Foreground = Brushes.Green;
                    // This subscription is made here, not in AttachEvents. It is removed in the
                    // empty-slot branch below and in DetachEvents.
                    _procMTP61.DataChanged += OnProcMTP61_DataChanged;

                    needUpdate = true;
                }
            }
            else if (_procMTP61 != null)
            {
                // Reached only when a device was bound and the slot is now empty. Unsubscribing
                // before the reference is dropped stops the old processor from calling this page.
                _procMTP61.DataChanged -= OnProcMTP61_DataChanged;
                _procMTP61 = null;

                txtSerial.Text = "";
                txtCom.Text = "";

                lblIndex.Foreground = Brushes.Gray;

                needUpdate = true;
            }
            // Both a new device and a removed one refresh the MTP61 fields. With _procMTP61 null,
            // the Update methods show blanks or dashes.
            if (needUpdate)
                UpdateMtp61Parameters();
        }

        protected override void UpdateParameters()
        {
            UpdateMtp61Parameters();
            // Slot fields are read from the LBC61 status at ChIndex.
            UpdateLbc61Parameters();
        }

        void UpdateMtp61Parameters()
        {
            UpdateName();
            UpdateBatteryCharge();
            UpdateMtp61BatteryVolt();
            UpdateMtp61BatteryCurrent();
            UpdateTemp();
            UpdateLed();
        }

        void UpdateLbc61Parameters()
        {
            UpdateStatus();
            UpdateBatteryVolt();
            UpdateLocalBatteryLed();
        }

        public override void AttachEvents()
        {
            base.AttachEvents();

            foreach (var param in _parameters)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        public override void DetachEvents()
        {
            base.DetachEvents();

            foreach (var param in _parameters)
                param.PropertyChanged -= Parameter_ValueChanged;

            if (_procMTP61 != null)
                _procMTP61.DataChanged -= OnProcMTP61_DataChanged;
        }

        /// <summary>
        /// An LBC61 status or data-list message refreshes both the MTP61 fields and the slot
        /// fields.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            if (e.Group != (byte)Group.System && e.Group != (byte)Group.DataList)
                return;
            switch ((Command)e.Command)
            {
                case Command.System_Status_Ext:
                case Command.DataList_Data:
                    UpdateParameters();
                    break;
            }
        }

        void OnProcMTP61_DataChanged(object sender, DataChangedEventArgs e)
        {
            // Marshals onto the UI thread with a synchronous re-call, as the parameter handler
            // below also does.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(() => OnProcMTP61_DataChanged(sender, e));
                return;
            }

            // MTP61 status and data messages refresh only the LED; the other MTP61 fields follow
            // their parameter change events.
            if (e.Group != (byte)Group.System && e.Group != (byte)Group.DataList)
                return;
            switch ((Command)e.Command)
            {
                case Command.System_Status_Ext:
                case Command.DataList_Data:
                    UpdateLed();
                    break;
            }
        }

        void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(() => Parameter_ValueChanged(sender, e));
                return;
            }
            var param = sender as Parameter;
            if (param != null && param.DomainId == SeldeVo.MTP61.DataId.UserBasic.DOMAIN_ID)
            {
                // The cases are the parameter IDs bound in InitializeMTP61, filtered to the MTP61
                // UserBasic domain.
                switch (param.ID)
                {
                    case 0:
                        UpdateName();
                        break;
                    case 215:
                        UpdateBatteryCharge();
                        break;
                    case 217:
                        UpdateMtp61BatteryVolt();
                        break;
                    case 218:
                        UpdateMtp61BatteryCurrent();
                        break;
                    case 225:
                        UpdateTemp();
                        break;
                }
            }
        }

        #region Updating

        void UpdateStatus()
        {
            txtStatus.Text = _proc.Status.SlotStatuses[ChIndex].ChargerStateDescription;
        }

        void UpdateBatteryVolt()
        {
            // Voltage arrives in thousandths and is divided by 1000 before formatting, so 3712
            // gives 3.712. Zero or below leaves the box empty.
            txtBattVolt.Text = _proc.Status.SlotStatuses[ChIndex].BatteryVoltage > 0 ? Formatter.Voltage(_proc.Status.SlotStatuses[ChIndex].BatteryVoltage / 1000.0, 2) : "";
        }

        void UpdateLocalBatteryLed()
        {
            // Off maps to dark grey; a value not listed keeps the previous colour.
            switch (_proc.Status.SlotStatuses[ChIndex].Led)
            {
                case SeldeVo.LBC61.LedColor.Off:
                    ledLocalBattery.ColorOn = Colors.DarkGray;
                    break;
                case SeldeVo.LBC61.LedColor.Red:
                    ledLocalBattery.ColorOn = (Color)this.Resources["LedRedColor"];
                    break;
                case SeldeVo.LBC61.LedColor.Green:
                    ledLocalBattery.ColorOn = Colors.Green;
                    break;
                case SeldeVo.LBC61.LedColor.Blue:
                    ledLocalBattery.ColorOn = Colors.Blue;
                    break;
                case SeldeVo.LBC61.LedColor.Magenta:
                    ledLocalBattery.ColorOn = Colors.Magenta;
                    break;
            }
        }

        #endregion

        #region Check Changes

        protected override void EvidenceChanges()
        {
            // Re-runs the slot lookup instead of checking edits, so each call picks up a device
            // docked or removed since the last one.
            InitializeMTP61();
        }

        #endregion

        #region Updating

        void UpdateName()
        {
            // With no device bound, the name shows a dash.
            if (_procMTP61 != null)
                DeviceSetting.SetValue(txtName);
            else
                txtName.Text = "-";
        }

        void UpdateBatteryCharge()
        {
            if (_procMTP61 != null)
            {
                // The value is truncated to int, so 87.6 gives 87%. Anything outside 0 to 100,
                // such as -1, shows a dash. With no device, the box is empty.
                int charge = (int)_procMTP61.Parameters[215].GetDoubleValue();
                txtBattCharge.Text = charge >= 0 && charge <= 100 ? $"{charge}%" : "-";
            }
            else
                txtBattCharge.Text = "";
        }

        void UpdateTemp()
        {
            if (_procMTP61 != null)
                txtTemp.Text = Formatter.Temperature(_procMTP61.Parameters[225].GetDoubleValue());
            else
                txtTemp.Text = "";
        }

        void UpdateMtp61BatteryVolt()
        {
            if (_procMTP61 != null)
            {
                // A dash means the MTP61 reports no battery, and a blank means no device is bound.
                // The voltage is divided by 1000 like the slot voltage.
                if (_procMTP61.Status.BatteryPresent)
                    txtMtp61BattVolt.Text = Formatter.Voltage(_procMTP61.Parameters[217].GetDoubleValue() / 1000.0, 2);
                else
                    txtMtp61BattVolt.Text = "-";
            }
            else
                txtMtp61BattVolt.Text = "";
        }

        void UpdateMtp61BatteryCurrent()
        {
            if (_procMTP61 != null)
            {
                // Same pattern as the voltage: a dash without a battery, blank without a device.
                if (_procMTP61.Status.BatteryPresent)
                    txtMtp61BattCurrent.Text = Formatter.Current(_procMTP61.Parameters[218].GetDoubleValue(), -1);
                else
                    txtMtp61BattCurrent.Text = "-";
            }
            else
                txtMtp61BattCurrent.Text = "";
        }

        void UpdateLed()
        {
            // With no device bound the switch value is null, which falls to the default dark grey
            // along with any unlisted colour.
            switch (_procMTP61?.Status.LedAudio)
            {
                case SeldeVo.MTP61.LedColor.RED:
                    led.ColorOn = (Color)this.Resources["LedRedColor"];
                    break;
                case SeldeVo.MTP61.LedColor.GREEN:
                    led.ColorOn = Colors.Green;
                    break;
                case SeldeVo.MTP61.LedColor.BLUE:
                    led.ColorOn = Colors.Blue;
                    break;
                case SeldeVo.MTP61.LedColor.PURPLE:
                    led.ColorOn = Colors.Magenta;
                    break;
                default:
                    led.ColorOn = Colors.DarkGray;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Sends nothing and returns false; this page only displays values.
        /// </summary>
        public override bool Apply()
        {
            return false;
        }

        #endregion
    }
}
