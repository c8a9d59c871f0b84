/*
 * Runs an antenna-device scan on a power-line master from a WPF settings page. The user picks one
 * input or all inputs (sent as 255) and confirms, and the page stops each non-null device's status
 * sampler before sending the discovery mode and the scan-start command. Progress arrives through
 * the ScanRunInfo event, which stores the running input and the device count. DataChanged replies
 * in the Plm group refresh the button states and, once the scan has stopped, write a completion
 * line. The later device-list reply appends the count kept in _devicesFound to that line. When the
 * init data carries a channel of zero or more, the page works on that single input only.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using SeldeVo;
using SeldeVo.xFA;
using Norberio.Protocol;
using static Norberio.Protocol.Msg;

namespace Wpf_SelvaVio.Plugin.AntennaDiscovery
 {
    public partial class AntennaDiscovery : DeviceSetting
    {
        /// <summary>
        /// The same object as _device.MainProcessor, seen through the power-line master interface;
        /// it supplies the commands, input names and running flag used below.
        /// </summary>
        IPowerLineDevMaster _pwrLineMasterProcessor;
        ScanInitData _initData;
        /// <summary>
        /// Device count last reported by ScanRunInfo; StartScan resets it to zero, and the
        /// Plm_GetDevices reply reads it to word the result.
        /// </summary>
        int _devicesFound;


        public AntennaDiscovery()
        {
            InitializeComponent();
        }

        protected override void InitDevice()
        {
            // Because of the as-cast, the field is null when the main processor does not implement
            // IPowerLineDevMaster.
            _pwrLineMasterProcessor = _device.MainProcessor as IPowerLineDevMaster;
        }

        protected override void IntilizeControls()
        {
            InitializeInputList();
            

            // A channel of zero or more fixes the page to that input, so BtnScanOnInput_Click and
            // BtnScanClear_Click ignore the combo box and use this channel.
            if (_initData.Channel >= 0)
            {
                rowScanAll.Height = new GridLength(0);  //  "All" and "All boost enabled" not availables
                btnScanOnInput.Content = $"Scan on input {_pwrLineMasterProcessor.GetInputName(_initData.Channel)}...";
                cmbInput.Visibility = Visibility.Collapsed; //  "Scan on input..." button listed only
            }

            // Sets the buttons from the current running flag, so a scan already in progress when
            // the page opens leaves only Stop enabled.
            UpdateScan();
        }
        void InitializeInputList()
        {
            cmbInput.Items.Clear();
            // Index 255 is the all-inputs value; the two entries differ only in scan mode, and
            // TestSearchSignals is the boost-enabled variant.
            cmbInput.Items.Add(new ScanInput("All", 255, AntennaScanMode.Mode.SearchSignals));
            cmbInput.Items.Add(new ScanInput("All boost enabled", 255, AntennaScanMode.Mode.TestSearchSignals));
            foreach (int input in _pwrLineMasterProcessor.ScanInputIndexesList)
            {
                cmbInput.Items.Add(new ScanInput($"{_pwrLineMasterProcessor.GetInputName(input)}", input, AntennaScanMode.Mode.SearchSignals));
            }
            // Selects "All", so a click without changing the selection scans every input in
            // SearchSignals mode.
            cmbInput.SelectedIndex = 0;
        }

        public override void AttachEvents()
        {
            _device.MainProcessor.DataChanged += OnDeviceDataChanged;
            _device.MainProcessor.ErrorResponse += OnDeviceErrorResponse;
            _pwrLineMasterProcessor.ScanRunInfo += OnProc_ScanRunInfo;
            _pwrLineMasterProcessor.Activity += OnProcessorActivity;
        }

        /// <summary>
        /// Removes the same four handlers that AttachEvents adds.
        /// </summary>
        public override void DetachEvents()
        {
            _pwrLineMasterProcessor.ScanRunInfo -= OnProc_ScanRunInfo;
            _pwrLineMasterProcessor.Activity -= OnProcessorActivity;
            _device.MainProcessor.DataChanged -= OnDeviceDataChanged;
            _device.MainProcessor.ErrorResponse -= OnDeviceErrorResponse;
        }

        public override object InitParameter
        {
            set
            {
                ExceptionHandler.Assert(value is ScanInitData, "");
                ExceptionHandler.Assert(value != null, "");
                // IntilizeControls and both click handlers read _initData.Channel, so this setter
                // is expected to run before them.
                _initData = (ScanInitData)value;
            }
        }

        protected override void _OnDeviceDataChanged(DataChangedEventArgs e)
        {
            // Two message families report the same scan events. This version's power-line masters
            // report them in the Plm group only, so the first branch takes them and the second is
            // never reached. Both branches update the page in the same way.
            if (e.Group == (byte)NETv21Msg.Group.Plm) 
            {
                if (e.Command != (byte)NETv21Msg.Command.Plm_Communication)  // not an antenna device's own reply
                {
                    switch ((NETv21Msg.Command)e.Command)
                    {
                        case NETv21Msg.Command.Plm_Discovery:
                            UpdateScan();
                            OnTreeViewEnableRequired();

                            // A false running flag means the scan is over: the bar is pushed to
                            // 100 and the status reads "Scan completed. ", to which the
                            // Plm_GetDevices case later appends the count.
                            if (_pwrLineMasterProcessor.IsPwrLineDeviceScaRunning.Value == false)
                            {
                                txtScanCh.Text = "";
                                txtDevFound.Text = "";
                                this.OnActivity(new ActivityEventArgs(100));
                                txtScanCh.Text = "Scan completed. ";
                                txtDevFound.Text = "Please wait...";
                            }
                            break;

                        case NETv21Msg.Command.Plm_GetDevices:
                            // Example: if ScanRunInfo last reported 3 devices, the completed
                            // status becomes "Scan completed. Founded 3 devices."
                            switch (_devicesFound)
                            {
                                case 0:
                                    txtScanCh.Text += "No devices founded.";
                                    break;

                                case 1:
                                    txtScanCh.Text += "Founded 1 device.";
                                    break;

                                default:
                                    txtScanCh.Text += $"Founded {_devicesFound} devices.";
                                    break;
                            }
                            break;
                    }
                }
            }
            else if (e.Group == (byte)NETv21Msg.Group.Plm)
            {
                NETv21Msg.Command cmd = (NETv21Msg.Command)e.Command;
                if (cmd == NETv21Msg.Command.Plm_GetDevices)
                {
                    switch (_devicesFound)
                    {
                        case 0:
                            txtScanCh.Text += "No devices founded.";
                            break;

                        case 1:
                            txtScanCh.Text += "Founded 1 new device.";
                            break;

                        default:
                            txtScanCh.Text += $"Founded {_devicesFound} new devices.";
                            break;
                    }
                }
                else if ((cmd == NETv21Msg.Command.Plm_Discovery) || (cmd == NETv21Msg.Command.Plm_DiscoveryInfo))
                {
                    UpdateScan();
                    OnTreeViewEnableRequired();

                    if (_pwrLineMasterProcessor.IsPwrLineDeviceScaRunning.Value == false)
                    {
                        txtScanCh.Text = "";
                        txtDevFound.Text = "";
                        this.OnActivity(new ActivityEventArgs(100));
                        txtScanCh.Text = "Scan completed. ";
                        txtDevFound.Text = "Please wait...";
                    }
                }
            }
        }

        void UpdateScan()
        {
            // The chained assignment sets Clear, Scan and the input combo to the same value,
            // enabled only while no scan runs, and Stop takes the opposite value.
            btnScanClear.IsEnabled = (btnScanOnInput.IsEnabled = cmbInput.IsEnabled = !_pwrLineMasterProcessor.IsPwrLineDeviceScaRunning.Value);
            btnStopScan.IsEnabled = _pwrLineMasterProcessor.IsPwrLineDeviceScaRunning.Value;
        }
        private void BtnScanOnInput_Click(object sender, RoutedEventArgs e)
        {
            ScanInput input = cmbInput.SelectedItem as ScanInput;

            // With a fixed channel the combo is hidden, so its selection is replaced by that
            // channel in SearchSignals mode.
            if (_initData.Channel >= 0)
            {
                input = new ScanInput(_pwrLineMasterProcessor.GetInputName(_initData.Channel), _initData.Channel, AntennaScanMode.Mode.SearchSignals);
            }
            else
            {
                // With no selection in the combo box, nothing is asked or sent.
                if (input == null)
                {
                    return;
                }
            }

            StringBuilder message = new StringBuilder();
            // Example: "All boost enabled" produces "A new scan of antenna devices will be started
            // on all boost enabled inputs."
            if (input.Index == 255)
            {
                message.Append("A new scan of antenna devices will be started on all ");
                if (input.ScanMode == AntennaScanMode.Mode.TestSearchSignals)  // "All boost enabled"
                {
                    message.Append("boost enabled ");
                }
                message.AppendLine("inputs.");
            }
            else
            {
                message.AppendLine("A new scan of antenna devices will be started on input " + _pwrLineMasterProcessor.GetInputName(input.Index) + ".");
            }
            message.AppendLine("Are you sure?");
            message.AppendLine();
            message.AppendLine("WARNING: all inputs will be powered off during scan.");

            if (MyMessageBox.Show(this, message.ToString(), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // The byte cast keeps 255 as the all-inputs value sent to the device.
                StartScan((byte)input.Index, input.ScanMode);
            }
        }
        void StartScan(byte ch, AntennaScanMode.Mode mode)
        {
            txtScanCh.Text = "";
            txtDevFound.Text = "";
            // Cleared so that a count from an earlier scan is not reported if no progress event
            // arrives before the device-list reply.
            _devicesFound = 0;

            //  Stop SCT samplers ..
            for (int y = 0; y < _pwrLineMasterProcessor.PowerLineDevices.Count; y++)
            {
                // Both the per-row lists and their entries may be null and are skipped.
                if (_pwrLineMasterProcessor.PowerLineDevices[y] != null)
                {
                    for (int x = 0; x < _pwrLineMasterProcessor.PowerLineDevices[y].Count; x++)
                    {
                        if (_pwrLineMasterProcessor.PowerLineDevices[y][x]  != null)
                        {
                            (_pwrLineMasterProcessor.PowerLineDevices[y][x].MainProcessor as TIProc).StatusSampler.Stop();
                        }
                    }
                }
            }

            try
            {
                // The discovery mode is written before the start command, so the device already
                // holds the chosen mode when the scan begins.
                _pwrLineMasterProcessor.SendCmd_WritePlmDiscoveryMode(mode);
                _pwrLineMasterProcessor.SendCmd_WriteAntennaScanStart(ch);
            }
            catch (Exception ex)
            {
                // Failures are logged and shown but not rethrown, and the samplers stopped above
                // stay stopped.
                Log.WriteStringToLog(ex, "StartScan");
                ExceptionHandler.ShowError(ex, "");
            }
        }

        private void OnProc_ScanRunInfo(object sender, ScanRunInfoEventArgs e)
        {
            // The event can arrive off the UI thread; Invoke reruns this handler synchronously on
            // the dispatcher, and the return keeps the body from running a second time on the
            // calling thread.
            if (this.Dispatcher.CheckAccess() == false)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    OnProc_ScanRunInfo(sender, e);
                }));
                return;
            }

            txtScanCh.Text = $"Scan running on input: {_pwrLineMasterProcessor.GetInputName(e.ChRunning)}";
            _devicesFound = e.DevicesFound;
            txtDevFound.Text = $"Devices found: {e.DevicesFound}";
        }

        private void BtnStopScan_Click(object sender, RoutedEventArgs e)
        {
            // The device-list request that follows the stop makes the Plm_GetDevices reply append
            // the final count to the status line.
            _pwrLineMasterProcessor.SendCmd_WriteAntennaScanStop();
            _pwrLineMasterProcessor.SendCmd_ReadPlmGetDevices();
        }

        private void BtnScanClear_Click(object sender, RoutedEventArgs e)
        {
            string message;
            byte input;
            // A fixed channel clears only that input's stored scan data; otherwise 255 clears it
            // for all inputs.
            if (_initData.Channel >= 0)
            {
                message = $"All stored scan devices information on input {_pwrLineMasterProcessor.GetInputName(_initData.Channel)} will be cleared.\n";
                input = (byte)_initData.Channel;
            }
            else
            {
                message = "All stored scan devices information will be cleared.\n";
                input = 255;
            }
            message += "Are you sure?";
            MessageBoxResult result = MyMessageBox.Show(this, message, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            if (result == MessageBoxResult.Yes)
            {
                _pwrLineMasterProcessor.SendCmd_WritePlmClearMemory(input);
            }
        }
    }
}
