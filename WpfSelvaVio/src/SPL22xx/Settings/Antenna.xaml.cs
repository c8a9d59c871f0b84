/*
 * Edits and monitors one antenna channel chosen by ChIndex. Its name, on switch and booster sit in
 * processor parameters 1, 5 and 9 plus the index, and its measured voltage and current sit in 1024
 * and 1028 plus the index. Parameter change events refresh single controls, a system status reply
 * refreshes the alarm LEDs, and UpdateParameters refreshes all of them. EvidenceChanges requests
 * the diagnostic values on a slower countdown and marks edited controls, while Apply writes the
 * three editable values back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Wpf_SelvaVio.Plugin;
using SeldeVo.DataList;
using SeldeVo.SPL22xx;
using static Norberio.Protocol.Msg;
using SeldeVo;

namespace Wpf_SelvaVio.SPL22xx.Settings {
    /// <summary>
    /// Interaktionslogik für Antenna.xaml
    /// </summary>
    public partial class Antenna : SPL22xxDeviceSettings {
        /// <summary>
        /// These static brushes are shared by all Antenna instances; the dark grey one marks an LED
        /// that is off.
        /// </summary>
        private static SolidColorBrush _ledOff = new SolidColorBrush { Color = new Color { R = 70, G = 70, B = 70, A = 255 } };
        private static SolidColorBrush _ledRed = new SolidColorBrush { Color = Colors.Red };
        private static SolidColorBrush _ledYellow = new SolidColorBrush { Color = Colors.Yellow };
        /// <summary>
        /// Number of EvidenceChanges calls between two reads of the diagnostic voltage and current.
        /// </summary>
        private const int READ_DIAGNO_PRESCALER = 10;
        /// <summary>
        /// Countdown to the next diagnostic read. The constructor raises it to 1 plus ChIndex, so
        /// with ChIndex 2 the first read comes on the third EvidenceChanges call and later reads
        /// come every 10 calls.
        /// </summary>
        private int _rdDiagnoPrescaler = 1;

        public Antenna() {
            InitializeComponent();

            _gridMain = gridMain;
            _rdDiagnoPrescaler += ChIndex;
        }

        /// <summary>
        /// IntilizeControls
        /// </summary>
        protected override void IntilizeControls() {
            // Channel indexes 0 to 3 are labelled 1A, 1B, 2A and 2B; any other index leaves the
            // text as set in XAML.
            switch (ChIndex) {
                case 0: txtAntennaId.Text = "1A"; break;
                case 1: txtAntennaId.Text = "1B"; break;
                case 2: txtAntennaId.Text = "2A"; break;
                case 3: txtAntennaId.Text = "2B"; break;
            }

            txtName.MaxLength = ((StringParameter)_proc.Parameters[1]).MaxLength;
            DeviceSetting.InitializeCheckBox(chkOn, _proc.Parameters[5 + ChIndex]);
            DeviceSetting.InitializeComboBox(cmbBooster, _proc.Parameters[9 + ChIndex], _proc.DataList.Enums);
        }

        /// <summary>
        /// AttachEvents
        /// </summary>
        public override void AttachEvents() {
            base.AttachEvents();
            // Handlers go on every processor parameter, so DetachEvents has to remove them again;
            // the ID switch in the handler picks out the relevant ones.
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged += Parameter_ValueChanged;
        }

        /// <summary>
        /// DetachEvents
        /// </summary>
        public override void DetachEvents() {
            base.DetachEvents();
            foreach (Parameter param in _proc.Parameters.Values)
                param.PropertyChanged -= Parameter_ValueChanged;
        }

        /// <summary>
        /// OnDeviceDataChanged
        /// </summary>
        /// <param name="e"></param>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e) {
            // Only the status reply, which carries the alarms, refreshes the alarm LEDs.
            // Parameter values arrive through Parameter_ValueChanged instead.
            if (e.Group == 0 && e.Command == (int)Norberio.Protocol.NETv21Msg.Command.System_Status)
                UpdateAntennaLabel();
        }

        /// <summary>
        /// Event handler for the processor parameters
        /// </summary>
        private void Parameter_ValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Parameter events can come from a non-UI thread, so the handler reruns itself
            // synchronously through the Dispatcher before it touches any controls.
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.Invoke((Action)(() => Parameter_ValueChanged(sender, e)));
                return;
            }

            Parameter param = sender as Parameter;
            if (param != null) {
                // A change to any channel's parameter in a group refreshes this page's control for
                // that group, which then rereads only this channel's parameter.
                switch (param.ID) {
                    case 1 + 0:
                    case 1 + 1:
                    case 1 + 2:
                    case 1 + 3:
                        UpdateName();
                        break;
                    case 5 + 0:
                    case 5 + 1:
                    case 5 + 2:
                    case 5 + 3:
                        UpdateOn();
                        break;
                    case 9 + 0:
                    case 9 + 1:
                    case 9 + 2:
                    case 9 + 3:
                        UpdateBooster();
                        break;
                    case 1024 + 0:
                    case 1024 + 1:
                    case 1024 + 2:
                    case 1024 + 3:
                    case 1028 + 0:
                    case 1028 + 1:
                    case 1028 + 2:
                    case 1028 + 3:
                        UpdateDiagno();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// EvidenceChanges
        /// </summary>
        protected override void EvidenceChanges() {
            // read diagno parameters slower than the regular parameters
            if (--_rdDiagnoPrescaler == 0) {
                // Reloading the countdown spaces the next pair of read requests 10 calls apart.
                _rdDiagnoPrescaler = READ_DIAGNO_PRESCALER;
                // Only this channel's voltage and current are requested on each pass.
                _proc.SendCmd_DataListReadData(_proc.Parameters[1024 + ChIndex]);
                _proc.SendCmd_DataListReadData(_proc.Parameters[1028 + ChIndex]);
            }

            // Update visual state of all controls which are editable for error indication.
            DeviceSetting.CheckChanged(txtName, _proc.Parameters[1 + ChIndex]);
            DeviceSetting.CheckChanged(chkOn, _proc.Parameters[5 + ChIndex]);
            DeviceSetting.CheckChanged(cmbBooster, _proc.Parameters[9 + ChIndex]);

            base.EvidenceChanges();
        }

        /// <summary>
        /// UpdateParameters
        /// </summary>
        protected override void UpdateParameters() {
            // This also sets the alarm LEDs, which otherwise change only when a system status
            // reply arrives.
            UpdateName();
            UpdateOn();
            UpdateBooster();
            UpdateDiagno();
            UpdateAntennaLabel();
        }

        private void UpdateAntennaLabel() {
            // Over-current and under-voltage alarms light red and under-current lights yellow;
            // each LED is grey while its flag for this channel is clear.
            ledOverCurrent.Background = _proc.Status.AlarmIBiasHigh[ChIndex] ? _ledRed : _ledOff;
            ledUnderVoltage.Background = _proc.Status.AlarmVBias[ChIndex] ? _ledRed : _ledOff;
            ledUnderCurrent.Background = _proc.Status.AlarmIBiasLow[ChIndex] ? _ledYellow : _ledOff;
        }

        private void UpdateName() {
            DeviceSetting.SetValue(txtName, _proc.Parameters[1 + ChIndex]);
        }

        private void UpdateOn() {
            DeviceSetting.SetValue(chkOn, _proc.Parameters[5 + ChIndex]);
        }

        private void UpdateBooster() {
            DeviceSetting.SetValue(cmbBooster, _proc.Parameters[9 + ChIndex]);
        }

        private void UpdateDiagno() {
            // Values show only while bias is on for this channel; otherwise both fields show a
            // dash.
            if (_proc.Status.Bias[ChIndex]) {
                // The raw voltage is divided by 1000 before formatting, so 12345 is passed as
                // 12.345 with 2 as the digits argument.
                txtVolt.Text = Formatter.Voltage(((IntParameter)_proc.Parameters[1024 + ChIndex]).Value / 1000d, 2);
                txtCurr.Text = Formatter.MilliAmpere(((IntParameter)_proc.Parameters[1028 + ChIndex]).Value, -1);
            } else {
                txtVolt.Text = "-";
                txtCurr.Text = "-";
            }
        }

        /// <summary>
        /// Apply settings
        /// </summary>
        public override bool Apply() {
            // Each write has its own try, so one failure is logged and shown without skipping the
            // others; the result is true if any UpdateParameter call returned true.
            bool sendCommands = false;

            try {
                sendCommands |= UpdateParameter(txtName, _proc.Parameters[1 + ChIndex]);
            } catch (Exception ex) { Log.WriteStringToLog(ex, "Apply"); MyMessageBox.Show(this, "Error writing antenna name settings.", MessageBoxButton.OK, MessageBoxImage.Error); }

            try {
                sendCommands |= UpdateParameter(cmbBooster, _proc.Parameters[9 + ChIndex]);
            } catch (Exception ex) { Log.WriteStringToLog(ex, "Apply"); MyMessageBox.Show(this, "Error writing antenna booster settings.", MessageBoxButton.OK, MessageBoxImage.Error); }

            try {
                sendCommands |= UpdateParameter(chkOn, _proc.Parameters[5 + ChIndex]);
            } catch (Exception ex) { Log.WriteStringToLog(ex, "Apply"); MyMessageBox.Show(this, "Error writing antenna activation settings.", MessageBoxButton.OK, MessageBoxImage.Error); }

            return sendCommands;
        }
    }
}
