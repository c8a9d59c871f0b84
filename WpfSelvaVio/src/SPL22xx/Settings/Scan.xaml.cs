/*
 * A settings page that starts, stops and clears power-line antenna device scans on the SPL22xx
 * processor and shows their progress. InitParameter must supply a ScanInitData before
 * IntilizeControls runs, because both the setup and the button handlers read its Channel. A
 * channel at or above AntennaId.Ant1A switches the page to single-input mode. AttachEvents and
 * DetachEvents pair the processor subscriptions. ScanRunInfo events report the running input and
 * the device count. Plm notifications in _OnDeviceDataChanged refresh the buttons, the completion
 * text and the scan mode.
 */
using System.Diagnostics;
using System.Windows.Controls;
using SeldeVo;
using SeldeVo.SPL22xx;
using static Norberio.Protocol.Msg;
using static Norberio.Protocol.NETv21Msg;
using Wpf_SelvaVio.Plugin;

namespace Wpf_SelvaVio.SPL22xx.Settings
{
    /// <summary>
    /// Interaction logic for Scan.xaml
    /// </summary>
    public partial class Scan : SPL22xxDeviceSettings
    {
        /// <summary>
        /// Stays null until InitParameter is set, so every reader of Channel depends on that
        /// assignment happening first.
        /// </summary>
        ScanInitData _initData;

        /// <summary>
        /// Latest count reported by ScanRunInfo. StarScan resets it to 0, and the Plm_GetDevices
        /// notification turns it into the final summary.
        /// </summary>
        int _devicesFound;

        public Scan()
        {
            InitializeComponent();
        }

        protected override void IntilizeControls()
        {
            // Initialize inputs list
            InitializeInputList();

            // Verify is a channel scan
            if (_initData.Channel >= (int)AntennaId.Ant1A)
            {
                // A zero-height row collapses the scan-all controls, so only the single-input scan
                // remains.
                rowScanAll.Height = new System.Windows.GridLength(0);

                // The button names the fixed input. For example, it reads "Scan on input X..."
                // where X comes from _proc.GetInputName(Channel).
                btnScanOnInput.Content = string.Format("Scan on input {0}...", _proc.GetInputName(_initData.Channel));

                // Hidden rather than Collapsed keeps the combo's layout space while making it
                // unusable.
                cmbInput.Visibility = System.Windows.Visibility.Hidden;
            }

            // Initialize scan mode list
            DeviceSetting.InitializeComboBox(cmbScanMode, AntennaScanMode.Items);

            // The scan-mode combo must be filled before UpdateScanMode selects the processor's
            // current mode in it.
            UpdateScanMode();
            UpdateScan();
        }

        private void InitializeInputList()
        {
            cmbInput.Items.Clear();

            // Adds four inputs tagged 0 to 3. BtnScanOnInput_Click reads SelectedIndex rather than
            // Tag, so the list order must match the input numbers.
            for (int i = 0; i < 4; i++)
            {
                cmbInput.Items.Add(new ComboBoxItem { Content = _proc.GetInputName(i), Tag = i });
            }

            cmbInput.SelectedIndex = 0;
        }

        /// <summary>
        /// Every subscription added here has a matching removal in DetachEvents, so both must be
        /// edited together.
        /// </summary>
        public override void AttachEvents()
        {
            base.AttachEvents();

            // Attach event on devices found
            _proc.ScanRunInfo += OnProc_ScanRunInfo;

            _proc.Activity += OnProcessorActivity;
        }


        public override void DetachEvents()
        {
            base.DetachEvents();

            // Deattach event on devices found
            _proc.ScanRunInfo -= OnProc_ScanRunInfo;

            // Deattach processor acitivity
            _proc.Activity -= OnProcessorActivity;
        }

        /// <summary>
        /// Write-only. The cast accepts only a ScanInitData instance, which IntilizeControls and
        /// the click handlers rely on.
        /// </summary>
        public override object InitParameter
        {
            set
            {
                ExceptionHandler.Assert(value is ScanInitData);
                ExceptionHandler.Assert(value != null);
                _initData = (ScanInitData)value;
            }
        }

        /// <summary>
        /// Only the Plm group is handled, and notifications from any other group are ignored.
        /// </summary>
        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            switch (e.Group)
            {
                case (byte)Group.Plm:
                    switch ((Command)e.Command)
                    {
                        case Command.Plm_Discovery:
                            // Any change in discovery state re-evaluates which scan buttons are
                            // enabled.
                            UpdateScan();
                            OnTreeViewEnableRequired();

                            // Verify is scan stopped.
                            if (!_proc.IsPwrLineDeviceScaRunning.Value)
                            {
                                // Once the scan has stopped, the fields are reset and txtScanCh
                                // gets the "Scan completed. " prefix that the Plm_GetDevices case
                                // appends its count to.
                                txtScanCh.Text = "";
                                txtDevFound.Text = "";
                                OnActivity(new ActivityEventArgs("Please wait..."));
                                txtScanCh.Text = "Scan completed. ";
                                txtDevFound.Text = "Please wait...";
                            }
                            break;

                        case Command.Plm_GetDevices:
                            // Worked example: with _devicesFound = 3, txtScanCh becomes "Scan
                            // completed. Founded 3 new devices."
                            switch (_devicesFound)
                            {
                                case 0:
                                    txtScanCh.Text += "No devices founded.";
                                    break;

                                case 1:
                                    txtScanCh.Text += "Founded 1 new device.";
                                    break;

                                default:
                                    txtScanCh.Text += string.Format("Founded {0} new devices.", _devicesFound);
                                    break;
                            }
                            break;

                        case Command.Plm_DiscoveryMode:
                            UpdateScanMode();
                            break;
                    }
                    // Leaves after the Plm group so that no further handling applies to these
                    // commands.
                    return;
            }
        }


        private void UpdateScan()
        {
            // Chained assignment: scan-all, scan-on-input and clear are enabled only while no scan
            // runs, and stop is enabled only while one does.
            btnScanAll.IsEnabled =
                btnScanOnInput.IsEnabled =
                btnScanClear.IsEnabled = !_proc.IsPwrLineDeviceScaRunning.Value;
            btnStopScan.IsEnabled = _proc.IsPwrLineDeviceScaRunning.Value;
        }

        private void UpdateScanMode()
        {
            // Copies the processor's stored scan mode into the combo as its integer value.
            DeviceSetting.SetValue(cmbScanMode, (int)_proc.AntennaScanMode.Value);
        }

        private void BtnScanAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Create confirm mesage
            var sMsg = "A new scan of antenna devices will be started.\n";
            sMsg += "Are you sure?";
            sMsg += "\n\nWARNING: all inputs will be powered off during scan.";

            // Ask for confirming
            if (MyMessageBox.Show(this, sMsg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
            {
                // The scan-all path passes 255 as the channel, unlike the single-input path, which
                // passes an input index.
                StarScan(255);
            }
        }

        private void BtnScanOnInput_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            byte inputIndex;

            // Verify is a channel scan.
            if (_initData.Channel >= (int)AntennaId.Ant1A)
            {
                // In single-input mode the fixed channel is used and the combo is ignored.
                inputIndex = (byte)_initData.Channel;
            }
            else
            {
                // Otherwise the combo index is used, which is 0 to 3, matching the order built in
                // InitializeInputList.
                inputIndex = (byte)cmbInput.SelectedIndex;
            }

            // Create confirm mesage
            var sMsg = $"A new scan of antenna devices on input {inputIndex+1} will be started.\n";
            sMsg += "Are you sure?";
            sMsg += "\n\nWARNING: all inputs will be powered off during scan.";

            // Ask for confirming
            if (MyMessageBox.Show(this, sMsg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
            {
                StarScan(inputIndex);
            }
        }

        /// <summary>
        /// Reads the scan mode from the selected combo item's Tag and clears the progress fields.
        /// It then stops the status sampler of every known device before sending the commands. The
        /// nested device lists may contain null entries, which are skipped.
        /// </summary>
        private void StarScan(byte ch)
        {
            // Get scan mode
            var mode = (AntennaScanMode.Mode)((ComboBoxItem)cmbScanMode.SelectedItem).Tag;

            txtScanCh.Text = "";
            txtDevFound.Text = "";
            // Resetting here means that a summary arriving without any ScanRunInfo event reports
            // "No devices founded."
            _devicesFound = 0;

            // Stop sampler for each device Profound
            for (int i = 0; i < _proc.PowerLineDevices.Count; i++)
            {
                if (_proc.PowerLineDevices[i] != null)
                {
                    for (int p = 0; p < _proc.PowerLineDevices[i].Count; p++)
                    {
                        if (_proc.PowerLineDevices[i][p] != null)
                            ((SeldeVo.xFA.TIProc)(object)_proc.PowerLineDevices[i][p].MainProcessor).StatusSampler.Stop();
                    }
                }
            }

            // Both commands share one try. The mode is written before the scan starts, and if the
            // mode write throws, the start command is not sent. The error is logged and shown.
            try
            {
                _proc.SendCmd_WritePlmDiscoveryMode(mode);
                _proc.SendCmd_WriteAntennaScanStart(ch);
            }
            catch (System.Exception error)
            {
                Log.WriteStringToLog(error);
                ExceptionHandler.ShowError(error);
            }
        }

        private void BtnStopScan_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stops the scan and then requests the device list. The device-count summary is
            // appended in the Plm_GetDevices case of _OnDeviceDataChanged.
            _proc.SendCmd_WriteAntennaScanStop();
            _proc.SendCmd_ReadPlmGetDevices();
        }

        private void BtnScanClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Create confirm mesage
            var sMsg = "";
            byte inputId;
            // In single-input mode only that input's stored scan data is cleared. Otherwise
            // AntennaId.None is sent as the input id.
            if (_initData.Channel >= (int)AntennaId.Ant1A)
            {
                sMsg = $"All stored scan devices information on input {_proc.GetInputName(_initData.Channel)} will be cleared.\n";
                inputId = (byte)_initData.Channel;
            }
            else
            {
                sMsg = "All stored scan devices information will be cleared.\n";
                inputId = (byte)AntennaId.None;
            }
            sMsg += "Are you sure?";

            // Ask for confirming
            if (MyMessageBox.Show(this, sMsg, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.Yes)
            {
                _proc.SendCmd_WritePlmClearMemory(inputId);
            }
        }

        private void OnProc_ScanRunInfo(object sender, ScanRunInfoEventArgs e)
        {
            // The event can arrive on a non-UI thread, so the handler re-runs itself synchronously
            // on the dispatcher before touching the controls.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnProc_ScanRunInfo(sender, e));
                return;
            }
            
            // display channel and device found
            txtScanCh.Text = string.Format("Scan running on input: {0}", _proc.GetInputName(e.ChRunning));

            // Kept so that the Plm_GetDevices summary can report the last count after the scan
            // ends.
            _devicesFound = e.DevicesFound;
            txtDevFound.Text = string.Format("Devices found: {0}", e.DevicesFound);
        }
    }

    /// <summary>
    /// Scan reads Channel only by comparing it with AntennaId.Ant1A. A value at or above that
    /// selects single-input mode and names the input to scan or clear.
    /// </summary>
    public class ScanInitData
    {
        public int Channel { get; set; }

        public ScanInitData()
        {
        }
    }
}
